using System;
using System.IO;
using System.Text;
using UnityEngine;

namespace IncreaseHardMod.Audio;

/// <summary>Reads a RIFF PCM16 WAV into an AudioClip. Unity cannot load loose audio files by itself.</summary>
internal static class WavClip
{
    /// <summary>Throws when the file is missing or is not a non-empty PCM16 WAV.</summary>
    internal static AudioClip Load(string path)
    {
        byte[] bytes = File.ReadAllBytes(path);
        if (bytes.Length < 12 || Tag(bytes, 0) != "RIFF" || Tag(bytes, 8) != "WAVE")
            throw new InvalidDataException($"{Path.GetFileName(path)} is not a RIFF WAVE file");
        int channels = 0, rate = 0, bits = 0, format = 0, dataAt = -1, dataLength = 0;
        for (int at = 12; at + 8 <= bytes.Length;)
        {
            string id = Tag(bytes, at);
            int size = BitConverter.ToInt32(bytes, at + 4);
            int body = at + 8;
            if (size < 0 || body + size > bytes.Length) size = bytes.Length - body; // a truncated last chunk is read as far as it goes
            if (id == "fmt " && size >= 16)
            {
                format = BitConverter.ToInt16(bytes, body);
                channels = BitConverter.ToInt16(bytes, body + 2);
                rate = BitConverter.ToInt32(bytes, body + 4);
                bits = BitConverter.ToInt16(bytes, body + 14);
            }
            else if (id == "data") { dataAt = body; dataLength = size; }
            // Chunks are padded to an even length.
            at = body + size + (size & 1);
        }
        if (format != 1 || bits != 16 || channels < 1 || rate < 1)
            throw new InvalidDataException($"{Path.GetFileName(path)} is not 16-bit PCM (format {format}, {bits} bits)");
        int frames = dataAt < 0 ? 0 : dataLength / 2 / channels;
        if (frames == 0) throw new InvalidDataException($"{Path.GetFileName(path)} has no samples");

        var samples = new float[frames * channels];
        for (int i = 0; i < samples.Length; i++)
            samples[i] = BitConverter.ToInt16(bytes, dataAt + i * 2) / 32768f;
        AudioClip clip = AudioClip.Create(Path.GetFileNameWithoutExtension(path), frames, channels, rate, false);
        clip.SetData(samples, 0);
        return clip;
    }

    private static string Tag(byte[] bytes, int at) => Encoding.ASCII.GetString(bytes, at, 4);
}
