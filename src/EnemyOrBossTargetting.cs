/*
 * Targets bosses or members of a configured enemy party, within the action's range when
 * _useActionRange is set and an origin exists. Extended nodes are in range only when a boss stands
 * there. With _requiresFreeNeighbour, both that range case and validation also need a free
 * neighbour at the target's z level.
 */
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.TacticMap;
using Sirenix.OdinInspector;
using UnityEngine;
using Extensions = Rentetor.MetalSlug.TacticMap.TacticMapGraphExtensions;

namespace Rentetor.MetalSlug.SpecialActions
{
	class EnemyOrBossTargetting : SpecialActionTargetting
	{
		[SerializeField] CharacterParty _enemyParty;
		[SerializeField] bool _requiresFreeNeighbour;
		[SerializeField] bool _useActionRange;

		public override bool IsInRange(SAContext context, Node target) => CheckDistance(context, target);

		public override bool CanValidate(SAContext context, Node target)
		{
			// A boss on the node or a member of _enemyParty on it is enough; the out values are
			// not used.
			if (!context.tacticMap.TryGetBossOnNode(target, out var boss) 
			    && !_enemyParty.ContainsNode(target, out var enemy))
				return false;
				
			return CheckNeighbours(context, target);
		}

		bool CheckDistance(SAContext context, Node target)
		{
			if (!CheckExtended(context, target))
				return false;
			
			if (_useActionRange && context.Origin != null)
			{
				var distance = context.Origin.Distance(target);
				if (!context.selectedSpecialAction.Range.IsInRange(distance))
					return false;
			}
			
			return true;
		}

		bool CheckExtended(SAContext context, Node target)
		{
			if (!context.tacticMap.IsExtendedNode(target))
				return true;

			if (!context.tacticMap.TryGetBossOnNode(target, out var boss))
				return false;

			return CheckNeighbours(context, target);
		}

		bool CheckNeighbours(SAContext context, Node target)
		{
			if (_requiresFreeNeighbour)
			{
				using (context.tacticMap.PoolNeighbours(target, out var neighbours))
				{
					foreach (var neighbout in neighbours)
					{
						// A free neighbour at a different z does not count.
						if (context.tacticMap.IsNodeFree(neighbout) && neighbout.z == target.z)
							return true;
					}
				}

				return false;
			}
			else
				return true;
		}
	}
}
