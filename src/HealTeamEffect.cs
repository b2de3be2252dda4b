/*
 * Restores a fixed amount of HP to every living unit of the player party as a special action.
 * Prepare builds one heal entry per living unit and registers it with the heal manager. Run then
 * plays a heal effect on every target at once, and CleanPrepare unregisters and drops the entries,
 * so Prepare has to run before Run. The HP themselves are applied by a per-target tint routine a
 * set number of frames after that target's effect starts.
 */
using System.Collections;
using System.Collections.Generic;
using Rentetor.Helpers.Coroutines;
using Rentetor.MetalSlug.Fx;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Heal;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.MetalSlug.SpecialActions
{
    [CreateAssetMenu(fileName = "HealTeamEffect", menuName = "MetalSlug/SpecialActions/Effects/HealTeamEffect")]
    
    internal class HealTeamEffect : SpecialActionEffect
    {
        [SerializeField] private CharacterParty _playerParty;
        [SerializeField] private int _toHeal = 5;
        [SerializeField, ContextualizedText] private string _description= "Restore [HEALTH] HP to all living player units";
        [SerializeField] private HealManager _healManager;
        [SerializeField] private int _sortingOrder = 10;
        [SerializeField] private string _sortingLayer= "LateCharacters";
        [SerializeField] private int _tintDelay = 14;
        [SerializeField] private float _tintDuration = 0.1f;
        [SerializeField] private Color _tint = Color.green;
        [SerializeField] private FxHandle _healFx;

        private List<HealContext> _heals;
        /// <summary>
        /// Created on first use; Prepare, Run and CleanPrepare all share this one list.
        /// </summary>
        private List<HealContext> Heals => _heals ??= new List<HealContext>();
        
        public override EffectDescription GetDescription()
        {
            // Fills the [HEALTH] token with the heal amount, so with _toHeal at 5 the text reads
            // Restore 5 HP to all living player units.
            return new (_description.Replace("[HEALTH]",_toHeal.ToCulture()));
        }

        public override IEnumerator Prepare(SAContext context)
        {
            // Clearing first keeps a second Prepare without a CleanPrepare in between from
            // doubling the entries.
            Heals.Clear();
            
            // Every living unit of the party gets a heal entry; bringing back the dead is left to
            // revives.
            foreach (CharacterInstance ally in _playerParty.Instances)
            {
                if (!ally.Alive) continue;
                var heal = new HealContext();
                heal.Reset(ally, _toHeal);
                Heals.Add(heal);
            }

            foreach (HealContext heal in Heals)
            {
                _healManager.PrepareHeal(heal);
            }
            
            return base.Prepare(context);
        }

        public override IEnumerator Run(SAContext context)
        {
            using var _ = PoolableList<WaitForRentetorCoroutine>.Pool(out var routines);
            foreach (var heal in Heals)
            {
                 // Each heal runs as its own routine so all targets are handled in parallel, and
                 // the wait below ends when the slowest one ends.
                 Heal(heal).StartAndAddRoutine(routines);
            }

            yield return routines.WaitForRoutines();
        }

        public override IEnumerator Clean(SAContext context)
        {
            return CoroutineHelper.NoWait;
        }

        public override IEnumerator CleanPrepare(SAContext context)
        {
            foreach (HealContext heal in Heals)
            {
                _healManager.CleanHeal(heal);
            }
            
            Heals.Clear();
            
            return base.CleanPrepare(context);
        }

        private IEnumerator Heal(HealContext heal)
        {
            var target = heal.Target;
            
            var healFxInstance = _healFx.Get(target.transform.position, sortingOrder:_sortingOrder, sortingLayerName:_sortingLayer);

            // Started detached, so the wait in Run follows only the effect playback and not this
            // tint routine.
            CoroutineHelper.StartCoroutine(Tint(heal, target, _tint));
            yield return FxPlayer.Play(healFxInstance);
        }

        private IEnumerator Tint(HealContext heal, CharacterInstance unit, Color color)
        {
            // The HP land this many frames after the effect spawns, then the unit shifts to the
            // tint colour and back to white, each step taking _tintDuration seconds.
            yield return Tick.WaitForFrames(_tintDelay);
            _healManager.ApplyHeal(heal);
            yield return unit.View.LerpColor(color, _tintDuration);
            yield return unit.View.LerpColor(Color.white, _tintDuration);
        }
    }
}
