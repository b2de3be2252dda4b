/*
 * Heals a character by an amount derived from that character's adrenaline, passed through a
 * configurable modifier. A single lazily created HealContext is shared by every phase. Prepare and
 * UpdateEffect refill it from the current target, Run applies it, and CleanPrepare cleans it
 * through the heal manager. The target is either the user or the character on the target node,
 * chosen by a serialized setting; when none is found, the context is reset to empty.
 */
using System.Collections;
using Rentetor.Helpers.Coroutines;
using Rentetor.MetalSlug.Characteristics;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Heal;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.MetalSlug.SpecialActions
{
	[CreateAssetMenu(fileName = "ConvertAdrenalineToHealthEffect", menuName = "MetalSlug/SpecialActions/Effects/ConvertAdrenalineToHealthEffect")]
	public class ConvertAdrenalineToHealthEffect : SpecialActionEffect
	{
		private enum EModifierTarget
		{
			Self,
			Target,
		}

		[SerializeField]
		private SFormat _characteristicFormat = new(true, "Characteristic");

		[SerializeField]
		[ContextualizedText]
		private string _description = "Convert [ADRENALINE] in to [MODIFIER][HEALTH]";

		[SerializeField]
		private EModifierTarget _target = EModifierTarget.Self;

		[SerializeField]
		private HealManager _healManager = null;

		[SerializeField]
		private Characteristic _adrenaline = null;

		[SerializeField]
		private Characteristic _health = null;

		[SerializeField]
		private Formatter _formatter = null;

		[SerializeField]
		protected ModifierImplementation _convertModifier = null;

		private HealContext _heal;

		private HealContext Heal
		{
			// Created on first access and then reused, so UpdateEffect can compare the target from
			// the previous update with the new one.
			get => _heal ??= new HealContext();
		}

		public override EffectDescription GetDescription()
		{
			string description = _description
				.Replace("[ADRENALINE]", _formatter.Format(_adrenaline, _characteristicFormat))
				.Replace("[MODIFIER]", _convertModifier.ToString())
				.Replace("[HEALTH]", _formatter.Format(_health, _characteristicFormat))
				;
			return new EffectDescription(description);
		}

		public override IEnumerator Prepare(SAContext context)
		{
			var heal = UpdateContext(context);
			_healManager.PrepareHeal(heal);

			return base.Prepare(context);
		}

		public override void UpdateEffect(SAContext context)
		{
			// Must be read before UpdateContext overwrites the shared context.
			var previousTarget = Heal.Target;
			var heal = UpdateContext(context);

			// Both the old and the new target are refreshed, so a character that lost the preview
			// updates too. When the target is unchanged, the callback runs only once.
			previousTarget?.CallUpdateCallback();
			if (previousTarget != heal.Target)
				heal.Target?.CallUpdateCallback();

			base.UpdateEffect(context);
		}

		public override IEnumerator Run(SAContext context)
		{
			// Applies the context filled by the last Prepare or UpdateEffect rather than
			// recomputing it, and skips the heal when no target is found now.
			if (TryGetTarget(context, _target, out var target) == false) return CoroutineHelper.NoWait;

			_healManager.ApplyHeal(Heal);

			return CoroutineHelper.NoWait;
		}

		public override IEnumerator Clean(SAContext context) => CoroutineHelper.NoWait;

		public override IEnumerator CleanPrepare(SAContext context)
		{
			_healManager.CleanHeal(Heal);

			return base.CleanPrepare(context);
		}

		private bool TryGetTarget(SAContext context, EModifierTarget modTarget, out CharacterInstance target)
		{
			switch (modTarget)
			{
				case EModifierTarget.Self:
					target = context.user;
					return true;
				case EModifierTarget.Target:
					target = context.characterTarget;
					// Target mode requires a non-null characterTarget. The out value is then
					// replaced by the character found on targetNode, and the method fails if that
					// node is empty.
					return target != null && context.tacticMap.TryFindCharacterOnNode(context.targetNode, out target);
				default:
					target = null;
					return false;
			}
		}

		private HealContext UpdateContext(SAContext context)
		{
			var heal = Heal;

			if (TryGetTarget(context, _target, out var target) == false)
			{
				heal.Reset();
				return heal;
			}

			// Example: with 10 adrenaline and a modifier that multiplies by 2, the context is
			// reset to heal the target for 20.
			int adrenaline = target.Adrenaline;

			int modifiedHeal = _convertModifier.GetModifiedValue(adrenaline);

			heal.Reset(target, modifiedHeal);

			return heal;
		}
	}
}
