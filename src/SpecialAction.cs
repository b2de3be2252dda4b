/*
 * Builds a special action from three serialized lists. Targettings pick target nodes one at a
 * time, conditions decide whether the action can be used or a target accepted, and effects carry
 * out each lifecycle step. Every lifecycle override forwards to all effects in list order, and the
 * coroutine steps yield each effect's routine in turn. The count of targets already queued in the
 * context (QueueCount) is the index of the targetting being filled, so range filling and
 * validation rely on targets being enqueued in order. With no targettings, the older targetting
 * system is used and one target is required.
 */
using System.Collections.Generic;
using System.Linq;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Attack;
using Rentetor.MetalSlug.Weapons;
using UnityEngine;

namespace Rentetor.MetalSlug.SpecialActions
{
    [CreateAssetMenu(fileName = "SpecialAction", menuName = "MetalSlug/SpecialActions/SpecialAction")]
    public class SpecialAction : SpecialActionProxy
    {
        [Header("Modular Configuration")]
        [SerializeField] private List<SpecialActionTargetting> _targettings;
        [SerializeField] private List<SpecialActionCondition> _conditions;
        [SerializeField] private List<SpecialActionEffect> _effects;

        internal List<SpecialActionCondition> Conditions => _conditions;
        internal List<SpecialActionEffect> Effects => _effects;
        /// <summary>
        /// Example: three targettings require three targets, while a null or empty list still
        /// requires one.
        /// </summary>
        public override int RequiredTargets => !_targettings.IsNullOrEmpty() ? _targettings.Count : 1;

        protected override bool UseOldTargettingSystem()
        {
            return _targettings.IsNullOrEmpty();
        }

        protected override System.Collections.IEnumerator DoPrepare(SAContext context)
        {
            foreach (SpecialActionEffect effect in _effects)
            {
                yield return effect.Prepare(context);
            }
        }

        protected override void CleanBeforeUpdate(SAContext context)
        {
            foreach (SpecialActionEffect effect in _effects)
            {
                effect.CleanBeforeUpdate(context);
            }
        }

        protected override void DoUpdate(SAContext context)
        {
            foreach (SpecialActionEffect effect in _effects)
            {
                effect.UpdateEffect(context);
            }
        }

        protected override System.Collections.IEnumerator Run(SAContext context)
        {
            foreach (SpecialActionEffect effect in _effects)
            {
                yield return effect.Run(context);
            }
        }

        protected override System.Collections.IEnumerator Clean(SAContext context)
        {
            foreach (SpecialActionEffect effect in _effects)
            {
                yield return effect.Clean(context);
            }
        }

        protected override System.Collections.IEnumerator UndoPrepare(SAContext context)
        {
            foreach (SpecialActionEffect effect in _effects)
            {
                yield return effect.CleanPrepare(context);
            }
        }

        /// <summary>
        /// Every condition must pass, and the first failure stops the loop. An empty condition list
        /// allows use.
        /// </summary>
        protected override bool AdditionalCanUseCheck(TacticMapGraph tacticMap, CharacterInstance character)
        {
            foreach (SpecialActionCondition cond in _conditions)
            {
                if (cond.CanUse(this, tacticMap, character) == false) return false;
            }

            return true;
        }
        
        /// <summary>
        /// Conditions are checked first. The targetting at index QueueCount then judges the node.
        /// </summary>
        protected override bool AdditionalCanValidateCheck(SAContext context, Node target)
        {
            foreach (SpecialActionCondition cond in _conditions)
            {
                if (cond.CanValidate(context, target) == false) return false;
            }

            int current = context.QueueCount;
            // Once every targetting has a queued target, the check passes. Example: with 2
            // targettings and QueueCount 2, 2 < 3 holds, so the target is accepted without
            // consulting a targetting.
            return _targettings.Count < current + 1 || _targettings[current].CanValidate(context, target);
        }

        /// <summary>
        /// Expects QueueCount below the targetting count. A valid target is enqueued and moves the
        /// index on by one; an invalid target leaves the index on the same targetting.
        /// </summary>
        protected override bool DoTryValidateTarget(SAContext context, Node target)
        {
            int index = context.QueueCount;
            if (_targettings[index].CanValidate(context, target))
            {
                context.EnqueueTarget(target);
                index++;
            }

            if (index == _targettings.Count) return true;

            // Targettings not yet filled must all auto-validate for the action to proceed.
            // Example: with 3 targettings, QueueCount 0 and a valid target, index becomes 1, so
            // targettings 1 and 2 must both return true from CanAutoValidate.
            for (int i = index; i < _targettings.Count; i++)
            {
                if (_targettings[i].CanAutoValidate(context) == false) return false;
            }

            return true;
        }

        /// <summary>
        /// Adds to context.range every node, including extended ones, that the targetting currently
        /// being filled reports as in range.
        /// </summary>
        protected override void NewTargettingFillRange(SAContext context)
        {
            int currentTargetting = context.QueueCount;
            SpecialActionTargetting targetting = _targettings[currentTargetting];

            List<Node> nodes;
            using (context.tacticMap.PoolAllNodesWithExtended(out nodes))
            {
                foreach (Node node in nodes)
                {
                    if (targetting.IsInRange(context, node))
                    {
                        context.range.Add(node);
                    }
                }
            }
        }

        /// <summary>
        /// Only effects implementing IAoeProvider contribute nodes. Each one appends to the same
        /// aoe list in effect order.
        /// </summary>
        protected override void DoFillAoe(SAContext context, List<Node> aoe)
        {
            foreach (SpecialActionEffect effect in _effects)
            {
                if (effect is IAoeProvider provider) provider.FillAoe(context, aoe);
            }
        }

        /// <summary>
        /// Only conditions implementing ICanUseWeaponSystem are consulted, and any other condition
        /// is ignored. With none of them present, the result is true.
        /// </summary>
        public override bool CanUse(WeaponSystem weaponSystem)
        {
            foreach (SpecialActionCondition condition in Conditions)
            {
                if (condition is ICanUseWeaponSystem cond && cond.CanUse(weaponSystem) == false)
                    return false;
            }

            return true;
        }
    }
}
