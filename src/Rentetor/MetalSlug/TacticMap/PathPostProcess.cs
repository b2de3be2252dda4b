using System.Collections;
using System.Collections.Generic;
using Rentetor.Helpers.Coroutines;
using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap
{
    /// <summary>
    /// What a path does to the map once it is walked: each post processor (mines, clouds, after
    /// images...) runs on the path in turn.
    /// </summary>
    [CreateAssetMenu(fileName = "PathPostProcess", menuName = "MetalSlug/TacticMap/PathPostProcess")]
    public class PathPostProcess : RentetorScriptableObject
    {
        [SerializeField] private List<PathPostProcessor> _postProcessors = new List<PathPostProcessor>();

        public IEnumerator PostProcess(PathContext path)
        {
            if (path == null || path.Owner == null) yield break;
            foreach (PathPostProcessor postProcessor in _postProcessors)
            {
                if (postProcessor != null) yield return postProcessor.PostProcess(path);
            }
        }
    }

    /// <summary>One thing a walked path does to the map.</summary>
    public abstract class PathPostProcessor : RentetorScriptableObject
    {
        public abstract IEnumerator PostProcess(PathContext path);
    }

    public static class PathPostProcessExtensions
    {
        /// <summary>Post processes the path, or nothing when no post process is set.</summary>
        public static IEnumerator SafePostProcess(this PathPostProcess postProcess, PathContext path)
            => postProcess != null ? postProcess.PostProcess(path) : CoroutineHelper.NoWait;
    }
}
