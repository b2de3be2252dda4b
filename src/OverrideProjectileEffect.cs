/*
 * During Run, puts the configured weapon fx sheet into the shared reference, and Clean resets it
 * to null. It has no description (null).
 */
using System.Collections;
using Rentetor.Helpers.Coroutines;
using Rentetor.MetalSlug.Fx.Weapons;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.MetalSlug.SpecialActions
{
    [CreateAssetMenu(fileName = "OverrideProjectileEffect", menuName = "MetalSlug/SpecialActions/Effects/OverrideProjectileEffect")]
    internal class OverrideProjectileEffect : SpecialActionEffect
    {
        [SerializeField]
        private WeaponFxSheet _overridenFx;
        [SerializeField]
        private WeaponFxSheetReference _overrideFxReference;

        private bool ShowOverrideFx => _overridenFx == null;

        public override EffectDescription GetDescription() => null;

        public override IEnumerator Run(SAContext context)
        {
            // Clean sets this to null rather than restoring any earlier value, so one override is
            // held at a time.
            _overrideFxReference.SetObject(_overridenFx);
            return CoroutineHelper.NoWait;
        }

        public override IEnumerator Clean(SAContext context)
        {
            _overrideFxReference.SetObject(null);
            return CoroutineHelper.NoWait;
        }
    }
}
