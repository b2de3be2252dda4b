/*
 * Puts the user's equipped weapon on cooldown for a configured number of turns once the action
 * finishes. The work happens in Clean after the ability feedback, while Run returns null.
 */
using System.Collections;
using Rentetor.MetalSlug.TacticMap;
using UnityEngine;

namespace Rentetor.MetalSlug.SpecialActions
{
	[CreateAssetMenu(fileName="CooldownEffect", menuName="MetalSlug/SpecialActions/Effects/CooldownEffect")]
	internal class CooldownEffect : SpecialActionEffect
	{
		[SerializeField]
		private string _format = "Applies cooldown for [COOLDOWN] turns";

		[SerializeField]
		private Values.IntValueRef _cooldown = null;

		/// <summary>
		/// Example: a cooldown value of 2 gives the text "Applies cooldown for 2 turns".
		/// </summary>
		public override string ToString() => _format.Replace("[COOLDOWN]", _cooldown.GetValue.ToString());

		public override EffectDescription GetDescription() => new(ToString());

		public override IEnumerator Run(SAContext context) => null;

		public override IEnumerator Clean(SAContext context)
		{
			// The feedback is awaited first, then the cooldown is set on the weapon equipped at
			// that moment.
			yield return CharacterFeedback.FeedbackAbility("Cooldown", context.user, context.ability);
			context.user.EquippedWeapon.SetCooldown(_cooldown.GetValue);
		}
	}
}
