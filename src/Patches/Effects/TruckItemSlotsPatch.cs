namespace IncreaseHardMod.Patches.Effects;

/// <summary>Which item sizes may stand on which shop pad sizes.</summary>
internal static class TruckItemSlotsPatch
{
    /// <summary>
    /// Exact matches fit; otherwise small &lt; medium &lt; large, the wide and high pads take
    /// small to large items, the plus pad takes every ordinary size, and upgrade, health-pack and
    /// crystal pads only ever hold their own kind.
    /// </summary>
    internal static bool Fits(SemiFunc.itemVolume item, SemiFunc.itemVolume slot)
    {
        if (item == slot)
        {
            return true;
        }

        if (Special(item) || Special(slot))
        {
            return false;
        }

        switch (slot)
        {
            case SemiFunc.itemVolume.large_plus:
                return true;
            case SemiFunc.itemVolume.large_wide:
            case SemiFunc.itemVolume.large_high:
                return Rank(item) >= 0;
            default:
                // small, medium or large pad: a smaller ordinary item fits; the big shapes do not.
                return Rank(item) >= 0 && Rank(item) < Rank(slot);
        }
    }

    private static bool Special(SemiFunc.itemVolume volume)
    {
        return volume == SemiFunc.itemVolume.upgrade ||
            volume == SemiFunc.itemVolume.healthPack ||
            volume == SemiFunc.itemVolume.power_crystal;
    }

    // -1 for the shapes outside the small < medium < large order.
    private static int Rank(SemiFunc.itemVolume volume)
    {
        switch (volume)
        {
            case SemiFunc.itemVolume.small: return 0;
            case SemiFunc.itemVolume.medium: return 1;
            case SemiFunc.itemVolume.large: return 2;
            default: return -1;
        }
    }
}
