// Stand-in for UnityEngine's application-level API (Application, SystemLanguage, Screen, AssetBundle), written from the mod's calls.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public enum SystemLanguage
    {
        Afrikaans = 0, Arabic = 1, Basque = 2, Belarusian = 3, Bulgarian = 4, Catalan = 5, Chinese = 6, Czech = 7,
        Danish = 8, Dutch = 9, English = 10, Estonian = 11, Faroese = 12, Finnish = 13, French = 14, German = 15,
        Greek = 16, Hebrew = 17, Hungarian = 18, Icelandic = 19, Indonesian = 20, Italian = 21, Japanese = 22,
        Korean = 23, Latvian = 24, Lithuanian = 25, Norwegian = 26, Polish = 27, Portuguese = 28, Romanian = 29,
        Russian = 30, SerboCroatian = 31, Slovak = 32, Slovenian = 33, Spanish = 34, Swedish = 35, Thai = 36,
        Turkish = 37, Ukrainian = 38, Vietnamese = 39, ChineseSimplified = 40, ChineseTraditional = 41, Unknown = 42,
    }

    public static class Application
    {
        // Settable so the host and tests can pick the player's language.
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
        public static string persistentDataPath { get; set; } = Path.Combine(Directory.GetCurrentDirectory(), "PersistentData");
        public static string dataPath { get; set; } = Directory.GetCurrentDirectory();
        public static bool isPlaying => true;
    }

    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    public partial class AssetBundle : Object
    {
        // Test/host hook: bundles handed out for a path instead of reading the file.
        public static readonly Dictionary<string, AssetBundle> Registered = new Dictionary<string, AssetBundle>();
        static readonly HashSet<string> Loaded = new HashSet<string>();

        public readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();
        string m_Path;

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
            bundle.m_Path = full;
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

        public string[] GetAllAssetNames() => new List<string>(assets.Keys).ToArray();

        public void Unload(bool unloadAllLoadedObjects)
        {
            if (m_Path != null) Loaded.Remove(m_Path);
            m_Path = null;
            if (unloadAllLoadedObjects)
                foreach (var o in assets.Values) if (o != null) Destroy(o);
        }
    }
}
