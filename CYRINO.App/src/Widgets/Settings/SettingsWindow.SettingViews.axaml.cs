/*
 * Builds the settings window's per-setting rows in code rather than markup: a checkbox row for
 * on/off settings and a titled combo-box row for choice settings. Each row binds by path name to
 * whatever data context it receives, and both rows end with the same help-text block.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Media;
using CYRINO.App.Controls;

namespace CYRINO.App.Widgets.Settings;

public partial class SettingsWindow : AppWindow
{
    private static Control CreateToggleSettingView()
    {
        var panel = new StackPanel();
        panel.Classes.Add("setting");
        // Binding the whole panel's visibility and enabled state hides or disables the title,
        // input and help together.
        panel.Bind(Visual.IsVisibleProperty, new Binding("IsVisible"));
        panel.Bind(InputElement.IsEnabledProperty, new Binding("IsEnabled"));

        var checkBox = new CheckBox();
        panel.Children.Add(checkBox);
        checkBox.Bind(ContentControl.ContentProperty, new Binding("Title"));
        checkBox.Bind(ToggleButton.IsCheckedProperty, new Binding("IsChecked"));

        panel.Children.Add(CreateSettingHelp());
        return panel;
    }

    private static Control CreateChoiceSettingView()
    {
        var panel = new StackPanel();
        panel.Classes.Add("setting");
        panel.Bind(Visual.IsVisibleProperty, new Binding("IsVisible"));
        panel.Bind(InputElement.IsEnabledProperty, new Binding("IsEnabled"));

        var title = new TextBlock();
        panel.Children.Add(title);
        title.Bind(TextBlock.TextProperty, new Binding("Title"));
        title.FontWeight = FontWeight.SemiBold;

        var comboBox = new ComboBox();
        panel.Children.Add(comboBox);
        comboBox.MinWidth = 240d;
        comboBox.Bind(ItemsControl.ItemsSourceProperty, new Binding("Options"));
        // The combo box shows a selection only when SelectedOption is one of the items in Options.
        comboBox.Bind(SelectingItemsControl.SelectedItemProperty, new Binding("SelectedOption"));

        panel.Children.Add(CreateSettingHelp());
        return panel;
    }

    /// <summary>
    /// A new instance is created per row because a control can have only one parent; HasDescription
    /// hides it when no text applies.
    /// </summary>
    private static TextBlock CreateSettingHelp()
    {
        var help = new TextBlock();
        help.Classes.Add("secondary");
        help.Classes.Add("settingHelp");
        help.Bind(TextBlock.TextProperty, new Binding("Description"));
        help.Bind(Visual.IsVisibleProperty, new Binding("HasDescription"));
        return help;
    }
}
