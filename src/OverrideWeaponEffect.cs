/*
 * Lends the user a configured weapon while the special action is prepared. Prepare equips a lazily
 * created weapon instance, and CleanPrepare passes null to _equipWeapon to end the override. The
 * same instance answers UI queries: the AoE pattern, characteristic values and ability checks.
 * GetInstance reinitializes it from _weapon and clears its characteristic modifiers on every call.
 * Values therefore come from the weapon sheet alone, and any modifiers added between calls are
 * lost.
 */
using System.Collections;
using System.Collections.Generic;
using Rentetor.Helpers.Coroutines;
using Rentetor.MetalSlug.Abilities;
using Rentetor.MetalSlug.Characteristics;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.UI;
using Rentetor.MetalSlug.TacticMap.Weapons;
using Rentetor.MetalSlug.Weapons;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.MetalSlug.SpecialActions
{
    [CreateAssetMenu(fileName = "OverrideWeaponEffect", menuName = "MetalSlug/SpecialActions/Effects/OverrideWeaponEffect")]
    internal class OverrideWeaponEffect : SpecialActionEffect, IAoePatronProvider
    {
        [SerializeField]
        private WeaponSheet _weapon;
        [SerializeField]
        private EquipWeapon _equipWeapon;
        [SerializeField]
        protected WeaponInstance _weaponPrefab;
        [SerializeField, ContextualizedText]
        private string _description = "Assist Attack";
        [SerializeField]
        private bool _overrideWeaponView;

        protected  WeaponInstance Instance
        {
            get;
            set;
        }

        public AoEPatron GetAoEPatron(SpecialActionUiContext context)
        {
            // The configured weapon sheet's AoE is used first.
            AoEPatron aoe = _weapon.Safe()?.Aoe.Safe();
            if (aoe != null)
            {
                return aoe;
            }

            // If the sheet has no AoE, this falls back to the AoE of the weapon the owner
            // currently has equipped. A null context returns null.
            return context?.Owner.Safe<CharacterInstance>()?.EquippedWeapon.Safe<WeaponInstance>()?.Aoe;
        }

        public int GetWeaponValue(Characteristic characteristic)
        {
            // This returns 0 early when the characteristic or the weapon sheet is missing, without
            // creating an instance.
            if (characteristic.IsNull() || _weapon.IsNull())
            {
                return 0;
            }

            return GetInstance().GetValue(characteristic);
        }

        public bool HasAnyAbility(List<Ability> abilities)
        {
            // A null or empty list returns false without creating an instance.
            if (abilities.IsNullOrEmpty())
            {
                return false;
            }

            return GetInstance().HasAnyAbility(abilities);
        }

        public override EffectDescription GetDescription() => new EffectDescription(_description);

        public override IEnumerator Prepare(SAContext context)
        {
            WeaponInstance weaponInstance = GetInstance();
            // GetInstance resets the instance before it is equipped, so the lent weapon starts
            // without characteristic modifiers.
            _equipWeapon.OverrideWeapon(context.user, weaponInstance, _overrideWeaponView);

            return null;
        }

        public override IEnumerator Run(SAContext context) => CoroutineHelper.NoWait;

        public override IEnumerator Clean(SAContext context) => CoroutineHelper.NoWait;

        public override IEnumerator CleanPrepare(SAContext context)
        {
            _equipWeapon.OverrideWeapon(context.user, null, _overrideWeaponView);

            return base.CleanPrepare(context);
        }

        /// <summary>
        /// One instance is created per effect asset and then reused. Init and
        /// ClearCharacteristicModifiers run on every call, not only on creation.
        /// </summary>
        protected virtual WeaponInstance GetInstance()
        {
            if (Instance.IsNull())
            {
                Instance = Instantiate(_weaponPrefab);
            }

            Instance.Init(_weapon);
            Instance.ClearCharacteristicModifiers();
            return Instance;
        }
    }
}
