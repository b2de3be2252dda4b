/*
 * Swaps the user's abilities while the special action is prepared. Prepare adds every ability in
 * _toAdd and cancels every ability in _toCancel with the flag set to true. CleanPrepare repeats
 * the same calls with false. Run and Clean do nothing, and the description is an empty string.
 */
using System.Collections;
using System.Collections.Generic;
using Rentetor.Helpers.Coroutines;
using Rentetor.MetalSlug.Abilities;
using Rentetor.MetalSlug.TacticMap;
using UnityEngine;

namespace Rentetor.MetalSlug.SpecialActions
{
    [CreateAssetMenu(fileName = "OverrideAbilitiesEffect", menuName = "MetalSlug/SpecialActions/Effects/OverrideAbilitiesEffect")]
    internal class OverrideAbilitiesEffect : SpecialActionEffect
    {
        [SerializeField]
        private List<Ability> _toCancel;
        [SerializeField]
        private List<Ability> _toAdd;

        public override EffectDescription GetDescription() => new EffectDescription(string.Empty);

        public override IEnumerator Prepare(SAContext context)
        {
            SetAbilities(context.user, true);
            // SetAbilities runs as soon as Prepare is called, before the returned base enumerator
            // is iterated.
            return base.Prepare(context);
        }

        public override IEnumerator Run(SAContext context) => CoroutineHelper.NoWait;

        public override IEnumerator Clean(SAContext context) => CoroutineHelper.NoWait;

        public override IEnumerator CleanPrepare(SAContext context)
        {
            SetAbilities(context.user, false);
            return base.CleanPrepare(context);
        }

        /// <summary>
        /// Both lists go through the same flag. Passing true and then false, as Prepare and
        /// CleanPrepare do, gives symmetric calls for every listed ability.
        /// </summary>
        private void SetAbilities(CharacterInstance user, bool activate)
        {
            foreach (Ability ability in _toAdd)
            {
                user.AddAbility(ability, activate);
            }

            foreach (Ability ability in _toCancel)
            {
                user.CancelAbility(ability, activate);
            }
        }
    }
}
