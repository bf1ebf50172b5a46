/*
 * Builds, in code, one row of the chart's template list for a data context that exposes state
 * flags, display text and an Owner holding the template commands. The row stacks three layers in a
 * single Panel: the action strip, the rename box and the delete confirmation strip. Each layer's
 * visibility is bound to an item flag (IsIdle, IsRenaming, IsConfirmingDelete). Most buttons call
 * Owner commands and pass the row's item as the parameter. Apply, export and the rename box's key,
 * focus and property events use handlers on this class instead.
 */
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;

namespace CYRINO.App.Widgets.Chart;

/// <summary>
///     Chart view. Builds one row of the template list, with inline actions to
///     set the default, apply, rename, export and delete, and a confirmation
///     strip shown before a delete.
/// </summary>
public partial class ChartView : UserControl
{
    /// <summary>
    /// Every binding resolves against the DataContext the returned panel receives, so the same
    /// structure serves any template item.
    /// </summary>
    private Control BuildTemplateRow()
    {
        // Column 0 holds the default toggle and column 1 the apply button, which takes all spare
        // width. Columns 2 to 4 hold rename, export and delete, each sized to its content.
        var actions = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto,Auto,Auto") };
        actions.Bind(IsVisibleProperty, new Binding("IsIdle"));

        var defaultButton = new Button { VerticalAlignment = VerticalAlignment.Center };
        defaultButton.Classes.Add("frameAction");
        defaultButton.Bind(ToolTip.TipProperty, new Binding("DefaultToolTip"));
        defaultButton.Bind(Button.CommandProperty, new Binding("Owner.ToggleDefaultTemplateCommand"));
        // A Binding with no path binds to the DataContext itself, so the command receives the
        // row's template item.
        defaultButton.Bind(Button.CommandParameterProperty, new Binding());
        var defaultIcon = CreateIcon("TemplateDefaultIcon");
        defaultIcon.Bind(IsVisibleProperty, new Binding("IsDefault"));
        var notDefaultIcon = CreateIcon("TemplateNotDefaultIcon");
        // The "!" prefix negates the bound value, so exactly one of the two stacked icons shows
        // for any IsDefault value.
        notDefaultIcon.Bind(IsVisibleProperty, new Binding("!IsDefault"));
        defaultButton.Content = new Panel { Children = { defaultIcon, notDefaultIcon } };
        actions.Children.Add(defaultButton);

        var pickButton = new Button { HorizontalContentAlignment = HorizontalAlignment.Stretch };
        Grid.SetColumn(pickButton, 1);
        pickButton.Classes.Add("pickerRow");
        pickButton.Click += OnTemplatePicked;
        // Applying goes through a Click handler rather than a bound command.
        ToolTip.SetTip(pickButton, "Apply to this chart");
        var nameText = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center,
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        nameText.Bind(TextBlock.TextProperty, new Binding("Name"));
        var summaryText = new TextBlock { FontSize = 12, VerticalAlignment = VerticalAlignment.Center };
        // The summary sits in the Auto column and keeps its full width. The name in the star
        // column is trimmed with an ellipsis when the row is narrow.
        Grid.SetColumn(summaryText, 1);
        summaryText.Classes.Add("secondary");
        summaryText.Bind(TextBlock.TextProperty, new Binding("Summary"));
        pickButton.Content = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
            ColumnSpacing = 8,
            Children = { nameText, summaryText }
        };
        actions.Children.Add(pickButton);

        var renameButton = CreateFrameAction(2, "Rename", "FrameRenameIcon");
        renameButton.Bind(Button.CommandProperty, new Binding("Owner.BeginRenameTemplateCommand"));
        renameButton.Bind(Button.CommandParameterProperty, new Binding());
        actions.Children.Add(renameButton);

        var exportButton = CreateFrameAction(3, "Export to a file…", "TemplateExportIcon");
        // Export also uses a Click handler instead of a command binding.
        exportButton.Click += OnExportTemplateClick;
        actions.Children.Add(exportButton);

        var deleteButton = CreateFrameAction(4, "Delete", "FrameCloseIcon");
        deleteButton.Classes.Add("close");
        deleteButton.Bind(Button.CommandProperty, new Binding("Owner.AskDeleteTemplateCommand"));
        deleteButton.Bind(Button.CommandParameterProperty, new Binding());
        actions.Children.Add(deleteButton);

        var renameBox = new TextBox { PlaceholderText = "Template name" };
        renameBox.Classes.Add("watchlistName");
        renameBox.Bind(TextBox.TextProperty, new Binding("RenameText"));
        renameBox.Bind(IsVisibleProperty, new Binding("IsRenaming"));
        // Its text is two-way bound to RenameText. Keys, focus loss and property changes go to
        // separate handlers.
        renameBox.PropertyChanged += OnRenameBoxPropertyChanged;
        renameBox.KeyDown += OnRenameBoxKeyDown;
        renameBox.LostFocus += OnRenameBoxLostFocus;

        var confirmDelete = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto,Auto"),
            ColumnSpacing = 6
        };
        // Cancel and Delete below pass the same item, so the Owner can tell which row's deletion
        // to cancel or commit.
        confirmDelete.Bind(IsVisibleProperty, new Binding("IsConfirmingDelete"));
        var promptText = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center,
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        promptText.Bind(TextBlock.TextProperty, new Binding("DeletePrompt"));
        confirmDelete.Children.Add(promptText);

        var cancelButton = new Button { Content = "Cancel" };
        Grid.SetColumn(cancelButton, 1);
        cancelButton.Bind(Button.CommandProperty, new Binding("Owner.CancelDeleteTemplateCommand"));
        cancelButton.Bind(Button.CommandParameterProperty, new Binding());
        confirmDelete.Children.Add(cancelButton);

        var confirmButton = new Button { Content = "Delete" };
        Grid.SetColumn(confirmButton, 2);
        confirmButton.Classes.Add("danger");
        confirmButton.Bind(Button.CommandProperty, new Binding("Owner.ConfirmDeleteTemplateCommand"));
        confirmButton.Bind(Button.CommandParameterProperty, new Binding());
        confirmDelete.Children.Add(confirmButton);

        // All three layers share one cell and overlap. MinHeight keeps the row from changing
        // height when the visible layer switches.
        return new Panel
        {
            MinHeight = 30,
            Children = { actions, renameBox, confirmDelete }
        };
    }

    /// <summary>
    /// The column argument places the button in the action grid set up at the top of
    /// BuildTemplateRow.
    /// </summary>
    private Button CreateFrameAction(int column, string tip, string iconKey)
    {
        var button = new Button { VerticalAlignment = VerticalAlignment.Center };
        Grid.SetColumn(button, column);
        button.Classes.Add("frameAction");
        ToolTip.SetTip(button, tip);
        button.Content = CreateIcon(iconKey);
        return button;
    }

    private PathIcon CreateIcon(string resourceKey)
    {
        // If the key is missing or its resource is not a Geometry, the cast yields null and the
        // icon draws nothing.
        return new PathIcon { Data = this.FindResource(resourceKey) as Geometry };
    }
}
