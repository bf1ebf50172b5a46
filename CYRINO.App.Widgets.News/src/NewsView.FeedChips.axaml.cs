/*
 * Builds the News widget's feed chips in code: a toggle-button control theme, the template that
 * draws each chip, the wrapping panel that holds them and the per-provider view that binds a chip
 * to its data context. The theme's setters give a flat, small chip, and nested styles restyle it
 * by pseudo-class and by the classes that the provider view switches on from bound flags. The
 * template forwards the chip's own properties to a single content presenter, so every brush,
 * border and padding set by the theme reaches what is drawn. The provider view looks up its theme
 * as a dynamic resource.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media.Immutable;
using Avalonia.Styling;

namespace CYRINO.App.Widgets.News;

public partial class NewsView : UserControl
{
    /// <summary>
    /// Nested styles are added in a set order, and a later style wins when several match the same
    /// property. For example, a checked, hovered chip with the "ibkr" class takes its background
    /// from the last matching style, which is the broker hover brush.
    /// </summary>
    private static ControlTheme CreateFeedChipTheme()
    {
        // Brushes from DynamicResourceExtension resolve against the chip's resource scope, so they
        // follow theme changes without rebuilding this theme.
        var theme = new ControlTheme { TargetType = typeof(ToggleButton) };
        theme.Add(new Setter
        {
            Property = TemplatedControl.BackgroundProperty, Value = new ImmutableSolidColorBrush(16777215u)
        });
        theme.Add(new Setter
        {
            Property = TemplatedControl.BorderBrushProperty, Value = new DynamicResourceExtension("PanelStroke")
        });
        theme.Add(new Setter
        {
            Property = TemplatedControl.ForegroundProperty, Value = new DynamicResourceExtension("SecondaryText")
        });
        theme.Add(new Setter
        {
            Property = TemplatedControl.BorderThicknessProperty, Value = new Thickness(1, 1, 1, 1)
        });
        theme.Add(new Setter
        {
            Property = TemplatedControl.CornerRadiusProperty, Value = new CornerRadius(4, 4, 4, 4)
        });
        theme.Add(new Setter
        {
            Property = TemplatedControl.PaddingProperty, Value = new Thickness(6, 0, 6, 0)
        });
        // The fixed height and zero vertical padding keep every chip one line tall whatever its
        // label, with the content centred by the alignment setter below.
        theme.Add(new Setter {Property = Layoutable.HeightProperty, Value = 20d});
        // The right and bottom margins space the chips out both along a row and between the rows
        // of the wrap panel.
        theme.Add(new Setter
        {
            Property = Layoutable.MarginProperty, Value = new Thickness(0, 0, 4, 4)
        });
        theme.Add(new Setter {Property = TemplatedControl.FontSizeProperty, Value = 11d});
        theme.Add(new Setter
        {
            Property = InputElement.CursorProperty, Value = new Cursor(StandardCursorType.Hand)
        });
        theme.Add(new Setter
        {
            Property = ContentControl.VerticalContentAlignmentProperty, Value = VerticalAlignment.Center
        });
        theme.Add(new Setter
        {
            Property = TemplatedControl.TemplateProperty,
            Value = new FuncControlTemplate<ToggleButton>((_, scope) => CreateFeedChipContent(scope))
        });

        var pointerOver = new Style(x => x.Nesting().Class(":pointerover"));
        pointerOver.Add(new Setter
        {
            Property = TemplatedControl.BackgroundProperty, Value = new DynamicResourceExtension("FrameActionHoverBrush")
        });
        pointerOver.Add(new Setter
        {
            Property = TemplatedControl.ForegroundProperty,
            Value = new ImmutableSolidColorBrush(uint.MaxValue)
        });
        theme.Add(pointerOver);

        var isChecked = new Style(x => x.Nesting().Class(":checked"));
        isChecked.Add(new Setter
        {
            Property = TemplatedControl.BackgroundProperty, Value = new DynamicResourceExtension("NewsFeedChipBrush")
        });
        isChecked.Add(new Setter
        {
            Property = TemplatedControl.BorderBrushProperty, Value = new DynamicResourceExtension("NewsFeedChipStrokeBrush")
        });
        isChecked.Add(new Setter
        {
            Property = TemplatedControl.ForegroundProperty, Value = new DynamicResourceExtension("NewsFeedChipTextBrush")
        });
        theme.Add(isChecked);

        // Without this combined style, a checked chip under the pointer would get the plain hover
        // background, because that style matches too.
        var checkedPointerOver = new Style(x => x.Nesting().Class(":checked").Class(":pointerover"));
        checkedPointerOver.Add(new Setter
        {
            Property = TemplatedControl.BackgroundProperty, Value = new DynamicResourceExtension("NewsFeedChipHoverBrush")
        });
        theme.Add(checkedPointerOver);

        // Added after the plain checked style so its three setters override it for chips that
        // carry the "ibkr" class.
        var brokerChecked = new Style(x => x.Nesting().Class("ibkr").Class(":checked"));
        brokerChecked.Add(new Setter
        {
            Property = TemplatedControl.BackgroundProperty, Value = new DynamicResourceExtension("NewsIbkrChipBrush")
        });
        brokerChecked.Add(new Setter
        {
            Property = TemplatedControl.BorderBrushProperty, Value = new DynamicResourceExtension("NewsIbkrChipStrokeBrush")
        });
        brokerChecked.Add(new Setter
        {
            Property = TemplatedControl.ForegroundProperty, Value = new DynamicResourceExtension("NewsIbkrChipTextBrush")
        });
        theme.Add(brokerChecked);

        var brokerCheckedPointerOver = new Style(x => x.Nesting().Class("ibkr").Class(":checked").Class(":pointerover"));
        brokerCheckedPointerOver.Add(new Setter
        {
            Property = TemplatedControl.BackgroundProperty, Value = new DynamicResourceExtension("NewsIbkrChipHoverBrush")
        });
        theme.Add(brokerCheckedPointerOver);

        // Pressed and dimmed both set opacity. Dimmed comes later, so a dimmed chip that is
        // pressed stays at 0.4, not 0.75.
        var pressed = new Style(x => x.Nesting().Class(":pressed"));
        pressed.Add(new Setter {Property = Visual.OpacityProperty, Value = 0.75d});
        theme.Add(pressed);

        var dimmed = new Style(x => x.Nesting().Class("dimmed"));
        dimmed.Add(new Setter {Property = Visual.OpacityProperty, Value = 0.4d});
        theme.Add(dimmed);

        // Only the border changes here. Added last, it replaces the stroke even on a checked or
        // broker chip, while background and text keep their checked colours.
        var problem = new Style(x => x.Nesting().Class("problem"));
        problem.Add(new Setter
        {
            Property = TemplatedControl.BorderBrushProperty, Value = new DynamicResourceExtension("NegativeBrush")
        });
        theme.Add(problem);

        return theme;
    }

    /// <summary>
    /// The presenter draws the background and border itself, so no separate Border is needed. Each
    /// TemplateBinding forwards one property from the templated chip, so anything a theme style
    /// sets on the chip shows up on the presenter.
    /// </summary>
    private static Control CreateFeedChipContent(INameScope scope)
    {
        var presenter = new ContentPresenter { Name = "PART_ContentPresenter" };
        // The presenter is registered under this part name so the templated control can find it in
        // the template's name scope.
        scope.Register("PART_ContentPresenter", presenter);
        presenter.Bind(ContentPresenter.BackgroundProperty, new TemplateBinding(TemplatedControl.BackgroundProperty));
        presenter.Bind(ContentPresenter.BorderBrushProperty, new TemplateBinding(TemplatedControl.BorderBrushProperty));
        presenter.Bind(ContentPresenter.BorderThicknessProperty, new TemplateBinding(TemplatedControl.BorderThicknessProperty));
        presenter.Bind(ContentPresenter.CornerRadiusProperty, new TemplateBinding(TemplatedControl.CornerRadiusProperty));
        presenter.Bind(ContentPresenter.PaddingProperty, new TemplateBinding(TemplatedControl.PaddingProperty));
        presenter.Bind(ContentPresenter.ForegroundProperty, new TemplateBinding(TemplatedControl.ForegroundProperty));
        presenter.Bind(ContentPresenter.ContentProperty, new TemplateBinding(ContentControl.ContentProperty));
        presenter.Bind(ContentPresenter.ContentTemplateProperty, new TemplateBinding(ContentControl.ContentTemplateProperty));
        presenter.Bind(ContentPresenter.VerticalContentAlignmentProperty, new TemplateBinding(ContentControl.VerticalContentAlignmentProperty));
        return presenter;
    }

    private static Panel CreateFeedChipsPanel()
    {
        // A wrap panel lets the chips flow onto new lines when the row runs out of width, instead
        // of clipping or stretching them.
        return new WrapPanel();
    }

    /// <summary>
    /// Every binding here uses a path on the data context. The view therefore only shows data once
    /// it is placed inside an item whose context has these properties.
    /// </summary>
    private static Control CreateProviderChipView(NewsProviderChip chip, INameScope scope)
    {
        var panel = new StackPanel { Orientation = Orientation.Horizontal };
        // Binding visibility on the outer panel hides the divider and the chip together when the
        // source is off.
        panel.Bind(Visual.IsVisibleProperty, new Binding("IsSourceOn"));
        var divider = new Border();
        divider.Classes.Add("chipDivider");
        // The divider shows only on the chip that begins a new group, marking the break between
        // groups within the flowing row.
        divider.Bind(Visual.IsVisibleProperty, new Binding("StartsGroup"));
        panel.Children.Add(divider);
        var toggle = new ToggleButton();
        toggle.Bind(StyledElement.ThemeProperty, new DynamicResourceExtension("NewsChip"));
        toggle.Bind(ContentControl.ContentProperty, new Binding("Label"));
        toggle.Bind(ToggleButton.IsCheckedProperty, new Binding("IsSelected"));
        toggle.Bind(ToolTip.TipProperty, new Binding("Tip"));
        // Each BindClass adds or removes one style class as its flag changes, which is what
        // switches on the theme's nested "ibkr", "dimmed" and "problem" styles.
        toggle.BindClass("ibkr", new Binding("IsIbkr"), null);
        toggle.BindClass("dimmed", new Binding("IsDimmed"), null);
        toggle.BindClass("problem", new Binding("HasProblem"), null);
        panel.Children.Add(toggle);
        return panel;
    }
}
