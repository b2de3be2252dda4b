using System.Collections;
using System.Collections.Generic;
using Rentetor.MetalSlug.AssetsManager;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.MetalSlug.Fx
{
    /// <summary>
    /// Plays fxs. A plain stand-in: nothing is drawn and an fx ends as soon as it starts (after the
    /// frames it is asked to wait), but every fx played is kept, in order, with its config (as it
    /// was when played) and its sprites.
    /// </summary>
    public static class FxPlayer
    {
        public class PlayedFx
        {
            public FxConfig config;
            public readonly List<Sprite> sprites = new List<Sprite>();
        }

        public static readonly List<PlayedFx> Played = new List<PlayedFx>();

        /// <summary>Plays a config got from an FxHandle, then gives it back to the pool.</summary>
        public static IEnumerator Play(FxConfig fx)
        {
            Record(fx, null);
            fx.Dispose();
            yield break;
        }

        /// <summary>Waits the frames, then plays the fx, moving it from worldPos to endLerpPosition.</summary>
        public static IEnumerator PlayAndLerp(FxConfig fx, int playAfterFrames) => PlayAndLerp(fx, null, playAfterFrames);

        /// <summary>As PlayAndLerp, the fx showing the sprites one a frame.</summary>
        public static IEnumerator PlayAndLerp(FxConfig fx, List<Sprite> sprites, int playAfterFrames)
        {
            yield return Tick.WaitForFrames(playAfterFrames);
            Record(fx, sprites);
        }

        private static void Record(FxConfig fx, List<Sprite> sprites)
        {
            var played = new PlayedFx { config = fx.Copy() };
            if (sprites != null) played.sprites.AddRange(sprites);
            Played.Add(played);
        }
    }
}
