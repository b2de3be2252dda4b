/*
 * Gives the base conversion the count of ElectricMine prop modules currently on the tactic map.
 */
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Props;
using UnityEngine;

namespace Rentetor.MetalSlug.SpecialActions
{
	internal class ConvertElectricMinesCountToModifiersEffect : ConvertValueToModifiersEffect
	{
		protected override int GetValue(SAContext context) => context.tacticMap.CountPropModules<ElectricMine>();
	}
}
