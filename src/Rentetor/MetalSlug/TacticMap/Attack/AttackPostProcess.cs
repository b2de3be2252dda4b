using System.Collections;
using System.Collections.Generic;
using Rentetor.Helpers.Coroutines;
using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap.Attack
{
    /// <summary>What follows an attack that has run: each of its post processors in turn.</summary>
    [CreateAssetMenu(fileName = "AttackPostProcess", menuName = "MetalSlug/TacticMap/Attack/AttackPostProcess")]
    public class AttackPostProcess : RentetorScriptableObject
    {
        [SerializeField] private List<AttackPostProcessor> _postProcessors = new List<AttackPostProcessor>();

        /// <summary>Each post processor in turn.</summary>
        public IEnumerator PostProcess(AttackContext attack)
        {
            foreach (var postProcessor in _postProcessors)
            {
                if (postProcessor.IsNotNull()) yield return postProcessor.PostProcess(attack);
            }
        }
    }

    public static class AttackPostProcessExtensions
    {
        /// <summary>Post processes the attack; a null attack, or no post process, does nothing.</summary>
        public static IEnumerator SafePostProcess(this AttackPostProcess postProcess, AttackContext attack)
            => postProcess != null && attack != null ? postProcess.PostProcess(attack) : CoroutineHelper.NoWait;
    }
}
