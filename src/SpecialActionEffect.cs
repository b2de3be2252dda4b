/*
 * Base asset for special-action effects run as coroutines. Subclasses must provide a description,
 * Run and Clean. Prepare and CleanPrepare default to CoroutineHelper.NoWait, and CleanBeforeUpdate
 * and UpdateEffect default to doing nothing, so an effect overrides only the phases it needs.
 */
using System.Collections;
using Rentetor.Helpers.Coroutines;
using Rentetor.MetalSlug.TacticMap;

namespace Rentetor.MetalSlug.SpecialActions
{
    public class EffectDescription
    {
        public string description;

        public EffectDescription(string d) => description = d;
        public override string ToString() => description;
    }

    public abstract class SpecialActionEffect : RentetorScriptableObject
    {
        public abstract EffectDescription GetDescription();
        public abstract IEnumerator Run(SAContext context);
        public abstract IEnumerator Clean(SAContext context);
        
        public virtual IEnumerator Prepare(SAContext context) => CoroutineHelper.NoWait;
        public virtual void CleanBeforeUpdate(SAContext context) {}
        public virtual void UpdateEffect(SAContext context) {}
        public virtual IEnumerator CleanPrepare(SAContext context) => CoroutineHelper.NoWait;
    }
}
