/*
 * Lends a configured party member's handgun to the acting unit for this special action.
 * GetInstance returns that party member's weapon of the handgun system when the unit and the
 * weapon both exist, and otherwise a copy of _weaponPrefab created on first use. Prepare and
 * CleanPrepare run the base step first, then switch ForceCanFire on or off on whatever GetInstance
 * returns at that moment.
 */
using Rentetor.Helpers.Coroutines;
using Rentetor.MetalSlug.Characters;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.Weapons;
using System.Collections;
using UnityEngine;
using Rentetor.Tools;
using URandom = UnityEngine.Random;
using static Rentetor.MetalSlug.Characters.CharacterDB;
using static Rentetor.MetalSlug.TacticMap.CharacterPartyExtensions;
using static Rentetor.MetalSlug.TacticMap.CharacterInstanceExtensions;

namespace Rentetor.MetalSlug.SpecialActions
{
    [CreateAssetMenu(fileName = "GunbotOverrideWeaponEffect", menuName = "MetalSlug/SpecialActions/Effects/GunbotOverrideWeaponEffect")]
    internal class GunbotOverrideWeaponEffect : OverrideWeaponEffect
    {
        // --- Fields ---

        [SerializeField] private WeaponSystem _handgun = null;
        [SerializeField] private CharacterSheet _nadia = null;
        [SerializeField] private CharacterParty _playerParty = null;


        // --- OverrideWeaponEffect ---

        public override EffectDescription GetDescription()
        {
            return new EffectDescription("Equip Nadia's gun.");
        }

        protected override WeaponInstance GetInstance()
        {
            // The fallback copy is created on the first call even when the party member's weapon
            // is then returned, and it is reused after that.
            if (Instance.IsNull())
            {
                Instance = Instantiate(_weaponPrefab);
            }

            // Falls back to the copy when the party has no unit with the _nadia sheet, or when
            // that unit has no weapon of the _handgun system.
            if (!_playerParty.TryGetUnit(_nadia, out var nadia) || !nadia.TryGetWeaponOfSystem(_handgun, out var weaponInstance))
            {
                return Instance;
            }

            return weaponInstance;
        }

        public override IEnumerator Prepare(SAContext context)
        {
            yield return base.Prepare(context);
            ForceCanFire(true);
        }

        public override IEnumerator CleanPrepare(SAContext context)
        {
            yield return base.CleanPrepare(context);
            ForceCanFire(false);
        }

        private void ForceCanFire(bool toggle)
        {
            // GetInstance is evaluated again on each toggle, so Prepare and CleanPrepare affect
            // the same weapon only if the party's state is unchanged between them.
            GetInstance().ForceCanFire = toggle;
        }
    }
}
