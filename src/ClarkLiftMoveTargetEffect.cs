/*
 * Replaces the move effect's origin with the final node reported by
 * BusterWrathReachTargetCondition.FillNodes when that call succeeds, and otherwise keeps the base
 * origin.
 */
using System.Collections.Generic;
using Rentetor.Tools;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.SpecialActions.Conditions;
using Rentetor.MetalSlug.TacticMap;
using UnityEngine;

namespace Rentetor.MetalSlug.SpecialActions
{
	[CreateAssetMenu(fileName = "ClarkLiftMoveTargetEffect", menuName = "MetalSlug/SpecialActions/Effects/ClarkLiftMoveTargetEffect")]
	internal class ClarkLiftMoveTargetEffect : MoveTargetEffect
	{
		/// <summary>
		/// Gets the context origin, handling the situation where Clark has already moved
		/// </summary>
		protected override Node GetOrigin(SAContext context)
		{
			Node origin = base.GetOrigin(context);
			using PoolableList<Node> pooledNodes = PoolableList<Node>.Pool(out List<Node> nodes);

			// The filled node list is pooled and thrown away; only the final node is used.
			if (BusterWrathReachTargetCondition.FillNodes(nodes, context, origin, out _, out _, out Node final))
				return final;

			return origin;
		}
	}
}
