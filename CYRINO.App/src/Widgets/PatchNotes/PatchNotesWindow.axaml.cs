using Avalonia.Controls;
using CYRINO.App.Controls;
using Microsoft.Extensions.DependencyInjection;

namespace CYRINO.App.Widgets.PatchNotes;

/// <summary>
/// Window listing the release notes of each version.
/// </summary>
public partial class PatchNotesWindow : AppWindow
{
    public PatchNotesWindow() => InitializeComponent();

    /// <summary>
    /// Creates and shows the patch notes window, refreshes the releases and disposes the view model when closed.
    /// </summary>
    /// <param name="owner">Parent window to center over.</param>
    /// <returns>The new patch notes window instance.</returns>
    public static PatchNotesWindow Open(Window owner)
    {
        PatchNotesViewModel viewModel = Program.Services.GetRequiredService<PatchNotesViewModel>();

        PatchNotesWindow w = new()
        {
            DataContext = viewModel
        };

        // The view model is resolved per window, so each window disposes its own one when it
        // closes.
        w.Closed += (_, _) => viewModel.Dispose();
        w.Show(owner);

        // Refresh runs after Show so the window appears at once and fills its list while loading.
        viewModel.RefreshCommand.Execute(null);

        return w;
    }
}
