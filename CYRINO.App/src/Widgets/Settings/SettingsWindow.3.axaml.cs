/*
 * Builds setting editors in code, and every binding uses a relative path, so each editor reads its
 * title, description, visibility, enabled state and value from whatever setting object becomes its
 * DataContext. The number and text editors both start from the shared panel with a bold title,
 * then add their own input, then append the help line, which keeps the title, input and help
 * order.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using CYRINO.App.Controls;
using CYRINO.App.Widgets.Models;
using CYRINO.Repository;
using DrabeTia.DependencyInjection;

namespace CYRINO.App.Widgets.Settings;

public partial class SettingsWindow : AppWindow
{
    public AppSettings AppSettings { get; set; } = LS.Require<AppSettings>();

    private static Control CreateNumberSetting()
    {
        var panel = CreateSettingPanel();

        // FormatString "0" with an increment of 1 shows and steps whole numbers, while the bound
        // value remains a decimal.
        var input = new NumericUpDown
        {
            Width = 140,
            HorizontalAlignment = HorizontalAlignment.Left,
            FormatString = "0",
            Increment = 1m
        };
        input.Bind(NumericUpDown.MinimumProperty, new Binding("Minimum"));
        input.Bind(NumericUpDown.MaximumProperty, new Binding("Maximum"));
        input.Bind(NumericUpDown.ValueProperty, new Binding("Value"));
        panel.Children.Add(input);

        panel.Children.Add(CreateSettingHelp());
        return panel;
    }

    private static Control CreateTextSetting()
    {
        var panel = CreateSettingPanel();

        var input = new TextBox
        {
            Width = 360,
            HorizontalAlignment = HorizontalAlignment.Left
        };
        // Binding PasswordChar lets one text editor serve both plain and masked settings.
        input.Bind(TextBox.PasswordCharProperty, new Binding("PasswordChar"));
        input.Bind(TextBox.PlaceholderTextProperty, new Binding("Placeholder"));
        input.Bind(TextBox.TextProperty, new Binding("Text"));
        panel.Children.Add(input);

        panel.Children.Add(CreateSettingHelp());
        return panel;
    }

    private static StackPanel CreateSettingPanel()
    {
        var panel = new StackPanel();
        panel.Classes.Add("setting");
        // Binding these on the whole panel hides or disables the title, input and help together.
        panel.Bind(Visual.IsVisibleProperty, new Binding("IsVisible"));
        panel.Bind(InputElement.IsEnabledProperty, new Binding("IsEnabled"));

        var title = new TextBlock { FontWeight = FontWeight.SemiBold };
        title.Bind(TextBlock.TextProperty, new Binding("Title"));
        panel.Children.Add(title);

        return panel;
    }

    private static TextBlock CreateSettingHelp()
    {
        var help = new TextBlock();
        help.Classes.Add("secondary");
        help.Classes.Add("settingHelp");
        help.Bind(TextBlock.TextProperty, new Binding("Description"));
        // Hiding the help line through HasDescription means a setting without a description leaves
        // no empty text line.
        help.Bind(Visual.IsVisibleProperty, new Binding("HasDescription"));
        return help;
    }
}
