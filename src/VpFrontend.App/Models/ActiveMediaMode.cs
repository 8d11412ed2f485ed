namespace VpFrontend.App.Models;

/// <summary>
/// Which kind of media the main window shows for the selected table.
/// </summary>
public enum ActiveMediaMode
{
    None,
    Image,
    Video
}
