/*
 * Targets a living character on an aligned node at distance 1 from the user, and needs a free node
 * directly behind the user, on the side away from the target, as the destination. IsInRange
 * delegates to the public static TryGetDestination, so the same node can be computed outside this
 * asset. CanValidate accepts any node once the range check has passed.
 */
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.TacticMap;
using Sirenix.OdinInspector;
using UnityEngine;
using Extensions = Rentetor.MetalSlug.TacticMap.TacticMapGraphExtensions;

namespace Rentetor.MetalSlug.SpecialActions
{		
	[CreateAssetMenu(menuName = "MetalSlug/SpecialActions/Targetting/ArgentineBackbreakerTargetting", fileName = "ArgentineBackbreakerTargetting")]
	class ArgentineBackbreakerTargetting : SpecialActionTargetting
	{
		public static bool TryGetDestination(Node target, SAContext context, out Node destination)
		{
			var user = context.user;
			var start = user.CurrentNode;
			
			// Any failed check sets destination to null before returning false, so callers never
			// get a stale node.
			if (!target.IsAligned(start) || target.Distance(start) != 1 
			    || !context.tacticMap.TryFindCharacterOnNode(target, out var targetUnit) || !targetUnit.Alive)
			{
				destination = null;
				return false;
			}
			
			// The direction runs from target to user, so stepping once more from the user
			// continues away from the target; e.g. target (2,0) and user (1,0) give direction
			// (-1,0) and destination (0,0).
			var direction = target.DirectionTo(start);
			destination = context.tacticMap.Neighbour(start, direction);
			
			return destination != null && context.tacticMap.IsNodeFree(destination);
		}
		
		public override bool IsInRange(SAContext context, Node target) => TryGetDestination(target, context, out _);
		public override bool CanValidate(SAContext context, Node target) => true;
	}
}
