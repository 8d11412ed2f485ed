namespace VpFrontend.Core.Models;

/// <summary>
/// A simulator executable that tables can be launched with.
/// </summary>
public class ExecutableProfile
{
    public string Id { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string ExePath { get; set; } = string.Empty;
}
