/*
 * Builds the option chain's visuals in code: two horizontal gradient brushes in the row background
 * color, a template for expiry tabs, and cell templates for the call bid, call ask, buy-call and
 * sell-call columns. Every call cell passes through CreateCallCell, so each gets the "call" class
 * and an "itm" class driven by IsCallInTheMoney. The templates bind by property path, so values
 * come from whatever item the cell is shown for, and those paths must exist on it.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;

namespace CYRINO.App.Widgets.OptionChain;

public partial class OptionChainView : UserControl
{
    private static readonly Color RowBackground = Color.FromUInt32(0xFF1B1E24);
    /// <summary>
    /// Same RGB as RowBackground but with alpha 0x00 instead of 0xFF, so gradients fade to
    /// transparent without shifting hue.
    /// </summary>
    private static readonly Color RowBackgroundClear = Color.FromUInt32(0x001B1E24);

    // Solid on the left, fading out towards the right edge.
    private static IBrush CreateFadeRightBrush()
    {
        var brush = new LinearGradientBrush
        {
            StartPoint = new RelativePoint(0, 0, RelativeUnit.Relative),
            EndPoint = new RelativePoint(1, 0, RelativeUnit.Relative)
        };
        // Solid from the left edge to 45% of the width, then fading to fully clear at the right;
        // in a 200-pixel cell the first 90 pixels are solid.
        brush.GradientStops.Add(new GradientStop { Offset = 0.45, Color = RowBackground });
        brush.GradientStops.Add(new GradientStop { Offset = 1, Color = RowBackgroundClear });
        return brush;
    }

    // Clear on the left, turning solid towards the right edge.
    private static IBrush CreateFadeLeftBrush()
    {
        var brush = new LinearGradientBrush
        {
            StartPoint = new RelativePoint(0, 0, RelativeUnit.Relative),
            EndPoint = new RelativePoint(1, 0, RelativeUnit.Relative)
        };
        brush.GradientStops.Add(new GradientStop { Offset = 0, Color = RowBackgroundClear });
        // Mirror of the fade-right brush: clear at the left edge, fully solid from 55% of the
        // width onward.
        brush.GradientStops.Add(new GradientStop { Offset = 0.55, Color = RowBackground });
        return brush;
    }

    /// <summary>
    /// Each tab shows a label over a smaller "secondary" days caption, with a bar beneath them.
    /// </summary>
    private static IDataTemplate CreateExpiryTabTemplate() =>
        new FuncDataTemplate<object>((_, _) =>
        {
            var panel = new StackPanel { HorizontalAlignment = HorizontalAlignment.Center };

            var title = new TextBlock { HorizontalAlignment = HorizontalAlignment.Center };
            title.Bind(TextBlock.TextProperty, new Binding("Label"));
            panel.Children.Add(title);

            var caption = new TextBlock { HorizontalAlignment = HorizontalAlignment.Center, FontSize = 11 };
            caption.Classes.Add("secondary");
            caption.Bind(TextBlock.TextProperty, new Binding("DaysText"));
            panel.Children.Add(caption);

            var selectionBar = new Border();
            selectionBar.Classes.Add("selectionBar");
            // The bar gets the "on" class only while the enclosing TabStripItem is selected, so
            // this template only lights up when hosted inside a TabStripItem.
            selectionBar.BindClass("on", new Binding("IsSelected")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
                {
                    AncestorType = typeof(TabStripItem)
                }
            }, null);
            panel.Children.Add(selectionBar);

            return panel;
        });

    private static Border CreateCallCell(Control child)
    {
        var cell = new Border();
        cell.Classes.Add("call");
        // The "itm" class follows the row item's IsCallInTheMoney, letting styles shade
        // in-the-money call cells.
        cell.BindClass("itm", new Binding("IsCallInTheMoney"), null);
        cell.Child = child;
        return cell;
    }

    private static TextBlock CreateCenteredText(string path)
    {
        var text = new TextBlock
        {
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center
        };
        text.Bind(TextBlock.TextProperty, new Binding(path));
        return text;
    }

    private static IDataTemplate CreateCallBidTemplate() =>
        new FuncDataTemplate<object>((_, _) => CreateCallCell(CreateCenteredText("CallBid")));

    private static IDataTemplate CreateCallAskTemplate() =>
        new FuncDataTemplate<object>((_, _) => CreateCallCell(CreateCenteredText("CallAsk")));

    private static IDataTemplate CreateBuyCallTemplate() =>
        new FuncDataTemplate<object>((_, _) =>
        {
            // A buy fills at the ask, so this button's label shows CallAsk.
            var button = new Button();
            button.Classes.Add("quickTrade");
            button.Classes.Add("buy");
            button.Bind(Button.CommandProperty, new Binding("BuyCallCommand"));
            button.Bind(ToolTip.TipProperty, new Binding("CallBuyTip"));
            // Keeps the bound tip visible while the command disables the button, so CallBuyTip can
            // still be read.
            ToolTip.SetShowOnDisabled(button, true);

            var label = new TextBlock();
            label.Bind(TextBlock.TextProperty, new Binding("CallAsk"));
            button.Content = label;

            return CreateCallCell(button);
        });

    private static IDataTemplate CreateSellCallTemplate() =>
        new FuncDataTemplate<object>((_, _) =>
        {
            // A sell fills at the bid, so this button's label shows CallBid.
            var button = new Button();
            button.Classes.Add("quickTrade");
            button.Classes.Add("sell");
            button.Bind(Button.CommandProperty, new Binding("SellCallCommand"));
            // Fixed tip text here, unlike the buy button's bound tip, and it is not set to show
            // while disabled.
            ToolTip.SetTip(button, "Sell 1 call at market — sends on click");

            var label = new TextBlock();
            label.Bind(TextBlock.TextProperty, new Binding("CallBid"));
            button.Content = label;

            return CreateCallCell(button);
        });
}
