/*
 * Base for effects that turn a number taken from game state into a temporary modifier on one
 * characteristic of the user. Subclasses only supply the number through GetValue. Prepare maps it
 * through the configured modifiers, wraps it as a runtime modifier and adds it to the user, and
 * CleanPrepare removes that same modifier. Run and Clean do nothing.
 */
using System.Collections;
using Rentetor.Helpers.Coroutines;
using Rentetor.MetalSlug.Characteristics;
using Rentetor.MetalSlug.TacticMap;
using UnityEngine;

namespace Rentetor.MetalSlug.SpecialActions
{
	internal abstract class ConvertValueToModifiersEffect : SpecialActionEffect
	{
		[Header("Modifiers")]
		[SerializeField]
		private Characteristic _impactedCharacteristic = null;

		[SerializeField]
		private ModifierImplementation.EModifierOperation _modifierType = ModifierImplementation.EModifierOperation.Add;

		[SerializeField]
		private string _separator = "\n";

		[SerializeField]
		private ModifiersDescriptor _descriptor = null;

		[Header("Value to Convert")]
		[SerializeField]
		private Modifiers _valueModifiers = null;

		/// <summary>
		/// Holds the instance added in Prepare so that CleanPrepare removes the same one. Each
		/// Prepare replaces it with a new instance.
		/// </summary>
		private RuntimeModifier Mods { get; set; }

		protected abstract int GetValue(SAContext context);

		public override EffectDescription GetDescription() => new(_descriptor.GetDescription(_valueModifiers, _separator).Description);

		public override IEnumerator Prepare(SAContext context)
		{
			// Sampled once at Prepare time, so changes to the value later in the action do not
			// alter the modifier.
			int value = GetValue(context);
			int modifiedValue = _valueModifiers.GetModifiedValue(_impactedCharacteristic, value);

			Mods = new RuntimeModifier(_impactedCharacteristic, _modifierType, modifiedValue);

			context.user.AddModifiers(Mods, true);

			return base.Prepare(context);
		}

		public override IEnumerator Run(SAContext context) => CoroutineHelper.NoWait;

		public override IEnumerator Clean(SAContext context) => CoroutineHelper.NoWait;

		public override IEnumerator CleanPrepare(SAContext context)
		{
			context.user.AddModifiers(Mods, false);

			return base.CleanPrepare(context);
		}
	}
}
