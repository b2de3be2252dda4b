using System.Collections;
using Rentetor.Tools;

namespace Rentetor.MetalSlug.TacticMap
{
    /// <summary>Helpers the special actions' files import statically from the tactic map.</summary>
    public static class SpecialActionExtensions
    {
        /// <summary>Waits that many frames.</summary>
        public static IEnumerator WaitForFrames(this int frames) => Tick.WaitForFrames(frames);
    }
}
