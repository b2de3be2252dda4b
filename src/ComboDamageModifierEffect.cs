/*
 * Turns the user's current combo count into a temporary modifier on a damage characteristic for
 * the length of a special action. Prepare reads the combo, maps it through the configured
 * modifiers, and adds the resulting runtime modifier to the user. CleanPrepare removes that same
 * modifier and, if configured and the action actually ran, consumes the combo read in Prepare. Run
 * and Clean do nothing, so Prepare must come before CleanPrepare for Mods and ComboBeforeUse to be
 * set.
 */
using System.Collections;
using Rentetor.Helpers.Coroutines;
using Rentetor.MetalSlug.Characteristics;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Characters;
using UnityEngine;

namespace Rentetor.MetalSlug.SpecialActions
{
	[CreateAssetMenu(fileName = "ComboDamageModifierEffect", menuName = "MetalSlug/SpecialActions/Effects/ComboDamageModifierEffect")]
	internal class ComboDamageModifierEffect : SpecialActionEffect
	{
		[SerializeField]
		private bool _consumeCombo = true;

		[SerializeField]
		private UnitsTrackedData _trackedData = null;

		[SerializeField]
		private Characteristic _damage = null;

		[SerializeField]
		private Modifiers _comboModifiers = null;

		[SerializeField]
		private string _separator = "\n";

		[SerializeField]
		private ModifierImplementation.EModifierOperation _modifierType = ModifierImplementation.EModifierOperation.Add;

		[SerializeField]
		private ModifiersDescriptor _descriptor = null;

		private RuntimeModifier Mods { get; set; }

		/// <summary>
		/// Captured in Prepare so that the amount consumed in CleanPrepare matches the combo that
		/// built the modifier, even if the combo changed in between.
		/// </summary>
		private int ComboBeforeUse { get; set; }

		public override EffectDescription GetDescription() => new(_descriptor.GetDescription(_comboModifiers, _separator).Description);

		public override IEnumerator Prepare(SAContext context)
		{
			ComboBeforeUse = _trackedData.CurrentCombo(context.user);
			int modifiedValue = _comboModifiers.GetModifiedValue(_damage, ComboBeforeUse);

			Mods = new RuntimeModifier(_damage, _modifierType, modifiedValue);

			context.user.AddModifiers(Mods, true);

			return base.Prepare(context);
		}

		public override IEnumerator Run(SAContext context) => CoroutineHelper.NoWait;

		public override IEnumerator Clean(SAContext context) => CoroutineHelper.NoWait;

		public override IEnumerator CleanPrepare(SAContext context)
		{
			// Passing false takes back the exact instance that Prepare added with true.
			context.user.AddModifiers(Mods, false);

			// When the action did not run, the damage modifier is still removed but the combo is
			// left untouched.
			if (_consumeCombo && context.hasBeenRun)
				_trackedData.ConsumeCombo(context.user, ComboBeforeUse);

			return base.CleanPrepare(context);
		}
	}
}
