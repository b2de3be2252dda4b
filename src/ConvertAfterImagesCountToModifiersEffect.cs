/*
 * Gives the base conversion the number of player-party units using the after-image sheet, so the
 * modifier built in Prepare scales with how many of those units exist.
 */
using Rentetor.MetalSlug.Characters;
using Rentetor.MetalSlug.TacticMap;
using UnityEngine;

namespace Rentetor.MetalSlug.SpecialActions
{
	[CreateAssetMenu(fileName = "ConvertAfterImagesCountToModifiersEffect", menuName = "MetalSlug/SpecialActions/Effects/ConvertAfterImagesCountToModifiersEffect")]
	internal class ConvertAfterImagesCountToModifiersEffect : ConvertValueToModifiersEffect
	{
		[SerializeField]
		private CharacterParty _playerParty = null;

		[SerializeField]
		private CharacterSheet _afterImageSheet = null;

		protected override int GetValue(SAContext context) => _playerParty.CountUnitsWithSheet(_afterImageSheet);
	}
}
