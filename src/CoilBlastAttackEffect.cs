/*
 * Builds one attack from the effect's origin toward each living player-party unit whose sheet is
 * in the configured list, then previews or executes those attacks. UpdateEffect merges the pooled
 * attacks into one preview shown at the last target's node. Run plays an FX on each target that is
 * not on the user's own node, waits for each attack in turn, then runs a single post-process over
 * the merged result. Both paths build the list through PoolAttacks and empty it with FreeAndClear
 * before the pooled list is returned.
 */
using System.Collections;
using System.Collections.Generic;
using Rentetor.Helpers.Coroutines;
using Rentetor.MetalSlug.Characters;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Attack;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.MetalSlug.SpecialActions
{
	[CreateAssetMenu(fileName="CoilBlastAttackEffect", menuName="MetalSlug/SpecialActions/Effects/CoilBlastAttackEffect")]
	internal class CoilBlastAttackEffect : SpecialActionEffect, IAttackEffect
	{
		[Header("Sheets")]
		[SerializeField]
		private CharacterParty _playerParty = null;

		[SerializeField]
		private List<CharacterSheet> _botSheets = null;

		[Header("Attack")]
		[SerializeField]
		private AttackFactory _attackFactory = null;

		[SerializeField]
		private AttackManager _attackManager = null;

		[SerializeField]
		private AttackPostProcess _attackPostProcess = null;

		[Header("FX")]
		[SerializeField]
		private FxSortHandle _fx = null;

		public override EffectDescription GetDescription() => new($"");

		public override void UpdateEffect(SAContext context)
		{
			// The using hands the pooled list back when the method ends, so the attacks must be
			// cleared from it before that happens.
			using var _ = this.PoolAttacks(context, out List<AttackContext> attacks);

			// The Count guard means no preview is shown when no matching unit is alive, and Last
			// is only reached on a non-empty list.
			if (attacks.Count > 0)
			{
				using AttackContext merge = attacks.PoolMerge();
				context.ShowAttack(attacks.Last().Pivot, merge);
			}

			attacks.FreeAndClear();
		}

		public override IEnumerator Run(SAContext context)
		{
			using var _ = this.PoolAttacks(context, out List<AttackContext> attacks);

			foreach (var attack in attacks)
			{
				// The FX is skipped when the attack pivot is the user's own node. It is started as
				// a detached coroutine, so it plays alongside the attack instead of delaying it.
				if (attack.Pivot != context.user.CurrentNode
					&& context.tacticMap.TryFindCharacterOnNode(attack.Pivot, out var character))
				{
					CoroutineHelper.StartCoroutine(_fx.Play(context.tacticMap, character, character.CurrentNode, false));
				}
				yield return _attackManager.SafeAttack(attack);
			}

			if (attacks.Count > 0) // This is here to to that only 1 FieldInspector is run for this effect
			{
				using AttackContext merge = attacks.PoolMerge();
				yield return _attackPostProcess.SafePostProcess(merge);
			}

			attacks.FreeAndClear();
		}

		public override IEnumerator Clean(SAContext context) => CoroutineHelper.NoWait;

		public override IEnumerator CleanPrepare(SAContext context)
		{
			context.ClearView();
			return base.CleanPrepare(context);
		}

		/// <summary>
		/// The caller owns the returned handle and must dispose it. Each matching target gives one
		/// attack from context.Origin to the target's current node, marked with SetIsDummy(false,
		/// false); for example, two matching living units give a list of two attacks.
		/// </summary>
		private PoolableList<AttackContext> PoolAttacks(SAContext context, out List<AttackContext> attacks)
		{
			var back = PoolableList<AttackContext>.Pool(out attacks);

			// The target list is only needed while the attacks are built, so its pooled handle is
			// released when this method returns.
			using var _ = _playerParty.PoolUnitsAliveWithSheets(_botSheets, out List<CharacterInstance> targets);

			foreach (var target in targets)
			{
				var attack = context.CreateAttack(context.Origin, target.CurrentNode, _attackFactory);
				attack.SetIsDummy(false, false);
				attacks.Add(attack);
			}

			return back;
		}
	}
}
