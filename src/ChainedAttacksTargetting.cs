/*
 * Checks a target against a range computed from the user's node, or from the first queued target
 * once the queue is non-empty, and can also require the area of effect to hit something. IsInRange
 * simulates the user standing on that origin. It reruns the RangeComputer only when the cached
 * map, user, action or origin has changed, and merges the result into the context's extended
 * graph. CanValidate reads the AttackContext left by IsInRange, so it depends on IsInRange having
 * run first for the same context.
 */
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Attack;
using UnityEngine;
using AttackExtensions = Rentetor.MetalSlug.TacticMap.Attack.AttackExtensions;
using Extensions = Rentetor.MetalSlug.TacticMap.TacticMapGraphExtensions;
using Node = Rentetor.MetalSlug.Pathfinding.Node;

namespace Rentetor.MetalSlug.SpecialActions
{
	[CreateAssetMenu(fileName = "ChainedAttacksTargetting", menuName = "MetalSlug/SpecialActions/Targetting/ChainedAttacksTargetting")]
	class ChainedAttacksTargetting : SpecialActionTargetting
	{
		[SerializeField] RangeComputer _rangeComputer;
		[SerializeField] AoeComputer _aoeComputer;
		[SerializeField] bool _requiresTargetOnNode;
		[SerializeField] bool _useActionRange;

		/// <summary>
		/// Created lazily and reused across calls; it keeps the range from the last recompute for
		/// CanValidate to read.
		/// </summary>
		AttackContext _attack;
		AttackContext Attack => _attack ??= new AttackContext();

		/// <summary>
		/// The default SCache has null ids, so Match fails and the first IsInRange call always
		/// recomputes.
		/// </summary>
		SCache Cache { get; set;}

		public override bool IsInRange(SAContext context, Node target)
		{
			if (!CheckDistance(context, target))
				return false;

			var origin = context.EmptyQueue ? context.user.CurrentNode : context.GetQueuedTarget(0);

			// The range is computed while the user is simulated on origin, and the scope is
			// disposed afterwards.
			using (SimulateUnitNodeScope.SafePool(context.user, origin))
			{
				var attack = Attack;
				if (NeedsRecompute(context, origin))
				{
					attack.TryReset(context.tacticMap, context.user, origin, origin);
					_rangeComputer.Apply(attack);
					context.ExtendGraph.Merge(attack.ExtendGraph);
				}
				
				// The cache is rewritten even when nothing was recomputed, because the key is
				// unchanged in that case.
				SetCache(context, origin);
				return attack.RangeContext.Contains(target);
			}
		}
		
		public override bool CanValidate(SAContext context, Node target)
		{
			// The AoE path runs only for patterns covering more than one node; otherwise
			// validation falls back to checking for a killable entity on the target.
			if (_requiresTargetOnNode && _aoeComputer.IsNotNull() && Attack != null
				&& Attack.AoePatron.IsNotNull() && Attack.AoePatron.GetNodesCount() > 1)
			{
				// Pivot and direction are moved to the target, and earlier AoE and target results
				// are cleared, before the AoE is applied, so hits from a previous node don't carry
				// over.
				Attack.ForceSetPivot(target);
				var direction = Attack.RangeContext.Direction(target);
				
				Attack.SetDirection(direction);
				Attack.AoeContext.Reset();
				Attack.TargetsContext.Reset();
				
				_aoeComputer.Apply(Attack);
				return Attack.TargetsContext.GetTargetsCount() > 0;
			}
			
			return !_requiresTargetOnNode || context.tacticMap.HasKillableEntity(target);
		}

		bool NeedsRecompute(SAContext context, Node origin) => !Cache.Match(context, origin);
		
		void SetCache(SAContext context, Node origin) => Cache = new SCache(context, origin);

		bool CheckDistance(SAContext context, Node target)
		{
			if (_useActionRange && context.Origin != null)
			{
				var distance = context.Origin.Distance(target);
				if (!context.selectedSpecialAction.Range.IsInRange(distance))
					return false;
			}
			
			return true;
		}

		struct SCache
		{
			int _tacticMapHash;
			string _unit;
			string _action;
			Vector3Int _origin;
        
			public SCache(SAContext context, Node origin)
			{
				// The map's hash code identifies the map instance; missing values become 0, null
				// or default coordinates.
				_tacticMapHash = context?.tacticMap?.GetHashCode() ?? 0;
				_unit = context?.user?.UniqueId;
				_action = context?.selectedSpecialAction?.UniqueId;
				_origin = origin?.Coordinates ?? default;
			}
        
			public bool Match(SAContext context, Node origin)
			{
				// Any null input or empty stored id counts as a miss, which forces a recompute.
				if (context is not { tacticMap: not null } || context.user.IsNull() 
				    || context.selectedSpecialAction.IsNull() || origin == null 
				    || _unit.IsNullOrEmpty() || _action.IsNullOrEmpty())
					return false;

				return context.tacticMap.GetHashCode() == _tacticMapHash 
				       && context.user.UniqueId == _unit 
				       && context.selectedSpecialAction.UniqueId == _action 
				       && origin.Coordinates == _origin;
			}
		}
	}
}
