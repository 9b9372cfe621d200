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
        // Test/host hook: bundles handed out for a path instead of reading the file.
        public static readonly Dictionary<string, AssetBundle> Registered = new Dictionary<string, AssetBundle>();
        static readonly HashSet<string> Loaded = new HashSet<string>();

        public readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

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
            if (!Registered.TryGetValue(path, out var bundle) && !Registered.TryGetValue(full, out bundle))
            {
                if (!File.Exists(full) || !HasBundleHeader(full))
                {
                    Console.Error.WriteLine("[Unity] Unable to open archive file: " + path);
                    return null;
                }
                // A real bundle's contents cannot be read here: it loads empty.
                bundle = new AssetBundle { name = Path.GetFileName(full) };
            }
            Loaded.Add(full);
            return bundle;
        }

        static bool HasBundleHeader(string path)
        {
            var head = new byte[7];
            using (var f = File.OpenRead(path))
                if (f.Read(head, 0, 7) < 7) return false;
            string sig = System.Text.Encoding.ASCII.GetString(head);
            return sig == "UnityFS" || sig.StartsWith("UnityRa", StringComparison.Ordinal) || sig.StartsWith("UnityWe", StringComparison.Ordinal);
        }

        public T LoadAsset<T>(string name) where T : Object => LoadAsset(name, typeof(T)) as T;

        public Object LoadAsset(string name, Type type)
        {
            if (name == null) return null;
            foreach (var kv in assets)
                if ((string.Equals(kv.Key, name, StringComparison.OrdinalIgnoreCase)
                     || string.Equals(Path.GetFileNameWithoutExtension(kv.Key), name, StringComparison.OrdinalIgnoreCase))
                    && type.IsInstanceOfType(kv.Value))
                    return kv.Value;
            return null;
        }
    }
}
