namespace TalnoMex.iHunter
{
    /// <summary>
    /// This event is raised when a plugin requests to register UI into context menus e.g. tree context menu, list context menu
    /// Plugin can register their UI by setting XPathNavigator property.
    /// </summary>
    public delegate void RegisterContextUIEventHandler(object sender, RegisterContextUIEventArgs e);
}
