using System;
using System.Collections;
using Rentetor.MetalSlug.Abilities;
using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap
{
    /// <summary>
    /// Gives a status to a unit from another: for the duration asked (or the status's own), plus
    /// the giver's bonus turns from the table, with the feedback over the unit. In preview mode the
    /// status is given silently. As an asset, it gives its status to an action's user (Run) and
    /// takes it back (Clean).
    /// </summary>
    [CreateAssetMenu(fileName = "ApplyStatus", menuName = "MetalSlug/TacticMap/ApplyStatus")]
    public class ApplyStatus : RentetorScriptableObject
    {
        private static int s_previewMode;

        [SerializeField] private Status _status;
        [SerializeField] private int _duration;
        [SerializeField] private ApplyStatusDurationBonusTable _bonusTable;
        [SerializeField] private string _feedback;

        public IEnumerator Run(SAContext context) => Apply(context.user, _bonusTable, context.user, _status, _duration, _feedback, context.ability);

        public IEnumerator Clean(SAContext context)
        {
            context.user.RemoveStatus(_status);
            yield break;
        }

        public static bool IsPreviewMode => s_previewMode > 0;

        public static IEnumerator Apply(CharacterInstance user, ApplyStatusDurationBonusTable bonusTable, CharacterInstance target, Status status,
            int duration = 0, string feedbackValue = null, Ability bonusOwner = null)
        {
            if (target.IsNull() || status == null) yield break;
            int turns = (duration > 0 ? duration : status.DefaultDuration) + (bonusTable != null ? bonusTable.GetBonus(user, status) : 0);
            target.AddStatus(user, status, turns);
            if (!IsPreviewMode) yield return CharacterFeedback.FeedbackStatus(feedbackValue, target, status);
        }

        public static PreviewMode PreviewModeScope() => new PreviewMode(true);

        public readonly struct PreviewMode : IDisposable
        {
            public PreviewMode(bool _) => s_previewMode++;

            public void Dispose() => s_previewMode = Mathf.Max(0, s_previewMode - 1);
        }
    }
}
