/*
 * Grants the user power and dodge through ApplyAdrenaline and builds a description from the two
 * configured amounts. Each feedback string has its "[AMOUNT]" token replaced with the gain.
 */
using System.Collections;
using Rentetor.Helpers.Coroutines;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Adrenaline;
using UnityEngine;

namespace Rentetor.MetalSlug.SpecialActions
{
    [CreateAssetMenu(fileName = "WarmingUpEffect", menuName = "MetalSlug/SpecialActions/Effects/WarmingUpEffect")]
    internal class WarmingUpEffect : SpecialActionEffect
    {
        [Header("PWR")]
        [SerializeField] private int _powerGain = 1;
        [SerializeField] private string _powerFeedback = "+[AMOUNT] PWR";

        [SerializeField] private int _dodgeGain = 1;
        [SerializeField] private string _dodgeFeedback = "+[AMOUNT] Dodge";

        [Header("Dodge")] [SerializeField] private ApplyAdrenaline _applyAdrenaline;

        public override EffectDescription GetDescription()
        {
            // A zero gain makes Feedback return null, so only the other gain is listed.
            string power = Feedback(_powerGain, _powerFeedback);
            string dodge = Feedback(_dodgeGain, _dodgeFeedback);
            // Example: power 1 and dodge 2 give "+1 PWR, +2 Dodge"; power 1 and dodge 0 give "+1
            // PWR"; both zero gives null.
            return new EffectDescription(power == null || dodge == null ? power ?? dodge : $"{power}, {dodge}");
        }

        public override IEnumerator Run(SAContext context)
        {
            // Only positive gains are applied, dodge before power, and each routine is yielded
            // before the next starts.
            if (_dodgeGain > 0) yield return _applyAdrenaline.AddSurgeFeedback(context.user, _dodgeGain, context.ability);
            if (_powerGain > 0) yield return _applyAdrenaline.AddPower(context.user, _powerGain, context.ability);
        }

        public override IEnumerator Clean(SAContext context) { return CoroutineHelper.NoWait; }

        private string Feedback(int gain, string format)
        {
            if (gain == 0) return null;
            // Every "[AMOUNT]" occurrence is replaced with the gain formatted by ToCulture.
            return format.Replace("[AMOUNT]", gain.ToCulture());
        }
    }
}
