using System.Collections;
using Rentetor.Helpers.Coroutines;
using Rentetor.MetalSlug.Abilities;
using Rentetor.MetalSlug.TacticMap.Characters;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap.Adrenaline
{
    /// <summary>
    /// Adrenaline, dodge (surge) and power gained, spent and previewed, within their bounds, with
    /// the feedback over the unit.
    /// </summary>
    [CreateAssetMenu(fileName = "ApplyAdrenaline", menuName = "MetalSlug/TacticMap/ApplyAdrenaline")]
    public class ApplyAdrenaline : RentetorScriptableObject
    {
        [SerializeField] private UnitsTrackedData _trackedData;
        [SerializeField, Min(0)] private int _maxAdrenaline = 100;
        [SerializeField, Min(0)] private int _maxSurge = 3;
        [SerializeField, Min(0)] private int _maxPower = 3;
        [SerializeField] private string _adrenalineFeedback = "[AMOUNT] ADR";
        [SerializeField] private string _surgeFeedback = "[AMOUNT] Dodge";
        [SerializeField] private string _powerFeedback = "[AMOUNT] PWR";

        public int MaxPower => _maxPower;

        #region Adrenaline
        /// <summary>Shows (toggle) or takes back (!toggle) the amount an aimed action would add.</summary>
        public void PreviewAdrenaline(CharacterInstance unit, int amount, bool toggle)
        {
            if (unit.IsNull()) return;
            unit.SetAdrenalinePreview(unit.AdrenalinePreview + (toggle ? amount : -amount));
        }

        /// <summary>Adds (or takes, when negative) adrenaline, never below 0 nor past the maximum (a unit already past it keeps what it has); returns the change made.</summary>
        public int AddAdrenaline(CharacterInstance unit, int amount)
        {
            int before = unit.Adrenaline;
            unit.SetAdrenaline(Mathf.Clamp(before + amount, 0, Mathf.Max(before, _maxAdrenaline)));
            return unit.Adrenaline - before;
        }

        public IEnumerator AddAdrenalineFeedback(CharacterInstance unit, int amount, Ability ability)
        {
            if (unit.IsNull()) yield break;
            yield return Feedback(_adrenalineFeedback, AddAdrenaline(unit, amount), unit, ability);
        }
        #endregion

        #region Surge
        /// <summary>Adds (or takes, when negative) dodge, never below 0 nor past the maximum (a unit already past it keeps what it has); returns the change made.</summary>
        public int AddSurge(CharacterInstance unit, int amount)
        {
            int before = unit.Surge;
            unit.SetSurge(Mathf.Clamp(before + amount, 0, Mathf.Max(before, _maxSurge)));
            return unit.Surge - before;
        }

        public IEnumerator AddSurgeFeedback(CharacterInstance unit, int amount, Ability ability)
        {
            if (unit.IsNull()) yield break;
            yield return Feedback(_surgeFeedback, AddSurge(unit, amount), unit, ability);
        }
        #endregion

        #region Power
        public bool IsAtMaxPower(CharacterInstance unit) => _trackedData.GetPower(unit) >= _maxPower;

        public IEnumerator AddPower(CharacterInstance unit, int amount, Ability ability)
        {
            int before = _trackedData.GetPower(unit);
            _trackedData.SetPower(unit, Mathf.Clamp(before + amount, 0, _maxPower));
            yield return Feedback(_powerFeedback, _trackedData.GetPower(unit) - before, unit, ability);
        }

        /// <summary>Empties the unit's power.</summary>
        public IEnumerator ClearPower(CharacterInstance unit)
        {
            int before = _trackedData.GetPower(unit);
            _trackedData.SetPower(unit, 0);
            yield return Feedback(_powerFeedback, -before, unit, null);
        }
        #endregion

        /// <summary>"+10 ADR" over the unit; nothing for no change.</summary>
        private static IEnumerator Feedback(string format, int change, CharacterInstance unit, Ability ability)
        {
            if (change == 0) return CoroutineHelper.NoWait;
            string amount = (change > 0 ? "+" : string.Empty) + change.ToCulture();
            return CharacterFeedback.FeedbackAbility(format.Replace("[AMOUNT]", amount), unit, ability);
        }
    }
}
