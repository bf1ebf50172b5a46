using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Interactivity;

namespace CYRINO.App.Controls;

/// <summary>
/// A modal confirmation dialog: Enter confirms, Escape cancels. The static helpers serve
/// every decision in an app, so no dialog needs its own layout markup.
/// </summary>
public partial class ConfirmDialog : AppWindow
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ConfirmDialog"/> class.
    /// </summary>
    public ConfirmDialog()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Shows a confirmation modal over <paramref name="owner"/> and returns whether the
    /// caller should perform the destructive action.
    /// </summary>
    public static async Task<bool> ShowAsync(
        Window owner,
        string title,
        string message,
        string detail,
        string confirmText)
    {
        var dialog = Create(title, message, detail, confirmText);
        // The danger class marks the confirm action as destructive, and only a Confirm result
        // counts as true. Closing the window any other way gives false.
        dialog.ConfirmButton.Classes.Add("danger");

        // Closing without a button returns default(ConfirmChoice), which differs from Confirm only
        // if Confirm isn't that enum's default.
        return await dialog.ShowDialog<ConfirmChoice>(owner) == ConfirmChoice.Confirm;
    }

    /// <summary>
    /// Shows a decision with a primary action, an alternative action and an explicit
    /// cancellation action, and returns the one chosen.
    /// </summary>
    public static Task<ConfirmChoice> ShowChoiceAsync(
        Window owner,
        string title,
        string message,
        string detail,
        string confirmText,
        string alternativeText)
    {
        var dialog = Create(title, message, detail, confirmText);
        dialog.ConfirmButton.Classes.Add("accent");
        // The alternative button keeps its danger class from the markup, while the confirm button
        // becomes the accent action here.
        dialog.AlternativeButton.Content = alternativeText;
        dialog.AlternativeButton.IsVisible = true;

        // Closing through the window frame yields the default ConfirmChoice rather than an
        // explicit Cancel.
        return dialog.ShowDialog<ConfirmChoice>(owner);
    }

    /// <summary>
    /// Shows a single-button notice above <paramref name="owner"/>.
    /// </summary>
    public static Task ShowMessageAsync(Window owner, string title, string message, string detail)
    {
        var dialog = Create(title, message, detail, "OK");
        // Hiding Cancel also hides its IsCancel binding, so the OK button takes over Escape and
        // both Enter and Escape close the notice with Confirm.
        dialog.CancelButton.IsVisible = false;
        dialog.ConfirmButton.IsCancel = true;

        return dialog.ShowDialog<ConfirmChoice>(owner);
    }

    // Creates the text state shared by every dialog variant.
    private static ConfirmDialog Create(string title, string message, string detail, string confirmText) =>
        new()
        {
            Title = title,
            MessageText = { Text = message },
            DetailText = { Text = detail, IsVisible = detail.Length > 0 },
            ConfirmButton = { Content = confirmText }
        };

    // Completes the dialog with the button that users understand as explicit approval.
    private void OnConfirmClick(object? sender, RoutedEventArgs e) =>
        Close(ConfirmChoice.Confirm);

    // Completes an optional third action without masquerading as cancellation.
    private void OnAlternativeClick(object? sender, RoutedEventArgs e) =>
        Close(ConfirmChoice.Alternative);

    // Completes the dialog without performing the destructive action.
    private void OnCancelClick(object? sender, RoutedEventArgs e) =>
        Close(ConfirmChoice.Cancel);
}
