using Avalonia.Controls;
using Avalonia.Interactivity;
using CYRINO.App.Controls;
using CYRINO.Contracts.Enums;
using Microsoft.Extensions.DependencyInjection;

namespace CYRINO.App.Widgets.Onboarding;

// The blocking "pick your broker" step.
public partial class BrokerPickerWindow : AppWindow
{
    public BrokerPickerWindow()
    {
        InitializeComponent();
    }

    // The broker the user picked for this start, or null if they closed the window without
    // answering.
    public static async Task<BrokerKind?> ShowAsync( Window? owner )
    {
        // Resolved per call, so each dialog gets its own view model state.
        BrokerPickerViewModel vm = Program.Services.GetRequiredService<BrokerPickerViewModel>();
        BrokerPickerWindow window = new()
        {
            DataContext = vm
        };
        // The view model signals completion through Done; closing here ends ShowDialog so Chosen
        // can be read.
        vm.Done += window.Close;

        await window.ShowDialog( owner );
        // Null when the window closed without Done, e.g. via "Not now", Escape or the title bar.
        return vm.Chosen;
    }

    private void OnCloseClick(object? sender, RoutedEventArgs e) => Close();
}
