// Stand-in for the studio's toolkit (Rentetor): the base of the game's assets.
namespace Rentetor
{
    public abstract class RentetorScriptableObject : UnityEngine.ScriptableObject
    {
        /// <summary>Plays the sound when both the player and the event are set.</summary>
        protected static void SafePlay(Tools.Audio.AudioPlayer player, Tools.Audio.AudioEvent audioEvent)
            => Tools.Audio.AudioPlayerExtensions.SafePlay(player, audioEvent);

        protected static void SafePlay(Tools.Audio.AudioPlayer player, Tools.Audio.AudioEvent audioEvent, UnityEngine.Component at)
            => Tools.Audio.AudioPlayerExtensions.SafePlay(player, audioEvent, at);
    }
}
