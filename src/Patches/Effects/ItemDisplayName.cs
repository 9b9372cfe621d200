namespace IncreaseHardMod.Patches.Effects;

/// <summary>The player-facing name of a shop item.</summary>
internal static class ItemDisplayName
{
    /// <summary>
    /// The item's name (the mod's items hold their Russian name there when the game is in Russian),
    /// else the attributes' name, else the object name without "(Clone)" and "Item ". Never null,
    /// because callers use it as a dictionary key.
    /// </summary>
    internal static string Get(ItemAttributes attr)
    {
        if (attr.item != null && !string.IsNullOrWhiteSpace(attr.item.itemName))
        {
            return attr.item.itemName;
        }

        if (!string.IsNullOrWhiteSpace(attr.itemName))
        {
            return attr.itemName;
        }

        string name = attr.gameObject.name.Replace("(Clone)", "").Trim();
        return name.StartsWith("Item ", System.StringComparison.Ordinal) ? name.Substring(5).Trim() : name;
    }
}
