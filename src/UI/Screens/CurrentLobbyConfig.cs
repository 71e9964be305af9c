namespace Elbevo.UI.Screens
{
    /// <summary>
    /// How the current-lobby panel is shown.
    /// </summary>
    public enum CurrentLobbyConfig
    {
        None,
        Host,
        Join,
        HostStarted
    }
}
