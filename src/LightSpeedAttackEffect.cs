/*
 * Attack effect that stages the attack as a sequence for the user and for every after-image unit
 * of the player party. Run plays the start animations, then runs the base attack while the attack
 * animations play alongside it, and waits for both to finish. The attack sequence ends with the
 * stop animations, which put each unit back on its own node. The after-image units are fetched
 * again from the party by sheet in each phase.
 */
using System.Collections;
using System.Collections.Generic;
using Rentetor.Helpers.Coroutines;
using Rentetor.MetalSlug.Characters;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.Tools;
using Rentetor.Tools.Audio;
using UnityEngine;

namespace Rentetor.MetalSlug.SpecialActions
{
    internal class LightSpeedAttackEffect : AttackEffect
    {
        /// <summary>
        /// Animation names for one kind of participant: start plays before the attack, one of
        /// attacks plays on the target, and stop plays at the end.
        /// </summary>
        [System.Serializable]
        private struct SAnims
        {
            public string start;
            public List<string> attacks;
            public string stop;
        }

        [SerializeField, Header("Leona Anims")]
        private SAnims _leonaAnims;
        [SerializeField, Header("After Image Anims")]
        private SAnims _afterImageAnims;
        
        [SerializeField] private int _framesBetweenAttacks;
        [SerializeField] private CharacterParty _playerParty;
        [SerializeField] private CharacterSheet _afterImage;
        
        [Header("Audio")]
        [SerializeField] private AudioPlayer _audioPlayer;
        [SerializeField] private AudioEvent _startSfx, _stopSfx;

        public override IEnumerator Run(SAContext context)
        {
            yield return StartAnim(context);

            // Started but not awaited, so the animations run alongside the base attack's
            // resolution.
            var attackAnim = AttackAnim(context).StartCoroutine();
            yield return base.Run(context);
            yield return attackAnim;
        }
        
        
        
        protected override IEnumerator CustomPostProcessAttack(SAContext context, AttackContext attack)
        {
            return base.CustomPostProcessAttack(context, attack);
        }
        
        

        private IEnumerator StartAnim(SAContext context)
        {
            using var __ = _playerParty.PoolUnitsAliveWithSheet(_afterImage, out var images);
            using var _ = PoolableList<WaitForRentetorCoroutine>.Pool(out var routines);
            // The start animation uses the overkill direction derived from the user's direction to
            // the target, not that direction itself.
            var overkillDirection = OverkillEffect.GetOverkillDirection(context.user.CurrentNode.DirectionToNotAligned(context.targetNode));
            context.user.PlayAnimThenHide(_leonaAnims.start, overkillDirection).StartAndAddRoutine(routines);
            
            _audioPlayer.SafePlay(_startSfx, context.user);
            foreach (var image in images)
            {
                // All start animations run together, and each unit is hidden when its own
                // animation ends.
                image.PlayAnimThenHide(_afterImageAnims.start).StartAndAddRoutine(routines);
            }
            yield return routines.WaitForRoutines();
        }

        private IEnumerator AttackAnim(SAContext context)
        {
            using (_playerParty.PoolUnitsAliveWithSheet(_afterImage, out var images))
            {
                var target = context.targetNode.ElevatedPosition;
                var direction = context.user.CurrentNode.DirectionToNotAligned(context.targetNode);
                // The user plays one attack animation picked at random at the target's elevated
                // position, and the after-images then follow one after another.
                var leonaAttack = _leonaAnims.attacks.Random();
                context.user.transform.SetPosition(target);
                context.user.View.SetSortingOrder(10);
                yield return context.user.PlayAnimThenHide(leonaAttack, direction);  
                
                // After-image picks continue from the slot after the user's. If the user drew the
                // second of its animations, the images use indices 2, 3 and so on of their own
                // list through GetModulo. IndexOf takes the first match when names repeat.
                var animIndex = _leonaAnims.attacks.IndexOf(leonaAttack) + 1;
                foreach (var image in images)
                {
                    var attack = _afterImageAnims.attacks.GetModulo(animIndex);
                    image.transform.SetPosition(target);
                    image.View.SetSortingOrder(10);
                    yield return image.PlayAnimThenHide(attack,direction);
                    animIndex++;
                }
            }
            
            yield return StopAnim(context);
        }
        
        private IEnumerator StopAnim(SAContext context)
        {
            using var __ = _playerParty.PoolUnitsAliveWithSheet(_afterImage, out var images);
            using var _ = PoolableList<WaitForRentetorCoroutine>.Pool(out var routines);
            var overkillDirection = OverkillEffect.GetOverkillDirection(context.user.CurrentNode.DirectionToNotAligned(context.targetNode));
            StopAnim(context.user,_leonaAnims.stop, overkillDirection).StartAndAddRoutine(routines);
           
            _audioPlayer.SafePlay(_stopSfx, context.user);
            foreach (var image in images)
            {
                // Each after-image is turned to face the target and its looping animation is
                // cancelled before its stop animation plays.
                var direction = image.CurrentNode.DirectionToNotAligned(context.targetNode);
                image.View.ResetDirection(direction);
                image.View.CancelLoop();
                StopAnim(image, _afterImageAnims.stop).StartAndAddRoutine(routines);
            }
            yield return routines.WaitForRoutines();
        }

        private IEnumerator StopAnim(CharacterInstance unit, string anim,EDirection animDirection = EDirection.NONE)
        {
            // Re-applies the unit's current node after the attack moved its transform onto the
            // target.
            unit.SetNode(unit.CurrentNode);
            yield return unit.Show(0, true);
            var direction = unit.CurrentDirection;

            // Without an explicit direction the stop animation uses the unit's facing, and the
            // idle that follows always uses that facing.
            if (animDirection == EDirection.NONE)
            {
                animDirection = direction;
            }
            
            yield return unit.PlayAnim(anim, animDirection);
            unit.PlayIdle(direction);
        }
    }
}
