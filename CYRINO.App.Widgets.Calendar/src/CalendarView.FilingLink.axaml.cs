using System;
using Avalonia.Controls;
using Avalonia.Interactivity;

namespace CYRINO.App.Widgets.Calendar;

/// <summary>
/// Виджет «Календарь»: контролы (CalendarView.axaml) и обработчики событий.
/// </summary>
public partial class CalendarView : UserControl
{
    /// <summary>
    /// Ссылка на вынесение в строке события открывается системным обозревателем.
    /// Невалидный URL или ссылка не по http/https тихо пропускается, без исключения.
    /// </summary>
    private async void OnFilingLinkClick(object? sender, RoutedEventArgs e)
    {
        // The click is marked handled before any check, so it never bubbles to parent controls,
        // even when the link is skipped.
        e.Handled = true;
        if ((sender as Control)?.DataContext is CalendarEventRowViewModel row
            && row.FilingUrl is { } url
            && Uri.TryCreate(url, UriKind.Absolute, out var uri)
            && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
        {
            // Launcher comes from the top-level window; a control not attached to a window has
            // none, and the click then does nothing.
            var launcher = TopLevel.GetTopLevel(this)?.Launcher;
            if (launcher is not null)
            {
                try
                {
                    // Launch failures are swallowed here, so the handler reports no error.
                    await launcher.LaunchUriAsync(uri);
                }
                catch
                {
                    // Системный обозреватель не открылся — виджет молчит.
                }
            }
        }
    }
}
