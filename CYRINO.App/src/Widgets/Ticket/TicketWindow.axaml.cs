using Avalonia.Controls;
using Avalonia.Input.Platform;
using Avalonia.Interactivity;
using CYRINO.App;
using CYRINO.App.Controls;
using Microsoft.Extensions.DependencyInjection;

namespace CYRINO.App.Widgets.Ticket
{
    // The window that reports a bug or asks for a feature. The form sits in a scroll area; the error,
    // the created ticket's link and the buttons stay at the bottom.
    public partial class TicketWindow : AppWindow
    {
        public TicketWindow()
        {
            InitializeComponent();
        }

        public static TicketWindow Open(Window owner)
        {
            // Each window gets its view model from the service container, so its fields start as
            // that registration provides them.
            var window = new TicketWindow { DataContext = Program.Services.GetRequiredService<TicketViewModel>() };
            // Show with an owner keeps the window over the main window and lets CenterOwner place
            // it.
            window.Show(owner);
            return window;
        }

        // The Close button (also Esc).
        void OnCloseClick(object? sender, RoutedEventArgs e) => Close();

        // Put the status-page link on the clipboard.
        async void OnCopyLinkClick(object? sender, RoutedEventArgs e)
        {
            // The link exists only after a ticket is created, and the clipboard can be absent, so
            // the copy does nothing without both.
            if (DataContext is TicketViewModel viewModel && viewModel.CreatedUri is { } uri && Clipboard is { } clipboard)
                await clipboard.SetTextAsync(uri.ToString());
        }
    }
}
