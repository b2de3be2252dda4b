using System.Collections;

namespace Rentetor.MetalSlug.TacticMap.Flow
{
    /// <summary>
    /// Runs at the level's end, in the flow's list order; only a post processor that applies has
    /// its routine run.
    /// </summary>
    public abstract class FlowPostProcessor : RentetorScriptableObject
    {
        protected abstract bool PostProcess(out IEnumerator postProcess);

        public IEnumerator Run()
        {
            if (PostProcess(out var postProcess))
                yield return postProcess;
        }
    }
}
