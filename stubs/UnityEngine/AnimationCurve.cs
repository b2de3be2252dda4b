// Stand-in for the Unity engine (UnityEngine.AnimationCurve): an easing curve asset field. The
// stand-in's tweens end at once, so the curve is linear and only kept.
namespace UnityEngine
{
    public class AnimationCurve
    {
        public float Evaluate(float time) => time;
    }
}
