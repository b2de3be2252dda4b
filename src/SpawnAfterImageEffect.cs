/*
 * Spawns an after image on the targeted node through a path post-processor and can give it a set
 * of modifiers. When the effect is cleaned up, it runs extra effects depending on how many
 * player-party members use the after-image sheet.
 */
using System.Collections;
using System.Collections.Generic;
using Rentetor.MetalSlug.Characteristics;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.TacticMap;
using UnityEngine;

namespace Rentetor.MetalSlug.SpecialActions
{
    [CreateAssetMenu(fileName = "SpawnAfterImageEffect", menuName = "MetalSlug/SpecialActions/Effects/SpawnAfterImageEffect")]
    internal class SpawnAfterImageEffect : SpecialActionEffect
    {
        [SerializeField] private AfterImagePathPostProcessor _afterImagePathPostProcessor;
        [Header("After Image Bonuses")]
        [SerializeField] private Modifiers _modifiers;
        [Header("Conditional Bonuses")]
        [SerializeField] private int _bonusThreshold;
        [SerializeField] private Characters.CharacterSheet _afterImage;
        [SerializeField] private CharacterParty _playerParty;
        [SerializeField] private List<SpecialActionEffect> _bonusEffects;

        public override EffectDescription GetDescription()
        {
            return new EffectDescription("Spawn an After Image.");
        }

        public override IEnumerator Run(SAContext context)
        {
            Node target = context.targetNode;
            // The after image is spawned facing the direction from the user's current node toward
            // the target node.
            EDirection direction = context.user.CurrentNode.DirectionToNotAligned(target);
            yield return _afterImagePathPostProcessor.Spawn(context.user, context.tacticMap, target, direction);
            if (!_modifiers.IsNullOrEmpty())
            {
                // Once spawning has finished, this looks up the character standing on the target
                // node. The modifiers go to that character with no charge type.
                context.tacticMap.TryFindCharacterOnNode(target, out var afterImage);
                afterImage.AddModifiers(_modifiers, EChargeType.None, 100);
            }
        }

        public override IEnumerator Clean(SAContext context)
        {
            // Bonus effects run only while the player party holds fewer units with the after-image
            // sheet than the threshold. For example, with a threshold of 3, having 2 such units
            // runs every bonus effect, while 3 or more skips them all.
            if (_playerParty.CountUnitsWithSheet(_afterImage) >= _bonusThreshold)
                yield break;
            // Bonus effects run in list order with the same context, and each one finishes before
            // the next starts.
            foreach (var effect in _bonusEffects)
                yield return effect.Run(context);
        }
    }
}
