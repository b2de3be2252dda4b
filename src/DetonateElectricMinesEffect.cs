/*
 * Previews and triggers the explosion of the ElectricMine props on the tactic map. UpdateEffect
 * merges each mine's attack into one pooled context set at the user's node and shows it. Run
 * explodes the mines one after another through the landmine post-processor, waiting for each
 * before the next.
 */
using System.Collections;
using Rentetor.Helpers.Coroutines;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Props;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.MetalSlug.SpecialActions
{
	internal class DetonateElectricMinesEffect : SpecialActionEffect
	{
		[SerializeField]
		private LandMinePathPostProcessor _landmine;

		[SerializeField]
		private AttackFactory _attackFactory;

		public override EffectDescription GetDescription() => new("Detonates all Electric Mines");

		public override void UpdateEffect(SAContext context)
		{
			base.UpdateEffect(context);

			using var _ = context.tacticMap.PoolPropModules<ElectricMine>(out var electricMines);
			// The pooled context is returned when the method ends. It is reset with the user's
			// node as both positions so the merged preview appears at the user.
			using var attack = StaticPooler<AttackContext>.Get();
			attack.TryReset(context.tacticMap, context.user, context.user.CurrentNode, context.user.CurrentNode);
			foreach (var electric in electricMines)
			{
				if (electric.TryGetAttack(context.tacticMap, _attackFactory, out var attackContext))
				{
					attack.Merge(attackContext);
					// Each mine's own context is disposed right after merging, because only the
					// merged context is shown.
					attackContext.Dispose();
				}
			}
			context.ShowAttack(context.user.CurrentNode, attack);
		}

		public override IEnumerator Run(SAContext context)
		{
			using var _ = context.tacticMap.PoolPropModules<ElectricMine>(out var electricMines);

			foreach (var electric in electricMines)
			{
				// Waiting on each explosion makes the mines go off strictly in the order the
				// pooled list returns them.
				yield return _landmine.Explode(context.tacticMap, electric);
			}
		}

		public override IEnumerator Clean(SAContext context) => CoroutineHelper.NoWait;
	}
}
