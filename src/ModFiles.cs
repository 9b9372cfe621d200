namespace IncreaseHardMod;

/// <summary>Paths of the art and sound files the build copies into an Assets folder next to the DLL.</summary>
internal static class ModFiles
{
    private static readonly string Root = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(typeof(ModFiles).Assembly.Location)!, "Assets");

    internal static string Path(params string[] parts) => System.IO.Path.Combine(Root, System.IO.Path.Combine(parts));
}
