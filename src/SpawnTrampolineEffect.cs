/*
 * Places a trampoline prop on a chosen node after removing every trampoline already on the map,
 * then sets how many times it can be used and plays its reveal.
 */
using System.Collections;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Props;
using UnityEngine;

namespace Rentetor.MetalSlug.SpecialActions
{
    [CreateAssetMenu(fileName = "SpawnTrampolineEffect", menuName = "MetalSlug/SpecialActions/Effects/SpawnTrampolineEffect")]
    internal class SpawnTrampolineEffect : SpecialActionEffect
    {
        [SerializeField] private TacticMapFactory _tacticmapFactory;
        [SerializeField] private PropModuleConfigTable _propTable;
        [SerializeField] private int _maxUses = 2;
        [SerializeField] private bool _useTargetsQueue;
        [SerializeField] private int _targetIndex;

        public override EffectDescription GetDescription()
        {
            return new EffectDescription("Spawn a Trampoline.");
        }

        public override IEnumerator Run(SAContext context)
        {
            // Existing trampolines are destroyed one at a time, each awaited, before the new one
            // is spawned, so the new one is never caught in this sweep.
            using (context.tacticMap.PoolPropModules<Trampoline>(out var existingTrampolines))
            {
                foreach (Trampoline existingTrampoline in existingTrampolines)
                    yield return existingTrampoline.Destroy();
            }
            
            // When the queue option is on, the node comes from the queued targets at the
            // configured index; otherwise it is the main target.
            Node target = _useTargetsQueue ? context.GetQueuedTarget(_targetIndex) : context.targetNode;
            
            Prop trampolinePropInstance = _tacticmapFactory.SpawnProp(context.tacticMap, target);
            Trampoline instance = _propTable.SpawnTrampoline(trampolinePropInstance);
            // The use limit is set before the reveal and defaults to two uses.
            instance.SetMaxUses(_maxUses);
            yield return instance.Reveal();
        }

        public override IEnumerator Clean(SAContext context)
        {
            return null;
        }
    }
}
