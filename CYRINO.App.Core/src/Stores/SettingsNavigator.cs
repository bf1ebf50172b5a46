namespace CYRINO.App.Stores;

/// <summary>
/// Opens the Settings page on demand.
/// <para><see cref="Open"/> may name the page to land on (a page title such as
/// 'Workspace Widgets'); null lets the main window keep its default page.</para>
/// </summary>
public class SettingsNavigator
{
    /// <summary>Raised with the page title to open, or null for the default page.</summary>
    public event Action<string?>? OpenRequested;

    /// <summary>Asks the main window to reveal the settings dock on <paramref name="pageTitle"/>.</summary>
    public void Open(string? pageTitle = null) => OpenRequested?.Invoke(pageTitle);
}
