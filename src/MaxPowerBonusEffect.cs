/*
 * Adds a weapon modifier bonus for one special action, but only when the user is at max power, and
 * spends that power afterwards. Prepare checks max power and, if the user is at max, adds _bonus
 * to the equipped weapon. Clean removes the bonus, clears the user's power and resets the flag.
 * CleanPrepare removes the bonus if the flag is still set, which covers a cancelled action. The
 * ApplyBonus flag is the only state these calls share, and it lives on the effect object, not on
 * the context.
 */
using Rentetor.Helpers.Coroutines;
using Rentetor.MetalSlug.Characteristics;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Adrenaline;
using System.Collections;
using UnityEngine;

namespace Rentetor.MetalSlug.SpecialActions
{
    [CreateAssetMenu(fileName = "MaxPowerBonusEffect", menuName = "MetalSlug/SpecialActions/Effects/MaxPowerBonusEffect")]
    internal class MaxPowerBonusEffect : SpecialActionEffect
    {
        [SerializeField]
        Modifiers _bonus;
        [SerializeField]
        ApplyAdrenaline _applyAdrenaline;
        /// <summary>
        /// True between a Prepare that found max power and the Clean or CleanPrepare that removes
        /// the bonus.
        /// </summary>
        bool ApplyBonus { get; set; }

        public override EffectDescription GetDescription()
        {
            return new EffectDescription("Consume PWR");
        }

        public override IEnumerator Prepare(SAContext context)
        {
            ApplyBonus = _applyAdrenaline.IsAtMaxPower(context.user);
            if (ApplyBonus)
            {
                SetBonus(context, true);
            }
            return base.Prepare(context);
        }

        public override IEnumerator Run(SAContext context)
        {
            return CoroutineHelper.NoWait;
        }

        public override IEnumerator Clean(SAContext context)
        {
            if (ApplyBonus)
            {
                SetBonus(context, false);
                yield return _applyAdrenaline.ClearPower(context.user);
                // The flag is reset only after the power is cleared, so a later CleanPrepare does
                // not remove the bonus a second time.
                ApplyBonus = false;
            }
        }

        public override IEnumerator CleanPrepare(SAContext context)
        {
            // After a run Clean has already removed the bonus; after a cancel it is removed here.
            if (ApplyBonus)
            {
                SetBonus(context, false);
            }
            return base.CleanPrepare(context);
        }

        void SetBonus(SAContext context, bool toggle)
        {
            // true adds the modifiers to the weapon and false removes them, so every true must be
            // matched by a false.
            context.user.EquippedWeapon.AddModifiers(_bonus, toggle);
        }
    }
}
