/*
 * Relocates an electric mine from queued node 0 to queued node 1. It plays the mine's exit sound
 * and animation, deactivates the old prop, then spawns a new mine at the destination through the
 * hypertension post-processor with the arrival sound and animation.
 */
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Attack;
using Rentetor.MetalSlug.TacticMap.Props;
using Rentetor.Tools;
using Rentetor.Tools.Audio;
using System.Collections;
using UnityEngine;

namespace Rentetor.MetalSlug.SpecialActions
{
    internal class MoveElectricMineEffect : SpecialActionEffect
    {
        [Header("Anims")]
        [SerializeField] private string _inAnim = "WormholeIN";
        [SerializeField] private string _outAnim = "WormholeOUT";

        [SerializeField] private HypertensionAttackPostProcessor _hypertension = null;

        [Header("Audio")]
        [SerializeField] private AudioPlayer _audioPlayer = null;
        [SerializeField] private AudioEvent _inSfx = null;
        [SerializeField] private AudioEvent _outSfx = null;

        public override EffectDescription GetDescription() => new("Moves an Electric Mine");

        public override IEnumerator Run(SAContext context)
        {
            Pathfinding.Node originNode = context.GetQueuedTarget(0);
            Pathfinding.Node destinationNode = context.GetQueuedTarget(1);
            // Stops without effect when no electric mine sits on the origin, or when any land mine
            // already occupies the destination.
            if(!context.tacticMap.TryFindPropModule(originNode, out ElectricMine mine) || context.tacticMap.TryFindPropModule<LandMine>(destinationNode, out _))
                yield break;

            // A mine whose owner cannot be resolved is respawned as belonging to the acting user.
            if(!mine.TryGetOwner(context.tacticMap, out CharacterInstance owner))
                owner = context.user;

            _audioPlayer.SafePlay(_inSfx, mine.Origin.ElevatedPosition);
            yield return mine.PlayAnim(_inAnim);

            // The old mine is deactivated only after its exit animation finishes.
            context.tacticMap.DeactivateProp(mine);
            _audioPlayer.SafePlay(_outSfx, destinationNode.ElevatedPosition);
            yield return _hypertension.SpawnMine(context.tacticMap, owner, destinationNode, false, false, _outAnim);
        }
        /// <summary>
        /// There is nothing to undo, so it returns null.
        /// </summary>
        public override IEnumerator Clean(SAContext context)
        {
            return null;
        }
    }
}
