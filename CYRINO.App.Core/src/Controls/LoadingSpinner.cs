/*
 * Sets the :spinning pseudo-class only while the control is both in the visual tree and visible,
 * so styles keyed to it apply just then.
 */
namespace CYRINO.App.Controls;


using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Markup.Xaml;
using Avalonia.VisualTree;

public partial class LoadingSpinner : UserControl
{
  public static readonly StyledProperty<string?> TextProperty =
    AvaloniaProperty.Register<LoadingSpinner, string?>(
      nameof(Text), defaultBindingMode: Avalonia.Data.BindingMode.OneWay);

  /// <summary>
  /// Kept because IsVisible does not track whether the control is in the visual tree.
  /// </summary>
  private bool _isAttached;

  public LoadingSpinner()
    => InitializeComponent();

  public string? Text
  {
    get => GetValue(TextProperty);
    set => SetValue(TextProperty, value);
  }


  protected override void OnAttachedToVisualTree(VisualTreeAttachmentEventArgs e)
  {
    base.OnAttachedToVisualTree(e);

    _isAttached = true;
    UpdateSpinning();
  }


  protected override void OnDetachedFromVisualTree(VisualTreeAttachmentEventArgs e)
  {
    base.OnDetachedFromVisualTree(e);

    _isAttached = false;
    UpdateSpinning();
  }


  protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
  {
    base.OnPropertyChanged(change);

    // Attachment changes arrive through the tree hooks, so only visibility is watched here.
    if (change.Property == IsVisibleProperty)
      UpdateSpinning();
  }


  /// <summary>
  /// Attached but hidden yields false, removing :spinning until IsVisible turns true.
  /// </summary>
  private void UpdateSpinning()
    => PseudoClasses.Set(":spinning", _isAttached && IsVisible);
}
