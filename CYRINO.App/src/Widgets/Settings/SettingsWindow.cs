/*
 * Builds in code the Avalonia templates that the settings window uses to show its sections and
 * simple lists of items. The section template lays out a title, help text beside an action button,
 * a busy bar and a status line, and binds each part to a bound item's properties by name. Because
 * these string paths are resolved at runtime, renaming a property on the item type breaks its
 * binding without a compile error.
 */
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using CYRINO.App.Controls;

namespace CYRINO.App.Widgets.Settings;

/// <summary>
/// Window that hosts the settings UI.
/// </summary>
public partial class SettingsWindow : AppWindow
{
    /// <summary>
    /// Template for one settings section: title, help text with its action
    /// button, a busy indicator and a status message.
    /// </summary>
    private static readonly FuncDataTemplate<object> SettingSectionTemplate =
        new FuncDataTemplate<object>((_, _) =>
        {
            var stack = new StackPanel();
            stack.Classes.Add("setting");
            // Binding IsEnabled to IsNotBusy also disables the title row and the button while a
            // task runs, because child controls inherit a disabled state from their parent.
            stack.Bind(IsVisibleProperty, new Binding("IsVisible"));
            stack.Bind(IsEnabledProperty, new Binding("IsNotBusy"));

            var title = new TextBlock();
            title.Bind(TextBlock.TextProperty, new Binding("Title"));
            title.FontWeight = FontWeight.SemiBold;
            stack.Children.Add(title);

            var accountsRow = new StackPanel {
                Orientation = Orientation.Horizontal,
                Spacing = 12
            };
            // MaxWidth 460 with wrapping makes long help text wrap to more lines instead of
            // pushing the button to the right.
            var accountsHelp = new TextBlock {
                VerticalAlignment = VerticalAlignment.Center,
                MaxWidth = 460,
                TextWrapping = TextWrapping.Wrap
            };
            accountsHelp.Bind(TextBlock.TextProperty, new Binding("Description"));
            accountsRow.Children.Add(accountsHelp);

            // Top alignment keeps the button level with the first line when the help text wraps.
            var accountsButton = new Button {
                VerticalAlignment = VerticalAlignment.Top
            };
            accountsButton.Bind(ContentControl.ContentProperty, new Binding("ButtonText"));
            accountsButton.Bind(Button.CommandProperty, new Binding("Command"));
            accountsRow.Children.Add(accountsButton);
            stack.Children.Add(accountsRow);

            var spinner = new ProgressBar {
                Width = 320,
                HorizontalAlignment = HorizontalAlignment.Left,
                IsIndeterminate = true
            };
            // The bar is indeterminate, so the item only needs IsBusy and no progress value.
            spinner.Bind(IsVisibleProperty, new Binding("IsBusy"));
            stack.Children.Add(spinner);

            var statusText = new TextBlock();
            statusText.Classes.Add("secondary");
            statusText.Classes.Add("settingHelp");
            statusText.Bind(TextBlock.TextProperty, new Binding("Message"));
            // Hiding the status line when HasMessage is false keeps an empty message from taking
            // up space.
            statusText.Bind(IsVisibleProperty, new Binding("HasMessage"));
            stack.Children.Add(statusText);

            return stack;
        });

    /// <summary>
    /// Template showing an item's display name.
    /// </summary>
    private static readonly FuncDataTemplate<object> DisplayNameTemplate =
        new FuncDataTemplate<object>((_, _) =>
        {
            // Both lambda arguments are ignored, and each call builds a new TextBlock that takes
            // its item from the inherited data context.
            var text = new TextBlock();
            text.Bind(TextBlock.TextProperty, new Binding("DisplayName"));
            return text;
        });

    /// <summary>
    /// Template showing an item's name.
    /// </summary>
    private static readonly FuncDataTemplate<object> NameTemplate =
        new FuncDataTemplate<object>((_, _) =>
        {
            var text = new TextBlock();
            text.Bind(TextBlock.TextProperty, new Binding("Name"));
            return text;
        });

    /// <summary>
    /// Panel that stacks the settings sections.
    /// </summary>
    private static readonly FuncTemplate<Panel?> SectionsPanelTemplate =
        new FuncTemplate<Panel?>(() => new StackPanel { Spacing = 18 });
}
