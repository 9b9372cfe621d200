// The host's part, and no more: load the game's content from the stand-ins, load the plug-in as
// BepInEx would, run a few seconds of frames and print the log.
using System;
using BepInEx.Logging;
using StandIn;
using UnityEngine;

Host.LoadGame();
Host.LoadPlugin(typeof(IncreaseHardMod.Plugin).Assembly);
EngineLoop.Run(3f);
Console.WriteLine($"{Time.frameCount} frames run; {StatsManager.instance.itemDictionary.Count} items in the game's list.");
Console.WriteLine($"log lines: {ManualLogSource.History.Count}");
