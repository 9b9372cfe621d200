using System;
using System.Collections.Generic;
using UnityEngine;

namespace IncreaseHardMod.Audio;

/// <summary>The custom monsters' one-shot sounds, played on each client for itself.</summary>
internal static class MonsterAudio
{
    internal enum Cue { Sparkle, Giggle, Chime, FairyFlight }

    private static readonly Dictionary<Cue, AudioClip?> Clips = new();

    /// <summary>Never throws: FairyBrain calls it every frame without a catch.</summary>
    internal static void Play(Cue cue, Vector3 position, float volume, float pitch)
    {
        try
        {
            if (!Clips.TryGetValue(cue, out AudioClip? clip))
            {
                // Null is cached first, so a missing file is not retried every frame.
                Clips[cue] = null;
                clip = Clips[cue] = WavClip.Load(ModFiles.Path("Audio", "Monsters", cue.ToString().ToLowerInvariant() + ".wav"));
            }
            if (clip != null) new Sound { Sounds = new[] { clip }, Volume = volume, Pitch = pitch, SpatialBlend = 1f }.Play(position);
        }
        catch (Exception e) { Plugin.Log?.LogWarning($"[Audio] {cue} monster sound failed: {e.Message}"); }
    }
}
