/*
 * Grants bonus movement points to a set of characters, playing a configured fx on each one first.
 * Targets are either the party's units, optionally only the selectable ones and optionally without
 * the user, or the context's character targets. Run starts one coroutine per target in parallel
 * and waits for all of them, while Clean has nothing to wait for.
 */
using System.Collections;
using System.Collections.Generic;
using Rentetor.Helpers.Coroutines;
using Rentetor.MetalSlug.Abilities;
using Rentetor.MetalSlug.Fx;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Path;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.MetalSlug.SpecialActions
{
    [CreateAssetMenu(fileName = "ForcedMarchEffect", menuName = "MetalSlug/SpecialActions/Effects/ForcedMarchEffect")]
    class ForcedMarchEffect : SpecialActionEffect
    {
        [SerializeField, Header(("Targets"))] private bool _applyToTeam;
        [SerializeField] private bool _includeSelf = true;
        [SerializeField] private bool _selectableUnitsOnly = true;
        [SerializeField] private CharacterParty _party;
        /// <summary>
        /// Passed to _applyBonus for each target. It is 3 unless the asset sets another value.
        /// </summary>
        [SerializeField, Header("Bonus movement")] private int _bonusMovementPoints = 3;
        [SerializeField] private ApplyBonusMovement _applyBonus;
        [SerializeField, Header("Fx")] private FxHandle _fx;
        [SerializeField] private FxAnimationEffect.Config _fxConfig;

        public override EffectDescription GetDescription()
            => new EffectDescription("Grant a bonus movement.");

        public override IEnumerator Run(SAContext context)
        {
            using (PoolTargets(context, out var targets))
            using (PoolableList<WaitForRentetorCoroutine>.Pool(out var routines))
            {
                // All targets are processed at once rather than one after another.
                foreach (var target in targets)
                    CoroutineHelper.StartAndAddRoutine(Apply(context.tacticMap, context.user, target, context.ability), routines);
                
                yield return CoroutineHelper.WaitForRoutines(routines);
            }
        }

        public override IEnumerator Clean(SAContext context)
            => null;

        private PoolableList<CharacterInstance> PoolTargets(SAContext context, out List<CharacterInstance> targets)
        {
            // The returned lease owns targets, and the caller's using block gives the list back to
            // the pool.
            var lease = PoolableList<CharacterInstance>.Pool(out targets);
            if (_applyToTeam)
            {
                using (_party.PoolUnits(_selectableUnitsOnly, out var units))
                {
                    if (!_includeSelf)
                        units.Remove(context.user);
                    // targets receives the units before the party's pooled list is returned at the
                    // end of this block.
                    targets.Synchronize(units);
                }
            }
            else
            {
                using (context.PoolCharacterTargets(out var units))
                    targets.Synchronize(units);
            }
            return lease;
        }

        private IEnumerator Apply(TacticMapGraph graph, CharacterInstance user, CharacterInstance target, Ability ability)
        {
            // A fresh context per target keeps each parallel routine's target node and character
            // separate from the other routines and from the caller's context.
            var context = new SAContext(); context.SetUser(user);
            context.tacticMap = graph;
            context.targetNode = target.CurrentNode;
            context.characterTarget = target;
            
            yield return FxAnimationEffect.Play(_fx, _fxConfig, context);
            // Movement is added only after the fx has finished for that target.
            yield return _applyBonus.AddBonusMovementFeedback(target, _bonusMovementPoints, ability);
        }
    }
}
