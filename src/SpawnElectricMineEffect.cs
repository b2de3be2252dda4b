/*
 * Places an electric mine on a chosen node by delegating to a hypertension attack post-processor,
 * after playing a sound effect at the node. A node that already holds a land mine is left alone.
 */
using System.Collections;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Attack;
using Rentetor.MetalSlug.TacticMap.Props;
using Rentetor.Tools.Audio;
using UnityEngine;

namespace Rentetor.MetalSlug.SpecialActions
{
    [CreateAssetMenu(fileName = "SpawnElectricMineEffect", menuName = "MetalSlug/SpecialActions/Effects/SpawnElectricMineEffect")]
    internal class SpawnElectricMineEffect : SpecialActionEffect
    {
        [SerializeField] private HypertensionAttackPostProcessor _hypertension;
        [SerializeField] private string _mineAnim;
        [SerializeField] private bool _useTargetsQueue;
        [SerializeField] private int _targetIndex;
        [SerializeField] private AudioPlayer _audioPlayer;
        [SerializeField] private AudioEvent _sfx;

        public override EffectDescription GetDescription()
        {
            return new EffectDescription("Spawn an Electric Mine.");
        }

        public override IEnumerator Run(SAContext context)
        {
            // When the queue option is on, the node comes from the context's queued targets at the
            // configured index instead of the main target node.
            Node target = _useTargetsQueue ? context.GetQueuedTarget(_targetIndex) : context.targetNode;
            // A missing target, or a LandMine module already on the node, ends the effect with no
            // sound and no spawn. This keeps the effect from stacking a second mine on the same
            // node.
            if (target == null || context.tacticMap.HasPropModule<LandMine>(target))
                yield break;
            _audioPlayer.SafePlay(_sfx, target.ElevatedPosition);
            yield return _hypertension.SpawnMine(context.tacticMap, context.user, target, false, false, _mineAnim);
        }

        public override IEnumerator Clean(SAContext context)
        {
            // There is nothing to undo, so this returns null instead of an enumerator.
            return null;
        }
    }
}
