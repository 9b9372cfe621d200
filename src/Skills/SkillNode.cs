using System;

namespace IncreaseHardMod.Skills
{
    //One perk of the skill tree: where it sits, its names, price, rank count and single prerequisite.
    internal sealed class SkillNode
    {
        internal string Id { get; set; } = "";
        internal SkillPage Page { get; set; }
        internal string Branch { get; set; } = "";
        internal string Name { get; set; } = "";
        internal string NameRu { get; set; } = "";
        //Cost per rank; 0 for quest perks.
        internal int Cost { get; set; }
        internal int MaxLevel { get; set; }
        //Empty, or one prerequisite id.
        internal string[] Requires { get; set; } = Array.Empty<string>();
        //No prerequisite.
        internal bool Root { get; set; }
        //0 for an ordinary node; 1-3 for a trade-off.
        internal int Tier { get; set; }
        //Granted by contracts, never bought.
        internal bool QuestOnly { get; set; }
        //The prerequisite must be at its maximum rank, not just owned.
        internal bool RequiresMaxed { get; set; }
        //The base-game upgrade this perk mirrors.
        internal VanillaUpgrade Vanilla { get; set; }

        internal int TotalCost => Cost * MaxLevel;
    }

    //The tabs of the skill tree.
    internal enum SkillPage
    {
        Utility,
        Combat,
        Survival,
        Arsenal,
        Gear,
        Couriers,
        Specials,
        Recon
    }

    //The base-game upgrade a perk mirrors; None for unlinked nodes.
    internal enum VanillaUpgrade
    {
        None = 0,
        DeathHeadBattery,
        TumbleWings
    }
}
