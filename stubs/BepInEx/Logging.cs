// Stand-in for BepInEx.Logging (ManualLogSource, LogLevel): lines go to the console and to a static history for tests.
using System;
using System.Collections.Generic;

namespace BepInEx.Logging
{
    [Flags]
    public enum LogLevel { Error = 2, Warning = 4, Info = 16 }

    public class ManualLogSource
    {
        // Every line any source logged, in order ("[Info   :Source] message").
        public static readonly List<string> History = new List<string>();

        public string SourceName { get; }

        public ManualLogSource(string sourceName) { SourceName = sourceName; }

        public void Log(LogLevel level, object data)
        {
            string line = $"[{level,-7}:{SourceName}] {data}";
            lock (History) History.Add(line);
            Console.Out.WriteLine(line);
        }
        public void LogError(object data) => Log(LogLevel.Error, data);
        public void LogWarning(object data) => Log(LogLevel.Warning, data);
        public void LogInfo(object data) => Log(LogLevel.Info, data);
    }
}
