/*
 * Builds the news view's horizontal ticker strip in code: a row of ticker buttons, one for each
 * item in the bound Shown collection, followed by an overflow label. Every binding is by path, so
 * it resolves against the inherited data context, and each button's bindings resolve against its
 * own badge item.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using CYRINO.App.Helpers;
#nullable enable
namespace CYRINO.App.Widgets.News;
public partial class NewsView : UserControl
{
    private static Button BuildTickerButton()
    {
        var button = new Button();
        button.Classes.Add("ticker");
        button.BindClass("pending", new Binding("IsPending"), null);
        button.Bind(ContentControl.ContentProperty, new Binding("Ticker"));
        button.Bind(Button.CommandProperty, new Binding("OpenCommand"));
        button.Bind(ToolTip.TipProperty, new Binding("Tip"));
        // Lets the tip appear even when the bound command leaves the button disabled.
        ToolTip.SetShowOnDisabled(button, true);
        button.Bind(TickerDragDrop.ContractProperty, new Binding("Contract"));
        return button;
    }

    private static Control BuildTickerStrip(NewsTickerStrip strip)
    {
        var panel = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };
        panel.Bind(Visual.IsVisibleProperty, new Binding("HasAny"));
        var badges = new ItemsControl
        {
            ItemsPanel = new FuncTemplate<Panel?>(() => new StackPanel { Orientation = Orientation.Horizontal }),
            ItemTemplate = new FuncDataTemplate<NewsTickerBadge>((_, _) => BuildTickerButton()),
        };
        // The ItemsControl makes each Shown item the data context of the button built for it.
        badges.Bind(ItemsControl.ItemsSourceProperty, new Binding("Shown"));
        panel.Children.Add(badges);
        var more = new Border { Child = new TextBlock { [!TextBlock.TextProperty] = new Binding("MoreText") } };
        more.Classes.Add("moreTickers");
        // The overflow label shows only while HasMore is true, inside a panel hidden whenever
        // HasAny is false.
        more.Bind(Visual.IsVisibleProperty, new Binding("HasMore"));
        more.Bind(ToolTip.TipProperty, new Binding("MoreTip"));
        panel.Children.Add(more);
        return panel;
    }
}
