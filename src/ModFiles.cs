using System.IO;

namespace IncreaseHardMod;

/// <summary>Paths of the art and sound files the build copies into an Assets folder next to the DLL.</summary>
internal static class ModFiles
{
    private static string? _root;

    /// <summary>The file at Assets/&lt;parts&gt;, found from the mod assembly's own location.</summary>
    internal static string Path(params string[] parts)
    {
        _root ??= System.IO.Path.Combine(
            System.IO.Path.GetDirectoryName(typeof(ModFiles).Assembly.Location) ?? Directory.GetCurrentDirectory(), "Assets");
        return System.IO.Path.Combine(_root, System.IO.Path.Combine(parts));
    }
}
