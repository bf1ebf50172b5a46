using System;
using System.IO;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using CYRINO.Contracts.Enums;


namespace CYRINO.App.Widgets.Chart;

/// <summary>
/// The chart widget's view: context menu wiring, saved chart templates and
/// the indicator picker (list + search text box + scripts-folder shortcut).
/// </summary>
public partial class ChartView : UserControl
{
  private static readonly FilePickerFileType TemplateFileType = new(
    "Chart templates")
  {
    Patterns = ["*.json"],
    MimeTypes = ["application/json"],
    AppleUniformTypeIdentifiers = ["public.json"]
  };

  public ChartView()
  {
    InitializeComponent();
    WireView();

    // Hide the Ctrl-held ruler whenever the widget doesn't have keyboard
    // focus, so it can't stay stuck on after Ctrl is released elsewhere.
    this.PropertyChanged += (_, e) =>
    {
      if (e.Property == InputElement.IsKeyboardFocusWithinProperty &&
          !IsKeyboardFocusWithin)
      {
        Chart.ClearRuler();
      }
    };

    // Keep the chart's chrome clear of the quick-trade buttons: legends
    // start just below the bottom row so they never overlap it.
    QuickTradePanel.PropertyChanged += (_, e) =>
    {
      if (e.Property == BoundsProperty || e.Property == IsVisibleProperty)
      {
        // The 4 adds a gap below the panel; a 28-pixel-high panel puts legends at 32, and a hidden
        // panel gives no inset.
        Chart.LegendInset = QuickTradePanel.IsVisible
          ? QuickTradePanel.Bounds.Height + 4
          : 0;
      }
    };

    Chart.AlertMoved += (id, price) => ViewModel?.MoveAlert(id, price);
    Chart.AlertRemoved += id => ViewModel?.RemoveAlert(id);
    Chart.AlertPlaced += price => ViewModel?.PlaceAlert(price);
    Chart.OrderMoved += (id, price) => ViewModel?.RequestOrderMove(id, price);
    Chart.OrderEditRequested += id => ViewModel?.EditOrder(id);
    Chart.OlderBarsNeeded += () => ViewModel?.LoadOlderBars();
    Chart.VisibleBarsChanged += (from, to) => ViewModel?.ShowFootprintBars(
      from,
      to);
    Chart.DrawingEdited += (id, points) => ViewModel?.UpdateDrawing(
      id,
      points);

    DataContextChanged += (_, _) => OnViewModelChanged();
    // These controls are required by the layout; the null-forgiving lookups throw at construction
    // if one is missing.
    var menu = this.FindControl<ContextMenu>("ChartMenu")!;
    // Each fill runs on every opening so the menu reflects the clicked point's alert, drawing and
    // order at that moment.
    menu.Opening += (_, _) => FillApplyTemplateMenu();
    menu.Opening += (_, _) => FillAlertMenu();
    menu.Opening += (_, _) => FillDrawingMenu();
    menu.Opening += (_, _) => FillOrderMenu();
    this.FindControl<MenuItem>("EditOrderMenuItem")!.Click += (_, _) =>
    {
      // Edit is a no-op when the menu was not opened over an order line.
      if (_menuOrderLineId is not null)
        ViewModel?.EditOrder(_menuOrderLineId);
    };
    this.FindControl<MenuItem>("BuyMenuItem")!.Click +=
      (_, _) => ViewModel?.OpenClickOrder(OrderAction.Buy, _menuOrderPrice);
    this.FindControl<MenuItem>("SellMenuItem")!.Click +=
      (_, _) => ViewModel?.OpenClickOrder(OrderAction.Sell, _menuOrderPrice);
    this.FindControl<MenuItem>("DuplicateDrawingMenuItem")!.Click +=
      (_, _) => DuplicateDrawing();
    this.FindControl<MenuItem>("PasteDrawingMenuItem")!.Click +=
      (_, _) => PasteDrawing();
    DuplicateDrawingButton.Click +=
      (_, _) => DuplicateDrawing();
    this.FindControl<MenuItem>("AddAlertMenuItem")!.Click +=
      (_, _) => ViewModel?.AddAlert(_menuAlertPrice);
    this.FindControl<MenuItem>("RemoveAlertMenuItem")!.Click +=
      (_, _) => { if (_menuAlert is not null) ViewModel?.RemoveAlert(_menuAlert.Id); };
    this.FindControl<MenuItem>("ManageIndicatorsMenuItem")!.Click +=
      (_, _) => ShowAtPointer(IndicatorsFlyout);
    this.FindControl<MenuItem>("ManageTemplatesMenuItem")!.Click +=
      (_, _) => ShowAtPointer(TemplatesFlyout);

    // Picking lives in the flyout opening (refill each time), the text
    // box, and the scripts-folder shortcut.
    IndicatorsFlyout.Opened += (_, _) => OnIndicatorsOpening();
    ScriptsFolderButton.Click += (_, _) => OpenScriptsFolderAsync();

    // Templates (saved named chart setups).
    TemplatesFlyout.Opened += (_, _) => OnTemplatesOpening();
    ImportTemplatesButton.Click += (_, _) => ImportTemplatesAsync();
    ExportAllTemplatesButton.Click += (_, _) => ExportTemplatesAsync(null);
    TemplateNameBox.KeyDown += OnTemplateNameKeyDown;
  }

  private void OnTemplateNameKeyDown(object? sender, KeyEventArgs e)
  {
    // Without a view model the key is left unhandled, so Enter keeps its default behaviour in the
    // box.
    if (e.Key != Key.Enter || ViewModel is not { } vm)
      return;

    e.Handled = true;
    vm.SaveTemplate();
  }

  // Focus and select a rename box as soon as it shows so it can be typed
  // into.
  private void OnRenameBoxPropertyChanged(object? sender, AvaloniaPropertyChangedEventArgs e)
  {
    if (e.Property != IsVisibleProperty ||
        sender is not TextBox { IsVisible: true } box)
      return;

    // Focusing while the box is just turning visible would be lost before layout; posting at
    // Loaded priority runs it after the box can take focus.
    Dispatcher.UIThread.Post(
      () =>
      {
        box.Focus();
        box.SelectAll();
      },
      DispatcherPriority.Loaded);
  }

  // The inline rename box in the template list: Enter renames, Escape
  // cancels. The edit state lives on the item view model, not in the box,
  // so the lost-focus handler below can commit what was typed even though
  // clicking another control moved focus before the template list could
  // react.
  private void OnRenameBoxKeyDown(object? sender, KeyEventArgs e)
  {
    if (sender is not TextBox { DataContext: ChartTemplateItemViewModel item })
      return;

    switch (e.Key)
    {
      case Key.Enter:
        item.Owner.CommitRenameTemplateCommand.Execute(item);
        e.Handled = true;
        break;
      case Key.Escape:
        item.Owner.CancelRenameTemplateCommand.Execute(item);
        e.Handled = true;
        break;
    }
  }

  private void OnRenameBoxLostFocus(object? sender, RoutedEventArgs e)
  {
    // Losing focus commits rather than cancels, so a click elsewhere keeps what was typed; Escape
    // is the only way to discard.
    if (sender is TextBox { DataContext: ChartTemplateItemViewModel item })
      item.Owner.CommitRenameTemplateCommand.Execute(item);
  }

  private void OnExportTemplateClick(object? sender, RoutedEventArgs e)
  {
    if (sender is Control { DataContext: ChartTemplateItemViewModel item })
      ExportTemplatesAsync(item.Id);
  }

  // One file per export — a single template when id is given, every one
  // otherwise. The file name comes from ChartViewModel.GetTemplateFileName.
  private async Task ExportTemplatesAsync(string? id)
  {
    TemplatesFlyout.Hide();

    if (ViewModel is not { } viewModel ||
        TopLevel.GetTopLevel(this)?.StorageProvider is not { } storage)
      return;

    var file = await storage.SaveFilePickerAsync(new FilePickerSaveOptions
    {
      Title = id is null ? "Export chart templates" : "Export chart template",
      SuggestedFileName = viewModel.GetTemplateFileName(id),
      DefaultExtension = ".json".TrimStart('.'),
      FileTypeChoices = [TemplateFileType],
      ShowOverwritePrompt = true
    });
    if (file is null)
      return;

    // Export closes the flyout's popup; reopen so the result sits in the
    // status text rather than behind a vanished list. Opening clears that text,
    // so it comes before the result.
    ReopenTemplates();

    try
    {
      var json = viewModel.ExportTemplates(id);
      await using (var stream = await file.OpenWriteAsync())
      {
        // A save picker may hand back an existing file; truncating first keeps a shorter export
        // from leaving the old file's tail after the new JSON.
        if (stream.CanSeek)
          stream.SetLength(0);

        // Close explicitly so the flush failures turn onto the same path as
        // the write failures below.
        var writer = new StreamWriter(stream);
        await using (writer)
          await writer.WriteAsync(json);
      }
      // The count reported is every template for a full export and one for a single export; a
      // failure reports zero together with the exception.
      viewModel.OnTemplatesExported(file.Name, id is null ? viewModel.Templates.Count : 1);
    }
    catch (Exception e)
    {
      viewModel.OnTemplatesExported(file.Name, 0, e);
    }
    finally
    {
      // The storage file is released on success and on failure alike, but only after the picker
      // returned a file.
      file.Dispose();
    }
  }

  private async Task ImportTemplatesAsync()
  {
    TemplatesFlyout.Hide();

    if (ViewModel is not { } viewModel ||
        TopLevel.GetTopLevel(this)?.StorageProvider is not { } storage)
      return;

    var files = await storage.OpenFilePickerAsync(new FilePickerOpenOptions
    {
      Title = "Import chart templates",
      AllowMultiple = false,
      FileTypeFilter = [TemplateFileType, FilePickerFileTypes.All]
    });
    // Only a single picked file proceeds; a cancelled picker gives an empty list and returns
    // without reopening the flyout.
    if (files is not [var file])
      return;

    // Import closes the flyout's popup; reopen so the imported template
    // shows its placement (selected at the top, or left unplaced). Opening
    // clears the status text, so it comes before the result.
    ReopenTemplates();

    try
    {
      // One read, sized from the size cap.
      char[] buffer = new char[2 * 1024 * 1024 + 1];
      int read;
      await using (var stream = await file.OpenReadAsync())
      using (var reader = new StreamReader(stream))
        read = await reader.ReadBlockAsync(buffer, 0, buffer.Length);

      viewModel.ImportTemplates(new string(buffer, 0, read));
    }
    catch (Exception e) when (e is IOException or UnauthorizedAccessException)
    {
      viewModel.ShowTemplateError(e.Message, e);
    }
    finally
    {
      file.Dispose();
    }
  }

  private void OnIndicatorsOpening()
  {
    // Rebuild the COMPLETE list first: while the search was filtered,
    // choices held only matches, so reopening after a click filtered
    // the chart would show a near-empty list until the user edited the
    // search to force this refresh.
    ViewModel?.RefreshChartIndicators();
    ViewModel?.RefreshIndicatorChoices();
    Dispatcher.UIThread.Post(
      () =>
      {
        IndicatorSearchBox.Focus();
        IndicatorSearchBox.SelectAll();
      },
      DispatcherPriority.Loaded);
  }

  private void OnIndicatorPicked(object? sender, RoutedEventArgs e)
  {
    if ((sender as Control)?.DataContext is IndicatorChoiceItem item)
      AddIndicator(item);
  }

  private void OnIndicatorRemoveClick(object? sender, RoutedEventArgs e)
  {
    if ((sender as Control)?.DataContext is ChartIndicatorItem item)
      ViewModel?.RemoveIndicator(item.InstanceId);
  }

  private void OnIndicatorSearchKeyDown(object? sender, KeyEventArgs e)
  {
    // Enter adds the first current choice, so it picks the top match of a filtered search; with no
    // choices Enter does nothing.
    if (e.Key != Key.Enter ||
        ViewModel?.IndicatorChoices is not [var first, ..])
      return;
    e.Handled = true;
    AddIndicator(first);
  }

  private void AddIndicator(IndicatorChoiceItem item)
  {
    // The flyout is hidden before adding so the picker never stays open over the changed chart.
    IndicatorsFlyout.Hide();
    ViewModel?.AddIndicator(item.Id);
  }

  private async Task OpenScriptsFolderAsync()
  {
    IndicatorsFlyout.Hide();
    if (ViewModel == null ||
        TopLevel.GetTopLevel(this)?.Launcher is not { } launcher)
      return;

    var directory = new DirectoryInfo(ViewModel.IndicatorScriptsDirectory);
    // Create succeeds when the folder already exists, so the launcher always gets a directory that
    // is present.
    directory.Create();
    await launcher.LaunchDirectoryInfoAsync(directory);
  }
}
