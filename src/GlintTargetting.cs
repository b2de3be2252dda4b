/*
 * Makes a node targetable only while a living player-party unit with the after-image sheet stands
 * on it. The pooled unit list is released when the using block exits, and validation always
 * succeeds.
 */
using Rentetor.MetalSlug.Characters;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.TacticMap;
using UnityEngine;

namespace Rentetor.MetalSlug.SpecialActions
{
	[CreateAssetMenu(fileName = "GlintTargetting", menuName = "MetalSlug/SpecialActions/Targetting/GlintTargetting")]
	class GlintTargetting : SpecialActionTargetting
	{
		[SerializeField] CharacterParty _playerParty;
		[SerializeField] CharacterSheet _afterImageSheet;

		public override bool IsInRange(SAContext context, Node target)
		{
			using (_playerParty.PoolUnitsAliveWithSheet(_afterImageSheet, out var imgs))
				return imgs.AnyIsOnNode(target);
		}
		
		public override bool CanValidate(SAContext context, Node target) => true;
	}
}
