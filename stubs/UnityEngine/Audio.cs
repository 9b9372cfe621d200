// Stand-in for UnityEngine's audio (AudioClip holding samples, AudioSource as plain data), written from the mod's calls.
using System;

namespace UnityEngine
{
    public sealed partial class AudioClip : Object
    {
        float[] m_Data = new float[0];
        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length => frequency > 0 ? (float)samples / frequency : 0f;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            if (lengthSamples <= 0 || channels <= 0 || frequency <= 0)
                throw new ArgumentException("AudioClip.Create: length, channels and frequency must be positive");
            return new AudioClip
            {
                name = name,
                samples = lengthSamples,
                channels = channels,
                frequency = frequency,
                m_Data = new float[lengthSamples * channels],
            };
        }

        // offsetSamples counts frames (one sample per channel), as in Unity.
        public bool SetData(float[] data, int offsetSamples)
        {
            if (data == null || offsetSamples < 0 || offsetSamples >= samples) return false;
            int at = offsetSamples * channels;
            Array.Copy(data, 0, m_Data, at, Math.Min(data.Length, m_Data.Length - at));
            return true;
        }
    }

    // Plain data: the stand-in plays no sound.
    public partial class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public float spatialBlend;
    }
}
