// Stand-in for the Unity engine's player loop: when the host ticks it, active scripts get Update and
// coroutines advance one step a frame. A yielded IEnumerator runs nested until it ends; null or any
// other value waits a frame.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Coroutine
    {
        internal readonly Stack<IEnumerator> Stack = new Stack<IEnumerator>();
        public bool IsDone { get; internal set; }
    }

    public static class PlayerLoop
    {
        static readonly List<Coroutine> s_running = new List<Coroutine>();

        public static int FrameCount { get; private set; }
        public static bool HasRunning => s_running.Count > 0;

        /// <summary>Starts a routine and runs it at once up to its first wait, as the engine does.</summary>
        public static Coroutine Start(IEnumerator routine)
        {
            var coroutine = new Coroutine();
            if (routine == null)
            {
                coroutine.IsDone = true;
                return coroutine;
            }

            coroutine.Stack.Push(routine);
            Step(coroutine);
            if (!coroutine.IsDone) s_running.Add(coroutine);
            return coroutine;
        }

        public static void Stop(Coroutine coroutine)
        {
            if (coroutine == null || coroutine.IsDone) return;
            coroutine.IsDone = true;
            s_running.Remove(coroutine);
        }

        /// <summary>One frame: every active script gets Update, then every routine started before it advances one step.</summary>
        public static void Tick()
        {
            FrameCount++;
            foreach (var script in Object.FindObjectsOfType<MonoBehaviour>()) script.SendUpdate();
            foreach (var coroutine in s_running.ToArray())
            {
                if (coroutine.IsDone) continue;
                Step(coroutine);
            }
            s_running.RemoveAll(c => c.IsDone);
        }

        /// <summary>Ticks until nothing is left running, or maxFrames have passed; returns the frames ticked.</summary>
        public static int RunUntilIdle(int maxFrames = 100000)
        {
            int frames = 0;
            while (HasRunning && frames < maxFrames)
            {
                Tick();
                frames++;
            }
            return frames;
        }

        /// <summary>Starts a routine and ticks the loop until it ends.</summary>
        public static void Run(IEnumerator routine, int maxFrames = 100000)
        {
            var coroutine = Start(routine);
            int frames = 0;
            while (!coroutine.IsDone && frames++ < maxFrames) Tick();
        }

        static void Step(Coroutine coroutine)
        {
            while (coroutine.Stack.Count > 0)
            {
                var top = coroutine.Stack.Peek();
                if (!top.MoveNext())
                {
                    coroutine.Stack.Pop();
                    continue;
                }

                if (top.Current is IEnumerator nested)
                {
                    coroutine.Stack.Push(nested);
                    continue;
                }

                if (top.Current is Coroutine other && !other.IsDone)
                {
                    coroutine.Stack.Push(WaitFor(other));
                }
                return;
            }

            coroutine.IsDone = true;
        }

        static IEnumerator WaitFor(Coroutine other)
        {
            while (!other.IsDone) yield return null;
        }
    }

    /// <summary>A wait that lasts while keepWaiting is true.</summary>
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }
}
