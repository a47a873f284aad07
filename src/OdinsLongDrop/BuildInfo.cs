namespace OdinsLongDrop;

/// <summary>
/// The plugin's version.
/// </summary>
internal static class BuildInfo
{
    /// <summary>
    /// A single constant, so the version is changed in one place.
    /// </summary>
    public const string Version = "0.1.0";
}
