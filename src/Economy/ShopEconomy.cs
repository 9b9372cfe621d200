namespace IncreaseHardMod.Economy;

/// <summary>The shop economy's price factor for regular shop items.</summary>
internal static class ShopEconomy
{
    // Neutral until an economy feature exists; at 1 the price patch leaves prices and the network alone.
    internal static float ItemMult => 1f;
}
