// Stand-in for the studio's toolkit (Rentetor.Helpers.Coroutines, Rentetor.Tools.Tick): coroutine
// helpers over the engine stand-in's player loop.
using System.Collections;
using System.Collections.Generic;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.Helpers.Coroutines
{
    /// <summary>A started routine; yielding it waits until it ends.</summary>
    public class WaitForRentetorCoroutine : CustomYieldInstruction
    {
        readonly Coroutine _coroutine;
        readonly Queue<IEnumerator> _appended = new Queue<IEnumerator>();

        public WaitForRentetorCoroutine(IEnumerator routine) => _coroutine = PlayerLoop.Start(RunThenAppended(routine));

        public bool IsRunning => !_coroutine.IsDone;
        public override bool keepWaiting => IsRunning;

        public void Stop() => PlayerLoop.Stop(_coroutine);

        /// <summary>Runs the routine after this one (and the ones appended before it), as part of it.</summary>
        public void Append(IEnumerator routine) => _appended.Enqueue(routine);

        IEnumerator RunThenAppended(IEnumerator routine)
        {
            yield return routine;
            while (_appended.Count > 0) yield return _appended.Dequeue();
        }
    }

    /// <summary>Waits that many seconds of the player loop's frames.</summary>
    public class RentetorWaitForSeconds : CustomYieldInstruction
    {
        readonly int _endFrame;

        public RentetorWaitForSeconds(float seconds) => _endFrame = PlayerLoop.FrameCount + Mathf.CeilToInt(seconds / Time.deltaTime);

        public override bool keepWaiting => PlayerLoop.FrameCount < _endFrame;
    }

    public static class CoroutineHelper
    {
        /// <summary>A routine that ends at once.</summary>
        public static IEnumerator NoWait => Empty();

        static IEnumerator Empty() { yield break; }

        public static WaitForRentetorCoroutine StartCoroutine(IEnumerator routine) => new WaitForRentetorCoroutine(routine);

        public static WaitForRentetorCoroutine StartCoroutine(this IEnumerator routine, bool _ = false) => new WaitForRentetorCoroutine(routine);

        public static void Start(this IEnumerator routine) => PlayerLoop.Start(routine);

        public static WaitForRentetorCoroutine StartAndAddRoutine(this IEnumerator routine, List<WaitForRentetorCoroutine> routines)
        {
            var started = StartCoroutine(routine);
            routines.Add(started);
            return started;
        }

        /// <summary>Waits until every routine of the list has ended.</summary>
        public static IEnumerator WaitForRoutines(this List<WaitForRentetorCoroutine> routines)
        {
            foreach (var routine in routines.ToArray())
            {
                while (routine != null && routine.IsRunning) yield return null;
            }
        }

        public static PoolableList<WaitForRentetorCoroutine> PoolRoutinesContainer(out List<WaitForRentetorCoroutine> routines)
            => PoolableList<WaitForRentetorCoroutine>.Pool(out routines);

        public static bool IsNullOrStopped(this WaitForRentetorCoroutine routine) => routine == null || !routine.IsRunning;

        public static void SafeStopIfRunning(this WaitForRentetorCoroutine routine)
        {
            if (routine != null && routine.IsRunning) routine.Stop();
        }
    }
}

namespace Rentetor.Tools
{
    public static class Tick
    {
        public const float FrameDuration = 1f / 60f;

        public static IEnumerator WaitForFrames(int frames)
        {
            for (int i = 0; i < frames; i++) yield return null;
        }
    }
}
