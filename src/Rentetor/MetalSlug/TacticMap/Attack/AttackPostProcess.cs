using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap.Attack
{
    /// <summary>What follows an attack that has run: each of its post processors in turn.</summary>
    [CreateAssetMenu(fileName = "AttackPostProcess", menuName = "MetalSlug/TacticMap/Attack/AttackPostProcess")]
    public class AttackPostProcess : RentetorScriptableObject
    {
        [SerializeField] private List<AttackPostProcessor> _postProcessors = new List<AttackPostProcessor>();

        /// <summary>Post processes the attack; a null attack does nothing.</summary>
        public IEnumerator SafePostProcess(AttackContext attack)
        {
            if (attack == null) yield break;
            foreach (var postProcessor in _postProcessors)
            {
                if (postProcessor.IsNotNull()) yield return postProcessor.PostProcess(attack);
            }
        }
    }
}
