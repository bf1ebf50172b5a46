using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Threading;
using CYRINO.App.Controls;
using CYRINO.App.Helpers;
using CYRINO.App.Widgets.Core;
using CYRINO.Contracts.Dtos.Interfaces;
using Microsoft.Extensions.Logging;

namespace CYRINO.App.Widgets.News
{
    public partial class NewsView : UserControl
    {
    }
}
