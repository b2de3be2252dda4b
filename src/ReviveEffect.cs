/*
 * Revives a downed character as a special action and previews the heal before the action runs.
 * Prepare and UpdateEffect use UpdateContext to fill one shared HealContext, which is created on
 * first use and reused, and register it with the heal manager as a preview. CleanPrepare withdraws
 * that preview. Run does not recompute the context, so it depends on Prepare or UpdateEffect
 * having filled it first. Run then moves the target onto the chosen tile, may charge the user
 * health, applies the heal and revives the target through the player party. It then plays the
 * revive, may grant a new turn, and makes the flow set the party again.
 */
using System.Collections;
using DTTools.Tools.SerializableReferences.ScriptableObjects.Vars;
using Rentetor.MetalSlug.Characteristics;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Characters;
using Rentetor.MetalSlug.TacticMap.Flow;
using Rentetor.MetalSlug.TacticMap.Heal;
using Rentetor.Tools;
using Sirenix.OdinInspector;
using UnityEngine;

namespace Rentetor.MetalSlug.SpecialActions
{
    [CreateAssetMenu(fileName = "ReviveEffect", menuName = "MetalSlug/SpecialActions/Effects/ReviveEffect")]
    public class ReviveEffect : SpecialActionEffect
    {
        /// <summary>
        /// The shared HealContext is passed here to be previewed (PrepareHeal), withdrawn
        /// (CleanHeal) and finally applied (ApplyHeal).
        /// </summary>
        [SerializeField] private HealManager _healManager;
        /// <summary>
        /// Selects how UpdateContext computes the heal amount, and through ShowIf which of
        /// _modifier or _fixedHealth the inspector shows.
        /// </summary>
        [SerializeField] private EReviveHealthSource _reviveHealthSource;

        /// <summary>
        /// Applied to the user's current HP to get the heal amount; Run takes that same amount from
        /// the user.
        /// </summary>
        [ShowIf(nameof(ShowModifier))]
        [SerializeField] protected ModifierImplementation _modifier;
        
        /// <summary>
        /// Used as the heal amount when the source is FixedAmount; UpdateContext still raises it to
        /// at least 1.
        /// </summary>
        [ShowIf(nameof(ShowFixedAmount))]
        [SerializeField] private int _fixedHealth = 5;

        /// <summary>
        /// Any "[MODIFIER]" placeholder is replaced with the modifier's text in GetDescription.
        /// </summary>
        [SerializeField, ContextualizedText] private string _description;

        [SerializeField] private CharacterParty _playerParty;
        [SerializeField] private bool _revertDeath;

        /// <summary>
        /// When it resolves to a character, GetTarget uses it ahead of any target in the context.
        /// </summary>
        [SerializeField] private CharacterInstanceReference _targetReference;

        [SerializeField] private TacticMapFlowManager _flow;
        /// <summary>
        /// Supplies the turn on which the target died, which Run compares with the flow's turn
        /// count.
        /// </summary>
        [SerializeField] private UnitsTrackedData _unitsData;

        private HealContext _heal;
        /// <summary>
        /// Every phase reads and writes this one instance, so the target and amount set during
        /// preview are the ones Run applies.
        /// </summary>
        private HealContext Heal => _heal ??= new HealContext();

        private bool ShowModifier => _reviveHealthSource == EReviveHealthSource.TakeUserHealth;
        private bool ShowFixedAmount => _reviveHealthSource == EReviveHealthSource.FixedAmount;
        
        public override EffectDescription GetDescription()
        {
            var modifier = _modifier.ToString();
            var description = _description.Replace("[MODIFIER]", modifier);
            return new EffectDescription(description);
        }

        public override IEnumerator Prepare(SAContext context)
        {
            HealContext heal = UpdateContext(context);
            _healManager.PrepareHeal(heal);
            return base.Prepare(context);
        }

        public override void UpdateEffect(SAContext context)
        {
            // Captured before UpdateContext resets the shared context, so the character that was
            // previewed before can still be refreshed.
            CharacterInstance oldTarget = Heal.Target;
            HealContext healContext = UpdateContext(context);
            
            // The heal is withdrawn and registered again, so the manager reflects the recomputed
            // target and amount.
            _healManager.CleanHeal(healContext);
            _healManager.PrepareHeal(healContext);
            
            oldTarget?.CallUpdateCallback();
            // The new target is refreshed only when it differs from the old one, so no character
            // gets a second callback.
            if (oldTarget != healContext.Target)
                healContext.Target?.CallUpdateCallback();
            
            base.UpdateEffect(context);
        }

        public override IEnumerator Run(SAContext context)
        {
            CharacterInstance target = GetTarget(context);
            if (target == null)
                yield break;
            
            // The target is put on the chosen tile when it stands elsewhere, which can happen when
            // it came from the reference or the context's character target.
            if (context.targetNode != target.CurrentNode)
                target.SetNode(context.targetNode);
                
            // The user pays only above 1 HP, so a user at exactly 1 HP revives for free. The price
            // is the heal amount computed from the user's HP.
            if (_reviveHealthSource == EReviveHealthSource.TakeUserHealth && context.user.IsNotNull() && context.user.HP > 1)
            {
                context.user.TakeDamage(Heal.HealAmount);
                context.user.CallUpdateCallback();
            }

            // The heal is applied before ReviveCharacter runs.
            _healManager.ApplyHeal(Heal);
            _playerParty.ReviveCharacter(target, context.tacticMap, _revertDeath);

            yield return target.PlayRevive();
            // A target that died on an earlier turn gets a new turn. For example, a death on turn
            // 2 with the flow at turn 3 calls NewTurn, while a death on turn 3 does not.
            if (_unitsData.TurnOfDeath(target) < _flow.Turns)
                yield return target.NewTurn();
            
            yield return _flow.ForceSetParty();
        }

        public override IEnumerator Clean(SAContext context)
        {
            return null;
        }
        
        public override IEnumerator CleanPrepare(SAContext context)
        {
            _healManager.CleanHeal(Heal);
            return base.CleanPrepare(context);
        }

        private HealContext UpdateContext(SAContext context)
        {
            HealContext heal = Heal;
            CharacterInstance target = GetTarget(context);
                
            // With no target, a living target or no user, Reset empties the shared context and no
            // heal is computed.
            if (target == null || target.Alive || context.user == null)
            {
                heal.Reset();
                return heal;
            }
                
            int healAmount;
            if (_reviveHealthSource == EReviveHealthSource.TakeUserHealth)
            {
                healAmount = _modifier.GetModifiedValue(context.user.HP);
            }
            else
            {
                healAmount = _fixedHealth;
            }
            // Clamped so a revive always restores at least 1 HP; a modifier result of 0 becomes 1.
            healAmount = Mathf.Max(healAmount, 1);
            
            heal.Reset(target, healAmount);
            return heal;
        }

        /// <summary>
        /// The serialized reference, when set, takes priority over the context's character target.
        /// With no explicit target, a downed character standing on the chosen tile is used
        /// instead, for the preview and the run alike.
        /// </summary>
        private CharacterInstance GetTarget(SAContext context)
        {
            CharacterInstance target = _targetReference.SafeGetObject();
            if (target.IsNotNull())
                return target;
            if (context.characterTarget != null)
                return context.characterTarget;
            context.tacticMap.TryFindCharacterOnNode(context.targetNode, out target);
            return target;
        }
        
        private enum EReviveHealthSource
        {
            FixedAmount = 0,
            TakeUserHealth = 1
        }
    }
}
