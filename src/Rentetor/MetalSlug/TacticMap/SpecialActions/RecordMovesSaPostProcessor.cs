/*
 * Records every unit movement caused by a special action in the tracked-units data, credited to
 * the user who acted.
 */
using System.Collections;
using System.Collections.Generic;
using Rentetor.MetalSlug.TacticMap.Characters;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap.SpecialActions
{
    [CreateAssetMenu(fileName = nameof(RecordMovesSaPostProcessor), menuName = "MetalSlug/TacticMap/SpecialActionPostProcess/" + nameof(RecordMovesSaPostProcessor))]
    internal class RecordMovesSaPostProcessor : SpecialActionPostProcessor
    {
        [SerializeField]
        private UnitsTrackedData _unitsData;

        protected override bool PostProcess(SAContext context, out IEnumerator postProcess)
        {
            postProcess = PostProcess(context);
            return true;
        }

        /// <summary>
        /// Being an iterator, this records nothing until the caller first advances it. It then
        /// passes each key and value pair from the context's moved map to the tracker and finishes
        /// at once.
        /// </summary>
        private IEnumerator PostProcess(SAContext context)
        {
            foreach (var move in context.moved)
            {
                _unitsData.RecordMove(context.user, move.Key, move.Value);
            }

            yield break;
        }
    }
}
