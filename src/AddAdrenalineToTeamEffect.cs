/*
 * Gives a fixed amount of adrenaline to every unit that the character party returns, with a heal
 * effect and a colour flash on each unit. Prepare and CleanPrepare switch an adrenaline preview on
 * and off for the same units. The real gain happens once, in Run or in Clean depending on
 * _performOnClean. Perform starts one Shot per unit at the same time and waits for all of them.
 * Each Shot plays the effect, while Tint waits a number of frames and then triggers the adrenaline
 * feedback and flashes the unit.
 */
using Rentetor;
using Rentetor.Helpers.Coroutines;
using Rentetor.MetalSlug.Abilities;
using Rentetor.MetalSlug.Fx;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Adrenaline;
using Rentetor.Tools;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Rentetor.MetalSlug.SpecialActions
{
    [CreateAssetMenu(fileName = nameof(AddAdrenalineToTeamEffect), menuName = "MetalSlug/SpecialActions/Effects/" + nameof(AddAdrenalineToTeamEffect))]
    class AddAdrenalineToTeamEffect : SpecialActionEffect
    {
        //SERIALIZABLE/PUBLIC FIELDS
        [SerializeField] int _adrenalineGain = 10;
        [SerializeField] ApplyAdrenaline _applyAdrenaline;
        [SerializeField] CharacterParty _party;
        /// <summary>
        /// Passed to the party's unit query for both the preview and the gain, so the two act on
        /// the same set of units.
        /// </summary>
        [SerializeField] bool _selectableUnitsOnly = false;
        /// <summary>
        /// With the default true, Run does nothing and the gain is applied from Clean instead.
        /// </summary>
        [SerializeField] bool _performOnClean = true;

        [SerializeField] FxHandle _healFx;
        [SerializeField] int _sortingOrder = 10;
        [SerializeField] string _sortingLayer = "LateCharacters";
        /// <summary>
        /// Frames to wait after the effect spawns before the adrenaline feedback and the tint
        /// begin.
        /// </summary>
        [SerializeField] int _tintDelay = 14;
        [SerializeField] float _tintDuration = 0.1f;
        [SerializeField] Color _tint = Color.green;

        //METHODS

        #region INTERFACE
        public override EffectDescription GetDescription() => new($"Add {_adrenalineGain} to all units in the team");

        public override IEnumerator Prepare(SAContext context)
        {
            using (PoolUnits(out var list))
            {
                foreach (var unit in list)
                    _applyAdrenaline.PreviewAdrenaline(unit, _adrenalineGain, true);
            }

            return base.Prepare(context);
        }

        public override IEnumerator CleanPrepare(SAContext context)
        {
            using (PoolUnits(out var list))
            {
                foreach (var unit in list)
                    _applyAdrenaline.PreviewAdrenaline(unit, _adrenalineGain, false);
            }

            return base.CleanPrepare(context);
        }


        public override IEnumerator Run(SAContext context)
        {
            if (!_performOnClean)
                return Perform(context);
            return CoroutineHelper.NoWait;
        }

        public override IEnumerator Clean(SAContext context)
        {
            if (!_performOnClean)
                return CoroutineHelper.NoWait;
            return Perform(context);
        }
        #endregion INTERFACE

        IEnumerator Perform(SAContext context)
        {
            if (_party.IsNull())
                yield break;

            // Both pooled lists stay alive until every Shot has finished, because the wait sits
            // inside the using blocks.
            using (PoolableList<WaitForRentetorCoroutine>.Pool(out List<WaitForRentetorCoroutine> coroutines))
            {
                using (PoolUnits(out var units))
                {
                    foreach (var unit in units)
                        CoroutineHelper.StartAndAddRoutine(Shot(context, unit), coroutines);

                    yield return CoroutineHelper.WaitForRoutines(coroutines);
                }
            }
        }

        PoolableList<CharacterInstance> PoolUnits(out List<CharacterInstance> units) => _party.PoolUnits(_selectableUnitsOnly, out units);

        IEnumerator Shot(SAContext context, CharacterInstance unit)
        {
            var fx = _healFx.Get(unit.transform.position, false, _sortingOrder, _sortingLayer);
            // The tint runs on its own and is not awaited; Shot ends when the effect has finished
            // playing.
            CoroutineHelper.StartCoroutine(Tint(context, unit, _tint));
            yield return FxPlayer.Play(fx);
        }

        IEnumerator Tint(SAContext context, CharacterInstance unit, Color color)
        {
            yield return Tick.WaitForFrames(_tintDelay);
            // The adrenaline is granted through this feedback call, started without waiting, so
            // the colour lerp begins in the same frame.
            CoroutineHelper.StartCoroutine(_applyAdrenaline.AddAdrenalineFeedback(unit, _adrenalineGain, context.ability));
            // Fades to the tint colour and then back to white, each over _tintDuration; with 0.1 s
            // that makes a 0.2 s flash.
            yield return unit.View.LerpColor(color, _tintDuration);
            yield return unit.View.LerpColor(Color.white, _tintDuration);
        }
    }
}
