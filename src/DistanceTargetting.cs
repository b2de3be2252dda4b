/*
 * Configurable targetting that accepts a node when it lies within a distance band from an origin.
 * Further options require the same altitude, alignment with the user, no reuse of queued targets,
 * and reachability through a RangeComputer when the cross shape is on. IsInRange takes the origin
 * from the overridable GetOrigin. It then runs the reuse, distance, alignment, extended-graph and
 * range checks in that order and stops at the first failure. CanValidate requires every listed
 * SpecialActionCondition to pass.
 */
using System.Collections.Generic;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Attack;
using Rentetor.Tools;
using Rentetor.Tools.Attributes;
using Sirenix.OdinInspector;
using UnityEngine;
using Extensions = Rentetor.MetalSlug.TacticMap.TacticMapGraphExtensions;

namespace Rentetor.MetalSlug.SpecialActions
{
	[CreateAssetMenu(menuName = "MetalSlug/SpecialActions/Targetting/DistanceTargetting", fileName = "DistanceTargetting")]
	class DistanceTargetting : SpecialActionTargetting
	{
		[Header("Origin")]
		[SerializeField] bool _usePreviousTargetAsOrigin;
		/// <summary>
		/// The inspector only hides this option; it is not cleared. GetOrigin checks it first, so
		/// it wins if both origin options are set.
		/// </summary>
		[SerializeField, HideIf("_usePreviousTargetAsOrigin")] bool _useTargetQueueAsOrigin;
		[SerializeField, ShowIf("_useTargetQueueAsOrigin")] int _originIndex;

		[Header("Range")] 
		[SerializeField] bool _useActionRange;
		/// <summary>
		/// Distance band used when _useActionRange is off; the default is the up vector, (0, 1).
		/// </summary>
		[SerializeField, HideIf("_useActionRange")] Vector2Int _range = Vector2Int.up;
		/// <summary>
		/// Read only by RangeConditions, which also requires _crossShape, matching when the
		/// inspector shows it.
		/// </summary>
		[SerializeField, ShowIf("_crossShape")] RangeComputer _rangeComputer;
		[SerializeField] bool _rangeOverVoid;
		[SerializeField] bool _crossShape;

		[Header("Conditions")] 	
		[SerializeField] bool _checkAltitude = true;
		[SerializeField] bool _alignedWithUser;
		[SerializeField] bool _forbidTargetReuse;
		[SerializeField] List<SpecialActionCondition> _conditions;
		
		public override bool IsInRange(SAContext context, Node target)
		{
			if (!TargetReuseCondition(context, target))
				return false;
				
			var origin = GetOrigin(context);

			if (!DistanceConditions(context, target, origin) 
			    || !UserAlignmentConditions(context, target, origin)
			    || !ExtendedGraphConditions(context, target, origin)
			    || !RangeConditions(context, target, origin))
				return false;

			return true;
		}

		public override bool CanValidate(SAContext context, Node target)
		{
			foreach (var condition in _conditions)
			{
				if (!condition.CanValidate(context, target))
					return false;
			}

			return true;
		}

		/// <summary>
		/// Falls back to context.Origin; the previous-target option has no effect while the queue
		/// is empty.
		/// </summary>
		protected virtual Node GetOrigin(SAContext context)
		{
			var origin = context.Origin;
			
			if (_useTargetQueueAsOrigin)
				origin = context.GetQueuedTargetOrBase(_originIndex);
			else if (_usePreviousTargetAsOrigin && !context.EmptyQueue)
				origin = context.LastQueued;
			
			return origin;
		}
		
		bool TargetReuseCondition(SAContext context, Node target)
		{
			if (!_forbidTargetReuse)
				return true;
			
			// The node itself is rejected if already queued; after that, an entity standing on any
			// queued node is rejected, so it can't be picked again through another node it
			// occupies.
			if (context.HasTargetInQueue(target))
				return false;
			
			using (context.PoolTargetsInQueue(out var queue))
			using (context.tacticMap.PoolEntitiesOnNodes(queue, out var entitiesInQueue))
			{
				if (context.tacticMap.TryGetEntityOnNode(target, out var entity))
					return !entitiesInQueue.Contains(entity);
			}
			
			return true;
		}
		
		bool DistanceConditions(SAContext context, Node target, Node origin)
		{
			var distance = origin.Distance(target);
			// Either the action's range or the serialized _range is tested against the distance
			// from origin to target.
			if (!(_useActionRange ? context.selectedSpecialAction.Range : _range).IsInRange(distance))
				return false;
			
			if (_checkAltitude && !origin.HasSameAltitude(target))
				return false;
			
			// Cross shape only demands alignment here; RangeConditions adds the path check.
			if (_crossShape && !origin.IsAligned(target))
				return false;
			
			return true;
		}

		bool UserAlignmentConditions(SAContext context, Node target, Node origin)
		{
			if (_alignedWithUser)
			{
				if (!context.user.CurrentNode.IsAligned(target))
					return false;
				
				//If we're at distance 1 (ie we use actions on tiles around the user), 
				//the condition for the user to be aligned with target is already checked
				//This condition is about allowing to target something at distance > 2 only if it's aligned with the user too
				if (origin != context.user.CurrentNode && !context.user.CurrentNode.AreAligned(origin, target))
					return false;
			}

			return true;
		}
		
		bool ExtendedGraphConditions(SAContext context, Node target, Node origin)
		{
			// Nodes outside the extended graph pass. Extended nodes need _rangeOverVoid. At a
			// different elevation from the origin, they fail if the origin shares elevation with
			// any node on the same 2D cell, or if any such node lies lower than the target.
			if (!context.tacticMap.IsExtendedNode(target))
				return true;
				
			if (!_rangeOverVoid)
				return false;
				
			if (!origin.HasSameElevation(target))
			{
				using (context.tacticMap.ExtendGraph.PoolNodesMatching2DCoordinates(target, out var coveringNodes))
				{
					foreach (var node in coveringNodes)
					{
						//Source on a node above == ring to enemies from ground
						if (origin.HasSameElevation(node))
							return false;
					}

					foreach (var node in coveringNodes)
					{
						if (node.Elevation() < target.Elevation())
							return false;
					}
				}
			}
			
			return true;
		}
		
		bool RangeConditions(SAContext context, Node target, Node origin)
		{
			if (_crossShape && _rangeComputer.IsNotNull())
			{
				// The parameters mirror this asset's settings: overObstacle is the inverse of
				// _checkAltitude, and the range is not cumulative.
				var parameters = new RangeComputer.SExplorationParameters
				{
					range = _useActionRange ? context.selectedSpecialAction.Range : _range,
					canUseNodeOverVoid = _rangeOverVoid,
					cumulativeRange = false,
					overObstacle = !_checkAltitude
				};

				return _rangeComputer.IsInRange(context, origin, parameters, target);
			}
			
			return true;
		}
	}
}
