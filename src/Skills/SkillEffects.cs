using System;

namespace IncreaseHardMod.Skills
{
    /// <summary>Reads perk ranks from the run's saved per-player stats, which the game syncs to every client.</summary>
    internal static class SkillEffects
    {
        /// <summary>The rank the player owns in <paramref name="skillId"/>, clamped to its MaxLevel; 0 when unowned or unknown.</summary>
        internal static int Level(PlayerAvatar? player, string skillId)
        {
            if (player == null) return 0;
            SkillNode node = SkillCatalog.Find(skillId);
            StatsManager stats = StatsManager.instance;
            if (node == null || stats == null || string.IsNullOrEmpty(player.steamID)) return 0;
            // Saved stats are keyed by stat name, then steam id; a perk's stat is its id.
            if (!stats.playerUpgrades.TryGetValue(skillId, out var ranks) || !ranks.TryGetValue(player.steamID, out int rank)) return 0;
            return Math.Clamp(rank, 0, node.MaxLevel);
        }
    }
}
