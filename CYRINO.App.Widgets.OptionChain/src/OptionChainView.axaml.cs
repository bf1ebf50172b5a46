/*
 * Code-behind for the option chain view. The constructor installs cell templates on fixed grid
 * columns and wires the expiration strip's wheel, arrow-button and arrow-visibility handling, plus
 * the column menu. When the data context changes, it moves the Recentered and
 * ColumnVisibilityChanged subscriptions to the new view model. Column visibility is read from the
 * view model, and menu toggles write back through SetColumnShown.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Input;
using Avalonia.VisualTree;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;

namespace CYRINO.App.Widgets.OptionChain;

public partial class OptionChainView : UserControl
{
  /// <summary>
  /// Pixels scrolled per unit of wheel delta, so a delta of 1 moves 60 px.
  /// </summary>
  private const double WheelStep = 60.0;   // ~ one column per click
  /// <summary>
  /// With a 500 px viewport an arrow click moves 400 px, leaving 100 px of the previous view on
  /// screen.
  /// </summary>
  private const double ArrowPage = 0.8;    // fraction of viewport per arrow click
  /// <summary>
  /// Kept so the previous view model's events can be unsubscribed when the data context changes.
  /// </summary>
  private OptionChainViewModel? _viewModel;

  public OptionChainView()
  {
    this.InitializeComponent();
    // The column indexes below must match the grid's column order in markup, and each of those
    // columns must be a DataGridTemplateColumn or the cast throws.
    ExpirationTabs.ItemTemplate = CreateExpiryTabTemplate();
    ((DataGridTemplateColumn)StrikesGrid.Columns[2]).CellTemplate = CreateSellCallTemplate();
    ((DataGridTemplateColumn)StrikesGrid.Columns[3]).CellTemplate = CreateBuyCallTemplate();
    ((DataGridTemplateColumn)StrikesGrid.Columns[6]).CellTemplate = PutCellTemplates.QuickBuy;
    ((DataGridTemplateColumn)StrikesGrid.Columns[7]).CellTemplate = PutCellTemplates.Last;
    ((DataGridTemplateColumn)StrikesGrid.Columns[8]).CellTemplate = PutCellTemplates.Volume;
    ExpirationScroll.ScrollChanged += (_, _) => UpdateArrows();
    // Tunnel routing gives this handler the wheel event before the strip's descendants see it.
    ExpirationScroll.AddHandler(PointerWheelChangedEvent, OnWheel, RoutingStrategies.Tunnel);
    ScrollLeftButton.Click += (_, _) => ScrollBy(-ExpirationScroll.Viewport.Width * ArrowPage);
    ScrollRightButton.Click += (_, _) => ScrollBy(ExpirationScroll.Viewport.Width * ArrowPage);
    ColumnsButton.Click += (_, _) => OpenColumnMenu(ColumnsButton);
    StrikesGrid.ContextRequested += OnGridContextRequested;
  }

  protected override void OnDataContextChanged(EventArgs e)
  {
    base.OnDataContextChanged(e);
    // Detaching first stops a replaced view model from still driving this view and keeping it
    // referenced.
    if (_viewModel != null)
    {
      _viewModel.Recentered -= OnRecentered;
      _viewModel.ColumnVisibilityChanged -= ApplyColumnVisibility;
    }
    _viewModel = this.DataContext as OptionChainViewModel;
    if (_viewModel != null)
    {
      _viewModel.Recentered += OnRecentered;
      _viewModel.ColumnVisibilityChanged += ApplyColumnVisibility;
    }
    // Runs right away so the grid matches the new view model without waiting for an event; it does
    // nothing when the context is not an OptionChainViewModel.
    ApplyColumnVisibility();
  }

  private void ApplyColumnVisibility()
  {
    var vm = _viewModel;
    if (vm == null)
      return;
    foreach (var column in StrikesGrid.Columns)
    {
      // Columns without an OptionQuoteColumn tag, such as strike, keep their visibility.
      if (column.Tag is OptionQuoteColumn quote)
        column.IsVisible = vm.IsColumnShown(quote);
    }
  }

  private void OnGridContextRequested(object? sender, ContextRequestedEventArgs e)
  {
    // Only respond to right-clicks on the column headers.
    if (e.Source is not Visual source)
      return;
    // Passing true includes the source itself in the search.
    var header = source.FindAncestorOfType<DataGridColumnHeader>(true);
    if (header == null)
      return;
    e.Handled = true;
    OpenColumnMenu(header, showAtPointer: true);
  }

  private void OpenColumnMenu(Control target, bool showAtPointer = false)
  {
    var vm = _viewModel;
    if (vm == null)
      return;
    // A fresh flyout on each open makes the check marks reflect the current view model.
    var menu = new MenuFlyout();
    var items = menu.Items;
    var strikeItem = new MenuItem
    {
      Header = "Strike",
      ToggleType = MenuItemToggleType.CheckBox,
      IsChecked = true,
      IsEnabled = false  // the strike column is always on
    };
    items.Add(strikeItem);
    foreach (var column in OptionChainHelpers.QuoteColumns)
    {
      var shown = vm.IsColumnShown(column);
      var item = new MenuItem
      {
        Header = $"{OptionChainHelpers.GetColumnName(column)} (calls and puts)",
        ToggleType = MenuItemToggleType.CheckBox,
        IsChecked = shown
      };
      // Uses the state captured when the menu was built and sets its inverse.
      item.Click += (_, _) => vm.SetColumnShown(column, !shown);
      menu.Items.Add(item);
    }
    menu.ShowAt(target, showAtPointer);
  }

  private void OnRecentered(OptionRowViewModel atm)
  {
    // A null column scrolls only vertically, bringing the at-the-money row into view.
    StrikesGrid.ScrollIntoView(atm, null);
  }

  private void OnWheel(object? sender, PointerWheelEventArgs e)
  {
    // Horizontal wheel motion is used when present, otherwise vertical motion
    // scrolls the chain horizontally.
    var delta = e.Delta.X != 0 ? e.Delta.X : e.Delta.Y;
    // Negated so a wheel delta of -1 (scroll down) moves the offset 60 px to the right.
    ScrollBy(-delta * WheelStep);
    e.Handled = true;
  }

  /// <summary>Scroll the expiration viewport by the given number of pixels.</summary>
  private void ScrollBy(double pixels)
  {
    var viewport = ExpirationScroll.Viewport.Width;
    // With extent 1000 and viewport 400, max is 600, so an offset of 580 plus 60 clamps to 600.
    // Content narrower than the viewport gives max 0.
    var max = Math.Max(0, ExpirationScroll.Extent.Width - viewport);
    ExpirationScroll.Offset = ExpirationScroll.Offset.WithX(
      Math.Clamp(ExpirationScroll.Offset.X + pixels, 0, max));
  }

  /// <summary>Show each arrow only while the expiration viewport can scroll that way.</summary>
  private void UpdateArrows()
  {
    var max = ExpirationScroll.Extent.Width - ExpirationScroll.Viewport.Width;
    // The 1 px margin hides an arrow when a fractional offset sits at the end.
    ScrollLeftButton.IsVisible = ExpirationScroll.Offset.X > 1;
    ScrollRightButton.IsVisible = ExpirationScroll.Offset.X < max - 1;
  }
}
