// Stand-in for BepInEx's plug-in base (BaseUnityPlugin, BepInPlugin, Paths) and Chainloader, written from the mod's calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class BepInPlugin : Attribute
    {
        public string GUID { get; }
        public string Name { get; }
        public Version Version { get; }

        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            // Text that System.Version can't read gives null here, while BepInEx first tries it as
            // a semantic version, such as one with a prerelease suffix, before giving null.
            this.Version = System.Version.TryParse(Version, out var v) ? v : null;
        }
    }

    public static class Paths
    {
        // Settable so tests can point the configs at a scratch folder.
        public static string ConfigPath { get; set; } = Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config");
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        public BepInPlugin Info { get; }
        public ConfigFile Config { get; }
        public ManualLogSource Logger { get; }

        protected BaseUnityPlugin()
        {
            Info = GetType().GetCustomAttribute<BepInPlugin>()
                ?? throw new InvalidOperationException("Can't create an instance of " + GetType().FullName +
                                                       " because it inherits from BaseUnityPlugin and the BepInPlugin attribute is missing.");
            // Passing true here writes the file at once when it is missing; BepInEx passes false
            // at this point.
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, Info.GUID + ".cfg"), true, Info);
            Logger = new ManualLogSource(Info.Name);
        }
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        public static readonly List<BaseUnityPlugin> Plugins = new List<BaseUnityPlugin>();
        static GameObject s_Manager;

        // Adds every [BepInPlugin] type of the assembly to one persistent manager object.
        public static List<BaseUnityPlugin> LoadPlugins(Assembly asm)
        {
            if (s_Manager == null)
            {
                s_Manager = new GameObject("BepInEx_Manager");
                UnityEngine.Object.DontDestroyOnLoad(s_Manager);
            }
            var loaded = new List<BaseUnityPlugin>();
            foreach (var type in asm.GetTypes())
            {
                if (type.IsAbstract || !typeof(BaseUnityPlugin).IsAssignableFrom(type) || type.GetCustomAttribute<BepInPlugin>() == null) continue;
                var plugin = (BaseUnityPlugin)s_Manager.AddComponent(type);
                loaded.Add(plugin);
                Plugins.Add(plugin);
            }
            return loaded;
        }
    }
}
