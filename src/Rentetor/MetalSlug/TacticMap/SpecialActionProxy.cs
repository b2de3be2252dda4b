using System.Collections;
using System.Collections.Generic;
using Rentetor.Helpers.Coroutines;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.Weapons;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap
{
    /// <summary>
    /// A unit's special action, as the game's flow uses it: can the unit use it, fill the range,
    /// validate the picked tiles, fill the area, then Prepare, update the preview, Perform and
    /// Cleanup (or CancelPrepare). Subclasses fill in the protected steps.
    /// </summary>
    public abstract class SpecialActionProxy : RentetorScriptableObject
    {
        [Header("Special Action")]
        [SerializeField] private ESpecialActionType _type;
        [SerializeField] private string _uniqueId = System.Guid.NewGuid().ToString();
        [SerializeField] private bool _isAttack;
        [Header("Range")]
        [SerializeField] private Vector2Int _range = Vector2Int.one;
        [SerializeField] private bool _checkAltitude = true;
        [SerializeField] private bool _crossShape;
        [SerializeField] private bool _feedbackActionRange;
        [Header("Cost")]
        [SerializeField] private int _adrenalineCost;
        [SerializeField] private bool _consumeAllAdrenaline;

        public ESpecialActionType Type => _type;
        public string UniqueId => _uniqueId;
        /// <summary>Minimum (x) and maximum (y) distance of a target, both included.</summary>
        public Vector2Int Range => _range;
        public bool CheckAltitude => _checkAltitude;
        public bool CrossShape => _crossShape;
        public bool FeedbackActionRange => _feedbackActionRange;
        public virtual int RequiredTargets => 1;
        /// <summary>The action costs all the user's adrenaline, whatever it has.</summary>
        public bool ConsumeAllAdrenaline => _consumeAllAdrenaline;

        /// <summary>The adrenaline the action costs as written on it.</summary>
        public int AdrenalineCost() => _adrenalineCost;

        /// <summary>What the action costs this user: an override the user holds comes first, then all its adrenaline when the action takes all.</summary>
        public int AdrenalineCost(CharacterInstance user, Characters.UnitsTrackedData trackedData)
        {
            if (trackedData != null && trackedData.TryGetOverriddenCost(user, out int cost)) return cost;
            return _consumeAllAdrenaline && user != null ? user.Adrenaline : _adrenalineCost;
        }

        /// <summary>Whether the action as a whole counts as an attack, whatever its effects.</summary>
        public bool IsAttack() => _isAttack;

        public bool CanUse(TacticMapGraph tacticMap, CharacterInstance character)
            => character.IsNotNull() && character.Alive && character.AttackPoints > 0 && AdditionalCanUseCheck(tacticMap, character);

        public virtual bool CanUse(WeaponSystem weaponSystem) => true;

        /// <summary>Fills context.range for the next target, then context.validTargets with the tiles in it that can be validated.</summary>
        public void FillRange(SAContext context)
        {
            context.range.Clear();
            context.validTargets.Clear();
            if (UseOldTargettingSystem()) OldTargettingFillRange(context);
            else NewTargettingFillRange(context);

            foreach (var node in context.range)
            {
                if (CanValidateTarget(context, node)) context.validTargets.Add(node);
            }
        }

        public bool CanValidateTarget(SAContext context, Node target)
            => CheckTarget(context, target) && AdditionalCanValidateCheck(context, target);

        /// <summary>
        /// Picks a tile. Returns true once every target the action needs is picked; the context is
        /// then validated.
        /// </summary>
        public bool TryValidateTarget(SAContext context, Node target)
        {
            context.SetTarget(target);
            bool complete;
            if (UseOldTargettingSystem())
            {
                complete = context.range.Contains(target) && CanValidateTarget(context, target);
                if (complete) context.EnqueueTarget(target);
            }
            else
            {
                complete = context.range.Contains(target) && CanValidateTarget(context, target) && DoTryValidateTarget(context, target);
            }

            context.validated = complete;
            return complete;
        }

        public void FillAoe(SAContext context)
        {
            context.aoe.Clear();
            DoFillAoe(context, context.aoe);
        }

        public IEnumerator Prepare(SAContext context) => DoPrepare(context);

        /// <summary>Takes the last preview off, then previews again.</summary>
        public void UpdatePreview(SAContext context)
        {
            CleanBeforeUpdate(context);
            DoUpdate(context);
        }

        /// <summary>Takes the last preview off.</summary>
        public void ClearPreview(SAContext context) => CleanBeforeUpdate(context);

        public IEnumerator Perform(SAContext context)
        {
            context.isRunning = true;
            yield return Run(context);
            context.isRunning = false;
            context.hasBeenRun = true;
        }

        public IEnumerator Cleanup(SAContext context) => Clean(context);

        public IEnumerator CancelPrepare(SAContext context) => UndoPrepare(context);

        protected virtual bool UseOldTargettingSystem() => true;

        /// <summary>The old system: every tile within Range of the origin, at its altitude when CheckAltitude, aligned when CrossShape.</summary>
        protected virtual void OldTargettingFillRange(SAContext context)
        {
            var origin = context.Origin;
            if (origin == null) return;
            foreach (var node in context.tacticMap.Nodes)
            {
                if (!_range.IsInRange(origin.Distance(node))) continue;
                if (_checkAltitude && !origin.HasSameAltitude(node)) continue;
                if (_crossShape && !origin.IsAligned(node)) continue;
                context.range.Add(node);
            }
        }

        protected virtual void NewTargettingFillRange(SAContext context) { }

        protected virtual bool DoTryValidateTarget(SAContext context, Node target)
        {
            context.EnqueueTarget(target);
            return true;
        }

        /// <summary>The old system's check: the tile must be in range.</summary>
        protected virtual bool CheckTarget(SAContext context, Node target) => context.range.Contains(target);
        protected virtual bool AdditionalCanUseCheck(TacticMapGraph tacticMap, CharacterInstance character) => true;
        protected virtual bool AdditionalCanValidateCheck(SAContext context, Node target) => true;
        protected virtual void DoFillAoe(SAContext context, List<Node> aoe) { }

        protected virtual IEnumerator DoPrepare(SAContext context) => CoroutineHelper.NoWait;
        protected virtual void CleanBeforeUpdate(SAContext context) { }
        protected virtual void DoUpdate(SAContext context) { }
        protected abstract IEnumerator Run(SAContext context);
        protected virtual IEnumerator Clean(SAContext context) => CoroutineHelper.NoWait;
        protected virtual IEnumerator UndoPrepare(SAContext context) => CoroutineHelper.NoWait;
    }
}
