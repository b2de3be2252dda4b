/*
 * Gives the base conversion the user's power, read from the tracked unit data, so the modifier
 * grows with stored power.
 */
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Characters;
using UnityEngine;

namespace Rentetor.MetalSlug.SpecialActions
{
	[CreateAssetMenu(fileName = "ConvertPowerToModifiersEffect", menuName = "MetalSlug/SpecialActions/Effects/ConvertPowerToModifiersEffect")]
	internal class ConvertPowerToModifiersEffect : ConvertValueToModifiersEffect
	{
		[SerializeField]
		private UnitsTrackedData _trackedData = null;

		protected override int GetValue(SAContext context) => _trackedData.GetPower(context.user);
	}
}
