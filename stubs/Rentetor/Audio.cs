// Stand-in for the studio's toolkit (Rentetor.Tools.Audio): sound events and the player that plays
// them. Nothing is heard; the player keeps the events it was asked to play, in order.
using System.Collections.Generic;
using UnityEngine;

namespace Rentetor.Tools.Audio
{
    /// <summary>A sound asset.</summary>
    public class AudioEvent : ScriptableObject
    {
    }

    public class AudioPlayer : ScriptableObject
    {
        public readonly List<AudioEvent> Played = new List<AudioEvent>();

        public void Play(AudioEvent audioEvent) => Played.Add(audioEvent);

        public void Play(AudioEvent audioEvent, Vector3 position) => Played.Add(audioEvent);
    }

    public static class AudioPlayerExtensions
    {
        /// <summary>Plays the event when both the player and the event are set.</summary>
        public static void SafePlay(this AudioPlayer player, AudioEvent audioEvent)
        {
            if (player != null && audioEvent != null) player.Play(audioEvent);
        }

        public static void SafePlay(this AudioPlayer player, AudioEvent audioEvent, Vector3 position)
        {
            if (player != null && audioEvent != null) player.Play(audioEvent, position);
        }

        public static void SafePlay(this AudioPlayer player, AudioEvent audioEvent, Component at)
        {
            if (player != null && audioEvent != null) player.Play(audioEvent, at != null ? at.transform.position : Vector3.zero);
        }
    }
}
