/*
 * Forces the guerrilla post-processor to trigger for the user, with a description naming the
 * configured ability.
 */
using System.Collections;
using Rentetor.MetalSlug.Abilities;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Attack;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.MetalSlug.SpecialActions
{
    [CreateAssetMenu(fileName = "TriggerGuerillaPostProcessEffect", menuName = "MetalSlug/SpecialActions/Effects/TriggerGuerillaPostProcessEffect")]
    internal class TriggerGuerillaPostProcessEffect : SpecialActionEffect
    {
        [SerializeField] private GuerrillaPostProcessor _guerillaPostProcessor;
        [SerializeField] private Ability _guerrilla;
        [SerializeField, Tools.ContextualizedText] private string _description = "Trigger [GUERILLA]";
        [SerializeField] private Tools.Formatter _formatter;
        [SerializeField] private SFormat _abilityFormat = new SFormat(true, "Ability");
        
        public override EffectDescription GetDescription()
        {
            // The [GUERILLA] token in the description is replaced by the ability, formatted
            // through the formatter with the ability format.
            return new EffectDescription(_description.Replace("[GUERILLA]", _formatter.Format(_guerrilla, _abilityFormat)));
        }

        public override IEnumerator Run(SAContext context)
        {
            // The trigger happens synchronously, and the coroutine ends without waiting.
            _guerillaPostProcessor.ForceTrigger(context.user);
            yield break;
        }

        public override IEnumerator Clean(SAContext context)
        {
            // Yields a single null step and does nothing else.
            yield return null;
        }
    }
}
