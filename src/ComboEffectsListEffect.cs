/*
 * Runs a common list of child effects and then either a combo list or a regular list, depending on
 * whether the user's combo, read in Prepare, reaches a required threshold. Prepare, UpdateEffect
 * and Clean forward to the children chosen by EffectsToRun. Run forwards list by list and, on the
 * combo branch, consumes the required combo and shows feedback. UpdateEffect also records a reach
 * target node and whether it held a potential target. When _requiresKilledTarget is set, Run does
 * nothing unless that node held a potential target at preview time and no longer holds one when
 * Run starts.
 */
using System.Collections;
using System.Collections.Generic;
using Rentetor.Helpers.Coroutines;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.SpecialActions.Conditions;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Characters;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.MetalSlug.SpecialActions
{
	[SafeInitializeOnLoad]
	[CreateAssetMenu(fileName = "ComboEffectsListEffect", menuName = "MetalSlug/SpecialActions/Effects/ComboEffectsListEffect")]
	internal class ComboEffectsListEffect : SpecialActionEffect
	{
		[SerializeField]
		private string _separator = " and ";

		[SerializeField]
		[ContextualizedText]
		private string _description = "If Ralf has [COMBO] Combo or more, run [COMBOEFFECTS]. Otherwise run [REGULAREFFECTS]";

		[SerializeField]
		private UnitsTrackedData _trackedData = null;

		[SerializeField]
		private bool _requiresKilledTarget = false;

		[SerializeField]
		private List<SpecialActionEffect> _commonEffects = null;

		[SerializeField]
		private int _requiredCombo = 0;

		[SerializeField]
		private List<SpecialActionEffect> _comboEffects = null;

		[SerializeField]
		private List<SpecialActionEffect> _regularEffects = null;

		/// <summary>
		/// Set only by UpdateEffect, and null when FillNodes finds no reach target.
		/// </summary>
		private Node _attackTarget;

		private int ComboBeforeRun { get; set; }

		private bool HasTargetBeforeRun { get; set; }

		public override EffectDescription GetDescription()
		{
			return new(
				_description
					.Replace("[COMBO]", _requiredCombo.ToCulture())
					.Replace("[COMBOEFFECTS]", _comboEffects.ConcatToString(_separator, null, e => e.GetDescription().description))
					.Replace("[REGULAREFFECTS]", _regularEffects.ConcatToString(_separator, null, e => e.GetDescription().description))
					);
		}

		public override IEnumerator Prepare(SAContext context)
		{
			// Read once here so that every later phase picks the same branch, even after Run
			// consumes combo.
			ComboBeforeRun = _trackedData.CurrentCombo(context.user);

			using var _ = this.EffectsToRun(out List<SpecialActionEffect> effects);
			foreach (var fx in effects) yield return fx.Prepare(context);
		}

		public override void UpdateEffect(SAContext context)
		{
			using var __ = PoolableList<Node>.Pool(out var nodes);
			// The direction and point outputs are discarded; only the attack target node is kept
			// for Run.
			if (BusterWrathReachTargetCondition.FillNodes(nodes, context, context.targetNode, out var dir, out var point, out _attackTarget))
			{
				HasTargetBeforeRun = context.tacticMap.HasPotentialTarget(_attackTarget);
			}
			else
			{
				HasTargetBeforeRun = false;
				_attackTarget = null;
			}

			using var _ = this.EffectsToRun(out List<SpecialActionEffect> effects);
			foreach (var fx in effects) fx.UpdateEffect(context);
		}


		public override IEnumerator Run(SAContext context)
		{
			// Example: an enemy is on the node at preview time and is still there when Run starts,
			// so it was not killed. Run then exits and no child effect runs.
			if (_requiresKilledTarget)
			{
				if (_attackTarget == null
				|| HasTargetBeforeRun == false)
					yield break;

				if (context.tacticMap.HasPotentialTarget( _attackTarget))
					yield break;
			}

			yield return Run(context, _commonEffects);

			// Example: with _requiredCombo 3 and ComboBeforeRun 4, the combo effects run, 3 combo
			// is consumed, and "-3 COMBO" feedback is shown.
			if (ComboBeforeRun >= _requiredCombo)
			{
				yield return Run(context, _comboEffects);
				_trackedData.ConsumeCombo(context.user, _requiredCombo);
				yield return CharacterFeedback.FeedbackAbility("-" + _requiredCombo.ToCulture() + " COMBO", context.user, context.ability);
			}
			else yield return Run(context, _regularEffects);
		}

		public override IEnumerator Clean(SAContext context)
		{
			using var _ = this.EffectsToRun(out List<SpecialActionEffect> effects);
			foreach (var fx in effects) yield return fx.Clean(context);
		}

		private IEnumerator Prepare(SAContext context, List<SpecialActionEffect> effects)
		{
			foreach (var e in effects) yield return e.Prepare(context);
		}

		/// <summary>
		/// Runs each child in list order and waits for each one to finish before starting the next.
		/// </summary>
		private IEnumerator Run(SAContext context, List<SpecialActionEffect> effects)
		{
			foreach (var e in effects) yield return e.Run(context);
		}

		private IEnumerator Clean(SAContext context, List<SpecialActionEffect> effects)
		{
			foreach (var e in effects) yield return e.Clean(context);
		}

		/// <summary>
		/// The caller must dispose the returned handle. The list holds the common effects first,
		/// then the branch picked by ComboBeforeRun.
		/// </summary>
		private PoolableList<SpecialActionEffect> EffectsToRun(out List<SpecialActionEffect> effects)
		{
			var back = PoolableList<SpecialActionEffect>.Pool(out effects);
			effects.AddRange(_commonEffects);

			if (ComboBeforeRun >= _requiredCombo)
			{
				effects.AddRange(_comboEffects);
			}
			else effects.AddRange(_regularEffects);

			return back;
		}
	}
}
