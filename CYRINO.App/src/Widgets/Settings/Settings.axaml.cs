/*
 * Builds the settings guide view in code: a panel whose visibility, enabled state and title are
 * bound to guide properties, holding a list of steps. Each step becomes a two-column grid with its
 * number, a wrapped description, an optional list of values and an optional link button. The
 * service provider is passed down so each step grid can reach the root SettingsWindow and attach
 * its link handler.
 */
using Avalonia;
using Avalonia.Controls;
using System;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using CYRINO.App.Controls;

namespace CYRINO.App.Widgets.Settings
{
    public partial class SettingsWindow : AppWindow
    {
        private partial class SettingsWindowBuilders
        {
            public static object BuildSettingsContent(IServiceProvider serviceProvider)
            {
                var panel = new StackPanel();
                panel.Classes.Add("setting");
                panel.Bind(Visual.IsVisibleProperty, new Binding("IsGuideVisible"));
                panel.Bind(InputElement.IsEnabledProperty, new Binding("IsGuideEnabled"));

                var title = new TextBlock();
                panel.Children.Add(title);
                title.Bind(TextBlock.TextProperty, new Binding("GuideTitle"));
                title.FontWeight = FontWeight.SemiBold;

                var steps = new ItemsControl();
                panel.Children.Add(steps);
                steps.Bind(ItemsControl.ItemsSourceProperty, new Binding("Steps"));
                // The panel template is a factory, so each items host gets its own StackPanel with
                // 10-pixel spacing between steps.
                steps.ItemsPanel = new FuncTemplate<Panel>(() => (Panel)BuildSpacedPanel(serviceProvider));
                // The template ignores the item and its arguments; the built grid's bindings read
                // the step through the DataContext the presenter gives it.
                steps.ItemTemplate = new FuncDataTemplate<GuideStepViewModel>((_, _) => (Control)BuildStepGrid(serviceProvider));

                return panel;
            }

            public static object BuildSpacedPanel(IServiceProvider serviceProvider)
            {
                var panel = new StackPanel();
                // Set at Template priority, so a local value on the panel can still override the
                // spacing.
                panel.SetValue(StackPanel.SpacingProperty, 10d, BindingPriority.Template);
                return panel;
            }

            public static object BuildStepGrid(IServiceProvider serviceProvider)
            {
                // Needs an IRootObjectProvider whose root is a SettingsWindow; with no provider or
                // another root type this line throws.
                var root = (SettingsWindow)((IRootObjectProvider)serviceProvider.GetService(typeof(IRootObjectProvider))!).RootObject;

                var grid = new Grid();
                // A fixed 24-pixel column holds the step number, and the body takes the rest of
                // the width.
                grid.ColumnDefinitions = new ColumnDefinitions("24,*");
                grid.MaxWidth = 600;
                grid.HorizontalAlignment = HorizontalAlignment.Left;

                var number = new TextBlock();
                grid.Children.Add(number);
                number.FontWeight = FontWeight.SemiBold;
                // StringFormat turns a Number of 3 into "3.".
                number.Bind(TextBlock.TextProperty, new Binding("Number") { StringFormat = "{0}." });

                var body = new StackPanel();
                grid.Children.Add(body);
                Grid.SetColumn(body, 1);
                body.Spacing = 4;

                var description = new TextBlock();
                body.Children.Add(description);
                description.TextWrapping = TextWrapping.Wrap;
                description.Bind(TextBlock.TextProperty, new Binding("Description"));

                var values = new ItemsControl();
                body.Children.Add(values);
                values.Bind(ItemsControl.ItemsSourceProperty, new Binding("Values"));
                values.Bind(Visual.IsVisibleProperty, new Binding("HasValues"));
                // Each value item is rendered by BuildSettingsPanel with the same provider.
                values.ItemTemplate = new FuncDataTemplate<GuideValueViewModel>((_, _) => (Control)BuildSettingsPanel(serviceProvider));

                var linkButton = new Button();
                body.Children.Add(linkButton);
                linkButton.HorizontalAlignment = HorizontalAlignment.Left;
                linkButton.Bind(ContentControl.ContentProperty, new Binding("LinkText"));
                // Every grid built adds its own subscription to the root window's handler.
                linkButton.Click += root.OnOpenLinkClick;
                linkButton.Bind(Visual.IsVisibleProperty, new Binding("HasLink"));

                return grid;
            }
        }
    }
}
