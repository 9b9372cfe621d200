namespace IncreaseHardMod
{
    /// <summary>Run-wide difficulty inputs.</summary>
    internal static class Difficulty
    {
        /// <summary>The game syncs this count, so every client rolls elites from the same value.</summary>
        internal static int LevelsCompleted => RunManager.instance != null ? RunManager.instance.levelsCompleted : 0;
    }
}
