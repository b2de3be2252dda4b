using System;
using System.Collections;
using Rentetor.Helpers.Coroutines;
using System.Collections.Generic;
using Rentetor.MetalSlug.Characteristics;
using Rentetor.MetalSlug.Fx.Weapons;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap.Attack
{
    /// <summary>
    /// Runs attacks: the attacker turns to the pivot and plays its attack animation (an override
    /// set for it wins) and fires its FX (the override's, when set). Unless the attack is a dummy,
    /// the attacker's weapon spends its ammo (when the attack costs any) and each living target
    /// takes its damage; the hit is reported to the listeners, and the targets play their hit, or
    /// die at zero health and lie on their tile. The attack is then marked as run.
    /// </summary>
    [CreateAssetMenu(fileName = "AttackManager", menuName = "MetalSlug/TacticMap/Attack/AttackManager")]
    public class AttackManager : RentetorScriptableObject
    {
        [SerializeField] private string _attackAnim = "attack";
        /// <summary>The characteristic the damage of an attack built without a factory is read from.</summary>
        [SerializeField] private Characteristic _damage;
        [SerializeField] private AttackAnimationOverrideContext _animationOverride;
        [SerializeField] private WeaponFxSheet _defaultFx;
        [SerializeField] private WeaponFxSheetReference _fxOverride;

        private static event Action<HitContext> s_onHit;

        public static void ListenOnHit(Action<HitContext> listener, bool listen)
        {
            if (listen) s_onHit += listener;
            else s_onHit -= listener;
        }

        internal IEnumerator Attack(AttackContext attack)
        {
            var attacker = attack.Attacker;
            // The projectile FX are a stand-in: the attack only keeps the sheet it is fired with.
            attack.Fx = _fxOverride.SafeGetObject() ?? _defaultFx;
            SetDamage(attack);
            if (attacker.IsNotNull())
            {
                attacker.SetDirection(attack.Direction);
                if (attack.PlayAttackAnim) yield return attacker.PlayAnim(GetAttackAnim(attacker), attack.Direction);
            }

            if (!attack.IsDummy)
            {
                if (attack.Cost > 0 && attacker.IsNotNull() && attacker.EquippedWeapon.IsNotNull()) attacker.EquippedWeapon.ConsumeAmmo();

                using (PoolableList<CharacterInstance>.Pool(out List<CharacterInstance> hits))
                {
                    var targets = attack.TargetsContext.Targets;
                    for (int i = 0; i < targets.Count; i++)
                    {
                        var unit = targets[i].Character;
                        if (unit.IsNull() || !unit.Alive) continue;
                        unit.TakeDamage(attack.GetDamage(i));
                        hits.Add(unit);
                    }
                    // Dealt: from here on the attack's kills are the units it left dead.
                    attack.SetExecuted();
                    if (attacker.IsNotNull()) attacker.UseModifiersCharge(EChargeType.AttackPerformed);
                    foreach (var unit in hits) unit.UseModifiersCharge(EChargeType.AttackReceived);

                    var hit = new HitContext(attack);
                    hit.Targets.AddRange(hits);
                    s_onHit?.Invoke(hit);

                    foreach (var unit in hits)
                    {
                        if (!unit.Alive) yield return unit.Die(attack.Direction);
                        else if (!attack.NoHitAnim) yield return unit.PlayHit(attack.Direction);
                    }
                }
            }

            attack.SetExecuted();
        }

        /// <summary>An attack built without a factory reads its damage from the manager's characteristic.</summary>
        internal void SetDamage(AttackContext attack)
        {
            if (attack.DamageCharacteristic == null) attack.DamageCharacteristic = _damage;
        }

        private string GetAttackAnim(CharacterInstance attacker)
            => _animationOverride.IsNotNull() && _animationOverride.TryGet(attacker, out var anim) ? anim : _attackAnim;
    }

    public static class AttackManagerExtensions
    {
        /// <summary>Runs the attack; a null attack, or no manager, does nothing.</summary>
        public static IEnumerator SafeAttack(this AttackManager manager, AttackContext attack)
            => manager != null && attack != null ? manager.Attack(attack) : CoroutineHelper.NoWait;
    }
}
