namespace IncreaseHardMod.Patches.Effects;

/// <summary>Run-state checks the HUD features share.</summary>
internal static class LevelInfoHud
{
    /// <summary>True only while gameplay runs in a level or the shop (not in menus or while loading).</summary>
    internal static bool GameplayReady =>
        LevelGenerator.Instance != null && LevelGenerator.Instance.Generated &&
        GameDirector.instance != null && GameDirector.instance.currentState == GameDirector.gameState.Main &&
        PlayerAvatar.instance != null &&
        !SemiFunc.MenuLevel();

    /// <summary>True while the pause menu or any other game menu page is open.</summary>
    internal static bool MenuOpen =>
        MenuManager.instance != null && MenuManager.instance.currentMenuPage != null;
}
