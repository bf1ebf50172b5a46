/*
 * Builds, in code, the put-side cells of the option chain grid. Each template wraps its content in
 * a border styled as a put cell and binds the content to properties of the row's data context.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;

namespace CYRINO.App.Widgets.OptionChain;

public partial class OptionChainView : UserControl
{
    private static class PutCellTemplates
    {
        /// <summary>
        /// Each template is shared, but its lambda builds a new control tree on every call; the
        /// item argument is ignored, so the bindings resolve against the DataContext the cell
        /// inherits.
        /// </summary>
        public static readonly IDataTemplate QuickBuy = new FuncDataTemplate<object>((_, _) => BuildQuickBuyCell());
        public static readonly IDataTemplate Last = new FuncDataTemplate<object>((_, _) => BuildLastCell());
        public static readonly IDataTemplate Volume = new FuncDataTemplate<object>((_, _) => BuildVolumeCell());

        /// <summary>
        /// Every put cell starts from this border, so styles can target the "put" and "itm" classes
        /// in one place; "itm" turns on and off as IsPutInTheMoney changes.
        /// </summary>
        private static Border CreatePutBorder()
        {
            var border = new Border();
            border.Classes.Add("put");
            border.BindClass("itm", new Binding("IsPutInTheMoney"), null);
            return border;
        }

        private static Control BuildQuickBuyCell()
        {
            var border = CreatePutBorder();

            var button = new Button();
            border.Child = button;
            button.Classes.Add("quickTrade");
            button.Classes.Add("buy");
            button.Bind(Button.CommandProperty, new Binding("BuyPutCommand"));
            button.Bind(ToolTip.TipProperty, new Binding("PutBuyTip"));
            // A button whose command cannot execute is disabled, so without this PutBuyTip would
            // not show in that state.
            ToolTip.SetShowOnDisabled(button, true);

            var text = new TextBlock();
            button.Content = text;
            text.Bind(TextBlock.TextProperty, new Binding("PutAsk"));

            return border;
        }

        private static Control BuildLastCell()
        {
            var border = CreatePutBorder();

            var text = new TextBlock();
            border.Child = text;
            text.HorizontalAlignment = HorizontalAlignment.Center;
            text.VerticalAlignment = VerticalAlignment.Center;
            text.Bind(TextBlock.TextProperty, new Binding("PutLast"));

            return border;
        }

        private static Control BuildVolumeCell()
        {
            var border = CreatePutBorder();

            var text = new TextBlock();
            border.Child = text;
            text.HorizontalAlignment = HorizontalAlignment.Center;
            text.VerticalAlignment = VerticalAlignment.Center;
            text.Bind(TextBlock.TextProperty, new Binding("PutVolume"));

            return border;
        }
    }
}
