namespace CYRINO.App.Widgets.Settings;

public partial class SettingsWindow : CYRINO.App.Controls.AppWindow
{
}
