using System.Collections;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap.Props
{
    /// <summary>
    /// How a nanites cloud is drawn. A plain stand-in for the game's animated view: nothing is
    /// drawn, but it keeps whether it was revealed, loops, and the last animation asked for.
    /// </summary>
    public class NanitesCloudInstance : MonoBehaviour
    {
        public bool Revealed { get; private set; }
        public bool Looping { get; private set; }
        public string CurrentAnimation { get; private set; }

        /// <summary>Waits the delay in frames, then shows the cloud.</summary>
        public IEnumerator Reveal(int delay)
        {
            yield return Tick.WaitForFrames(delay);
            Revealed = true;
            CurrentAnimation = "reveal";
        }

        public IEnumerator StartLoop()
        {
            Looping = true;
            CurrentAnimation = "loop";
            yield break;
        }

        public void Attack() => CurrentAnimation = "attack";
    }
}
