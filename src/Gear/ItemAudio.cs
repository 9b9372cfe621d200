using System;
using System.Collections.Generic;
using HarmonyLib;
using IncreaseHardMod.Audio;
using UnityEngine;

namespace IncreaseHardMod.Gear
{
    /// <summary>The mod items' own sounds, read from the WAV files shipped in Assets/Audio.</summary>
    internal static class ItemAudio
    {
        private static readonly Dictionary<string, AudioClip> Clips = new Dictionary<string, AudioClip>();

        /// <summary>Gives a cloned prefab its own cue: a shot sound on guns, an activation sound on the rest.</summary>
        internal static void Attach(GameObject item, string cueKey)
        {
            try
            {
                // Loading now makes a missing cue show up in the log at build time, not at first use.
                Cue(cueKey, ItemCue.DefaultVolume);
                var cue = item.AddComponent<ItemCue>();
                cue.key = cueKey;
                cue.onShot = item.GetComponent<ItemGun>() != null;
            }
            catch (Exception e) { Plugin.Log.LogWarning($"[Audio] No '{cueKey}' cue for {item?.name}: {e.Message}"); }
        }

        /// <summary>A positional one-shot of the bundled clip. Throws when the clip cannot be loaded; callers fall back.</summary>
        internal static Sound Cue(string name, float volume)
        {
            if (!Clips.TryGetValue(name, out AudioClip clip))
            {
                clip = WavClip.Load(ModFiles.Path("Audio", name + ".wav"));
                Clips[name] = clip;
            }
            return new Sound { Sounds = new[] { clip }, Volume = volume, Pitch = 1f, SpatialBlend = 1f };
        }
    }

    /// <summary>Plays an attached cue locally when its item fires or switches on.</summary>
    internal sealed class ItemCue : MonoBehaviour
    {
        internal const float DefaultVolume = 0.6f;

        public string key = "";
        public bool onShot;

        Sound? _sound;
        ItemToggle _toggle;
        ItemGrenade _grenade;
        bool _wasOn;

        void Start()
        {
            _toggle = GetComponent<ItemToggle>();
            _grenade = GetComponent<ItemGrenade>();
            try { _sound = ItemAudio.Cue(key, DefaultVolume); }
            catch (Exception e) { Plugin.Log.LogWarning($"[Audio] '{key}' cue unavailable: {e.Message}"); enabled = false; }
        }

        void Update()
        {
            if (onShot) return;
            // Plays on the off-to-on edge only, not every frame while on.
            bool on = (_toggle != null && _toggle.toggleState) || (_grenade != null && _grenade.isActive);
            if (on && !_wasOn) Play();
            _wasOn = on;
        }

        internal void Play() => _sound?.Play(transform.position);

        [HarmonyPatch(typeof(ItemGun), nameof(ItemGun.ShootRPC))]
        private static class ShotCue
        {
            // ShootRPC runs on every client, so each one plays the shot for itself.
            [HarmonyPostfix]
            private static void Postfix(ItemGun __instance)
            {
                var cue = __instance.GetComponent<ItemCue>();
                if (cue != null && cue.onShot) cue.Play();
            }
        }
    }
}
