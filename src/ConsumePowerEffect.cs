/*
 * Clears the user's power through the configured adrenaline component when the action runs; it has
 * a fixed description and no cleanup step.
 */
using System.Collections;
using Rentetor.Helpers.Coroutines;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Adrenaline;
using UnityEngine;

namespace Rentetor.MetalSlug.SpecialActions
{
	[CreateAssetMenu(fileName = "ConsumePowerEffect", menuName = "MetalSlug/SpecialActions/Effects/ConsumePowerEffect")]
	internal class ConsumePowerEffect : SpecialActionEffect
	{
		[SerializeField]
		private ApplyAdrenaline _applyAdrenaline = null;

		public override EffectDescription GetDescription() => new("Consume PWR");

		/// <summary>
		/// Returns the ClearPower coroutine directly, so the action waits on it as part of Run.
		/// </summary>
		public override IEnumerator Run(SAContext context) => _applyAdrenaline.ClearPower(context.user);

		public override IEnumerator Clean(SAContext context) => CoroutineHelper.NoWait;
	}
}
