using UnityEngine;

namespace Rentetor.MetalSlug.Fx
{
    /// <summary>
    /// Plays a sprite animation on its own renderer, ticked frame by frame. A plain stand-in:
    /// nothing is drawn, but it keeps the animation asked for, whether it loops and whether it ticks.
    /// </summary>
    public class CharacterAnimPlayer : MonoBehaviour
    {
        private SpriteRenderer _renderer;

        public SpriteRenderer Renderer => _renderer ??= gameObject.GetComponent<SpriteRenderer>() ?? gameObject.AddComponent<SpriteRenderer>();
        public string CurrentAnimation { get; private set; }
        public bool Looping { get; private set; }
        public bool Ticking { get; private set; }

        public void InitTick() => Ticking = true;
        public void StopTick() => Ticking = false;

        /// <summary>Loops the animation (from its start, or from where it was when keepTime).</summary>
        public void Loop(string anim, bool keepTime)
        {
            CurrentAnimation = anim;
            Looping = true;
        }

        public void ClearCurrent()
        {
            CurrentAnimation = null;
            Looping = false;
        }
    }
}
