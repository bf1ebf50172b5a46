/*
 * Builds parts of the settings window in code; each static method takes an IServiceProvider and
 * returns a new control. BuildSettingsPanel makes one row bound to the data context's Label and
 * Value properties, with a Copy button whose clicks go to the SettingsWindow found through the
 * provider. The other three builders ignore the provider and return new view instances.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using CYRINO.App.Controls;
using CYRINO.Ibkr;
using CYRINO.Repository;

namespace CYRINO.App.Widgets.Settings
{
    public partial class SettingsWindow : AppWindow
    {
        private partial class SettingsWindowBuilders
        {
            public static object BuildSettingsPanel(IServiceProvider serviceProvider)
            {
                // Root is null if the provider is null, has no IRootObjectProvider, or its root
                // object is not a SettingsWindow; the button then gets no click handler.
                var root = (serviceProvider?.GetService(typeof(IRootObjectProvider)) as IRootObjectProvider)?.RootObject as SettingsWindow;

                var panel = new DockPanel
                {
                    Margin = new Thickness(0, 1, 0, 1)
                };

                var copyButton = new Button
                {
                    Padding = new Thickness(8, 1, 8, 1),
                    Content = "Copy"
                };
                // The text block is added after the button, so as the DockPanel's last child it
                // takes the width left of the button.
                DockPanel.SetDock(copyButton, Dock.Right);
                if (root != null)
                {
                    copyButton.AddHandler(Button.ClickEvent, root.OnCopyClick, RoutingStrategies.Direct | RoutingStrategies.Bubble);
                }
                // The tooltip shows the full Value, which the wrapped text block may spread over
                // several lines.
                copyButton.Bind(ToolTip.TipProperty, new Binding("Value"));
                panel.Children.Add(copyButton);

                var textBlock = new TextBlock
                {
                    VerticalAlignment = VerticalAlignment.Center,
                    TextWrapping = TextWrapping.Wrap
                };

                var labelRun = new Run();
                // A dynamic resource lets the label colour follow theme changes at runtime.
                labelRun.Bind(TextElement.ForegroundProperty, new DynamicResourceExtension("SecondaryText"));
                labelRun.Bind(Run.TextProperty, new Binding("Label"));
                textBlock.Inlines!.Add(labelRun);
                textBlock.Inlines.Add(" ");

                var separatorRun = new Run();
                separatorRun.Bind(TextElement.ForegroundProperty, new DynamicResourceExtension("SecondaryText"));
                separatorRun.Text = ": ";
                textBlock.Inlines.Add(separatorRun);
                textBlock.Inlines.Add(" ");

                var valueRun = new Run
                {
                    FontWeight = FontWeight.SemiBold
                };
                valueRun.Bind(Run.TextProperty, new Binding("Value"));
                textBlock.Inlines.Add(valueRun);

                panel.Children.Add(textBlock);

                return panel;
            }

            /// <summary>
            /// A new view is made on every call, so each use gets its own instance.
            /// </summary>
            public static object BuildTickerSettingsView(IServiceProvider serviceProvider)
            {
                return new TickerSettingsView();
            }

            public static object BuildXAccountsSettingView(IServiceProvider serviceProvider)
            {
                return new XAccountsSettingView();
            }

            public static object BuildCtraderSettingView(IServiceProvider serviceProvider)
            {
                return new CtraderSettingView();
            }
        }
    }
}
