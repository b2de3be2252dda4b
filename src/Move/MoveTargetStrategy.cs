/*
 * Defines the abstract base for ways of carrying out a move toward a target as a coroutine. It
 * takes a context struct that holds the action context, the path, a death flag and a revive
 * option.
 */
using System.Collections;

using Rentetor.MetalSlug.TacticMap;
using Rentetor.Tools;

namespace Rentetor.MetalSlug.SpecialActions.Move
{
    internal abstract class MoveTargetStrategy : RentetorScriptableObject
    {
        /// <summary>
        /// Returns an IEnumerator, so implementations are run as coroutines and can span several
        /// frames.
        /// </summary>
        public abstract IEnumerator PerformMove(SContext moveContext);

        public struct SContext
        {
            public SAContext context;
            public PathContext path;
            public bool die;
            public ECanRevive canRevive;
        }
    }
}
