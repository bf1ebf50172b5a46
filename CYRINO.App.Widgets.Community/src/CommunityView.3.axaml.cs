/*
 * Loads the view's markup when constructed, and a nested static class builds three item templates
 * in code: a clickable member row, a mark row with an optional tag, and a vertical panel for
 * marks. Each builder returns a fresh control tree whose bindings resolve against the data context
 * of the item it displays. The member row needs the supplied service provider to look up the
 * "CommunityMarks" resource.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;

namespace CYRINO.App.Widgets.Community;

public partial class CommunityView : UserControl
{
    public CommunityView() => AvaloniaXamlLoader.Load(this);

    private static class TemplateBuilders
    {
        public static object BuildMemberEntry(IServiceProvider services)
        {
            var button = new Button
            {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                HorizontalContentAlignment = HorizontalAlignment.Stretch,
                Padding = new Thickness(8, 6, 8, 6),
            };
            // Clicking the row runs the SelectCommand of the item bound to that row, not a command
            // on the view.
            button.Bind(Button.CommandProperty, new Binding("SelectCommand"));

            var content = new StackPanel { Spacing = 2 };
            button.Content = content;

            var header = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 6,
            };
            content.Children.Add(header);

            var name = new TextBlock { FontWeight = FontWeight.SemiBold };
            name.Bind(TextBlock.TextProperty, new Binding("DisplayName"));
            header.Children.Add(name);

            var badge = new Border();
            badge.Classes.Add("badge");
            // The badge appears only while the item's IsAdmin value is true.
            badge.Bind(Visual.IsVisibleProperty, new Binding("IsAdmin"));
            badge.Child = new TextBlock { Text = "Admin" };
            header.Children.Add(badge);

            var marks = new ContentControl();
            // An empty path binds the whole item as content, so the marks template receives the
            // same object as the row.
            marks.Bind(ContentControl.ContentProperty, new Binding());
            // The resource is resolved once when the row is built; the cast throws if the resource
            // is not a data template.
            marks.ContentTemplate = (IDataTemplate?)new StaticResourceExtension("CommunityMarks").ProvideValue(services);
            header.Children.Add(marks);

            var summary = new TextBlock();
            summary.Classes.Add("secondary");
            summary.Bind(TextBlock.TextProperty, new Binding("Summary"));
            content.Children.Add(summary);

            return button;
        }

        public static object BuildMarkEntry(IServiceProvider services)
        {
            var panel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 6,
            };

            var label = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
            label.Bind(TextBlock.TextProperty, new Binding("Label"));
            panel.Children.Add(label);

            var tag = new Border();
            tag.Classes.Add("tag");
            tag.Classes.Add("lt");
            // The "lt" class sits on both the border and its text, so styles can target either
            // one.
            tag.Bind(Visual.IsVisibleProperty, new Binding("IsLtMark"));

            var tagText = new TextBlock { Text = "LT" };
            tagText.Classes.Add("lt");
            tag.Child = tagText;
            panel.Children.Add(tag);

            return panel;
        }

        public static object BuildMarksPanel(IServiceProvider services)
        {
            var panel = new StackPanel();
            // Template priority lets a later local value override the 4-pixel spacing.
            panel.SetValue(StackPanel.SpacingProperty, 4d, BindingPriority.Template);
            return panel;
        }
    }
}
