// Stand-in for UnityEngine's application-level API (Application, SystemLanguage, Screen, AssetBundle), written from the mod's calls.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public enum SystemLanguage
    {
        English = 10,
        Russian = 30,
    }

    public static class Application
    {
        // Settable so the host and tests can pick the player's language.
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
    }

    public partial class AssetBundle : Object
    {
        static readonly HashSet<string> Loaded = new HashSet<string>();

        // Null when the file is missing, isn't a bundle, or is already loaded (as Unity).
        public static AssetBundle LoadFromFile(string path)
        {
            if (string.IsNullOrEmpty(path)) return null;
            string full = Path.GetFullPath(path);
            if (Loaded.Contains(full))
            {
                Console.Error.WriteLine("[Unity] The AssetBundle '" + path + "' can't be loaded because another AssetBundle with the same files is already loaded.");
                return null;
            }
            if (!File.Exists(full) || !HasBundleHeader(full))
            {
                Console.Error.WriteLine("[Unity] Unable to open archive file: " + path);
                return null;
            }
            Loaded.Add(full);
            return new AssetBundle { name = Path.GetFileName(full) };
        }

        static bool HasBundleHeader(string path)
        {
            var head = new byte[7];
            using (var f = File.OpenRead(path))
                if (f.Read(head, 0, 7) < 7) return false;
            string sig = System.Text.Encoding.ASCII.GetString(head);
            return sig == "UnityFS" || sig.StartsWith("UnityRa", StringComparison.Ordinal) || sig.StartsWith("UnityWe", StringComparison.Ordinal);
        }

        // A real bundle's contents cannot be read here: it loads empty.
        public T LoadAsset<T>(string name) where T : Object => null;
    }
}
