using System.Collections;

namespace Rentetor.MetalSlug.TacticMap.SpecialActions
{
    /// <summary>
    /// Runs after a special action, in the flow's list order. PostProcess tells whether it applies
    /// to the action just used and hands out its routine; only a post processor that applies has
    /// its routine run.
    /// </summary>
    public abstract class SpecialActionPostProcessor : RentetorScriptableObject
    {
        protected abstract bool PostProcess(SAContext context, out IEnumerator postProcess);

        public IEnumerator Run(SAContext context)
        {
            if (PostProcess(context, out var postProcess))
                yield return postProcess;
        }
    }
}
