using CYRINO.App.Controls;

namespace CYRINO.App.Widgets.Calendar;

public partial class EconomicHistoryWindow : AppWindow
{
}
