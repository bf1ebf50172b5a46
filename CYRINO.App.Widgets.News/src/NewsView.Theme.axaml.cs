/*
 * Supplies the News view's look from code: factory methods for its solid brushes and icon
 * geometries, and a ControlTheme for flat buttons. Each method builds a new object on every call,
 * so callers never share an instance. The theme sets base values on the button, then adds nested
 * pseudo-class styles that override them by state. A template made of a single ContentPresenter
 * shows those values through template bindings.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Markup.Xaml.Styling;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Styling;

namespace CYRINO.App.Widgets.News;

public partial class NewsView : UserControl
{
	/// <summary>
	/// Color.FromUInt32 reads the value as ARGB, with alpha in the top byte. The brush is a mutable
	/// SolidColorBrush, and every call returns a new one, so changing one caller's brush leaves the
	/// others unchanged.
	/// </summary>
	internal static IBrush CreateBackgroundBrush() => new SolidColorBrush { Color = Color.FromUInt32(0xFF15181D) };

	/// <summary>
	/// The three gold brushes share the same low 24 bits and differ only in alpha: 0x26, then 0x40
	/// for medium, then 0x70 for strong. The indigo set follows the same pattern.
	/// </summary>
	internal static IBrush CreateGoldSubtleBrush() => new SolidColorBrush { Color = Color.FromUInt32(0x26B8973A) };

	internal static IBrush CreateGoldMediumBrush() => new SolidColorBrush { Color = Color.FromUInt32(0x40B8973A) };

	internal static IBrush CreateGoldStrongBrush() => new SolidColorBrush { Color = Color.FromUInt32(0x70B8973A) };

	internal static IBrush CreateGoldTextBrush() => new SolidColorBrush { Color = Color.FromUInt32(0xFFE0C77E) };

	internal static IBrush CreateIndigoSubtleBrush() => new SolidColorBrush { Color = Color.FromUInt32(0x2E5C6BC0) };

	internal static IBrush CreateIndigoMediumBrush() => new SolidColorBrush { Color = Color.FromUInt32(0x4A5C6BC0) };

	internal static IBrush CreateIndigoStrongBrush() => new SolidColorBrush { Color = Color.FromUInt32(0x805C6BC0) };

	internal static IBrush CreateIndigoTextBrush() => new SolidColorBrush { Color = Color.FromUInt32(0xFFB3BCF0) };

	internal static IBrush CreateSkySubtleBrush() => new SolidColorBrush { Color = Color.FromUInt32(0x2229B6F6) };

	internal static IBrush CreateSkyTextBrush() => new SolidColorBrush { Color = Color.FromUInt32(0xFF81D4FA) };

	/// <summary>
	/// StreamGeometry.Parse reads the path markup again on each call and returns a separate
	/// geometry.
	/// </summary>
	internal static Geometry CreateSearchIcon() => StreamGeometry.Parse(
		"M9.5,3A6.5,6.5 0 0,1 16,9.5C16,11.11 15.41,12.59 14.44,13.73L14.71,14H15.5L20.5,19L19,20.5L14,15.5V14.71L13.73,14.44C12.59,15.41 11.11,16 9.5,16A6.5,6.5 0 0,1 3,9.5A6.5,6.5 0 0,1 9.5,3M9.5,5C7,5 5,7 5,9.5C5,12 7,14 9.5,14C12,14 14,12 14,9.5C14,7 12,5 9.5,5Z");

	internal static Geometry CreateChevronRightIcon() => StreamGeometry.Parse(
		"M8.59,16.58L13.17,12L8.59,7.41L10,6L16,12L10,18L8.59,16.58Z");

	internal static Geometry CreateChevronLeftIcon() => StreamGeometry.Parse(
		"M15.41,16.58L10.83,12L15.41,7.41L14,6L8,12L14,18L15.41,16.58Z");

	internal static ControlTheme CreateFlatButtonTheme()
	{
		var theme = new ControlTheme(typeof(Button));
		// The alpha byte is zero, so the background is transparent but not null, which keeps the
		// whole padded area hit-testable for hover and clicks.
		theme.Setters.Add(new Setter(TemplatedControl.BackgroundProperty, new ImmutableSolidColorBrush(0x00FFFFFFu)));
		// Dynamic resources are looked up in the control's resource scope and update when that
		// resource changes, for example on a theme switch.
		theme.Setters.Add(new Setter(TemplatedControl.ForegroundProperty, new DynamicResourceExtension("SecondaryText")));
		theme.Setters.Add(new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(0, 0, 0, 0)));
		theme.Setters.Add(new Setter(TemplatedControl.CornerRadiusProperty, new CornerRadius(4, 4, 4, 4)));
		theme.Setters.Add(new Setter(TemplatedControl.PaddingProperty, new Thickness(10, 0, 10, 0)));
		// With a fixed height of 22, the content must fit within 22 pixels, because the padding
		// adds only horizontal space.
		theme.Setters.Add(new Setter(Layoutable.HeightProperty, 22d));
		theme.Setters.Add(new Setter(TemplatedControl.FontSizeProperty, 12d));
		theme.Setters.Add(new Setter(InputElement.CursorProperty, new Cursor(StandardCursorType.Hand)));
		theme.Setters.Add(new Setter(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center));
		theme.Setters.Add(new Setter(ContentControl.HorizontalContentAlignmentProperty, HorizontalAlignment.Center));
		theme.Setters.Add(new Setter(ContentControl.VerticalContentAlignmentProperty, VerticalAlignment.Center));
		// The template is a single ContentPresenter. Each template binding forwards a Button
		// property to it, so state styles that set Background or Foreground on the button show up
		// in the presenter. BorderBrush is never set here, so it comes from the button or stays
		// unset.
		theme.Setters.Add(new Setter(TemplatedControl.TemplateProperty, new FuncControlTemplate<Button>((button, scope) => new ContentPresenter
		{
			Name = "PART_ContentPresenter",
			[!ContentPresenter.BackgroundProperty] = new TemplateBinding(TemplatedControl.BackgroundProperty),
			[!ContentPresenter.BorderBrushProperty] = new TemplateBinding(TemplatedControl.BorderBrushProperty),
			[!ContentPresenter.BorderThicknessProperty] = new TemplateBinding(TemplatedControl.BorderThicknessProperty),
			[!ContentPresenter.CornerRadiusProperty] = new TemplateBinding(TemplatedControl.CornerRadiusProperty),
			[!ContentPresenter.PaddingProperty] = new TemplateBinding(TemplatedControl.PaddingProperty),
			[!ContentPresenter.ForegroundProperty] = new TemplateBinding(TemplatedControl.ForegroundProperty),
			[!ContentPresenter.ContentProperty] = new TemplateBinding(ContentControl.ContentProperty),
			[!ContentPresenter.ContentTemplateProperty] = new TemplateBinding(ContentControl.ContentTemplateProperty),
			[!ContentPresenter.HorizontalContentAlignmentProperty] = new TemplateBinding(ContentControl.HorizontalContentAlignmentProperty),
			[!ContentPresenter.VerticalContentAlignmentProperty] = new TemplateBinding(ContentControl.VerticalContentAlignmentProperty),
		}.RegisterInNameScope(scope))));

		// Nesting() matches the control that the theme is applied to. Nested styles take effect in
		// the order they are added, so a later style overrides an earlier one when both match.
		var pointerOver = new Style(x => x.Nesting().Class(":pointerover"));
		pointerOver.Setters.Add(new Setter(TemplatedControl.BackgroundProperty, new DynamicResourceExtension("FrameActionHoverBrush")));
		pointerOver.Setters.Add(new Setter(TemplatedControl.ForegroundProperty, new ImmutableSolidColorBrush(0xFFFFFFFFu)));
		theme.Children.Add(pointerOver);

		// This style comes after hover, so while the pointer is over a button and the button is
		// pressed, the PanelStroke background wins.
		var pressed = new Style(x => x.Nesting().Class(":pressed"));
		pressed.Setters.Add(new Setter(TemplatedControl.BackgroundProperty, new DynamicResourceExtension("PanelStroke")));
		theme.Children.Add(pressed);

		// The :checked pseudo-class is raised only by Button subclasses such as ToggleButton.
		// Because this style comes after pressed, a checked button that is pressed keeps the
		// accent background.
		var isChecked = new Style(x => x.Nesting().Class(":checked"));
		isChecked.Setters.Add(new Setter(TemplatedControl.BackgroundProperty, new DynamicResourceExtension("SystemAccentColor")));
		isChecked.Setters.Add(new Setter(TemplatedControl.ForegroundProperty, new ImmutableSolidColorBrush(0xFFFFFFFFu)));
		theme.Children.Add(isChecked);

		// This style matches only when both pseudo-classes are present. It overrides just the
		// background, and the white foreground still comes from the earlier styles.
		var checkedPointerOver = new Style(x => x.Nesting().Class(":checked").Class(":pointerover"));
		checkedPointerOver.Setters.Add(new Setter(TemplatedControl.BackgroundProperty, new DynamicResourceExtension("SystemAccentColorLight1")));
		theme.Children.Add(checkedPointerOver);

		// Disabled is added last, so it applies in every state: it dims the button and replaces
		// the hand cursor with an arrow.
		var disabled = new Style(x => x.Nesting().Class(":disabled"));
		disabled.Setters.Add(new Setter(Visual.OpacityProperty, 0.35));
		disabled.Setters.Add(new Setter(InputElement.CursorProperty, new Cursor(StandardCursorType.Arrow)));
		theme.Children.Add(disabled);

		return theme;
	}
}
