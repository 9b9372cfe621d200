using UnityEngine;

namespace IncreaseHardMod.Localization;

/// <summary>Which language the mod's strings use.</summary>
internal static class GameLanguage
{
    private static bool? _russian;

    // Read every frame by the HUDs, so the language is looked up once and cached.
    internal static bool Russian => _russian ??= Application.systemLanguage == SystemLanguage.Russian;
}
