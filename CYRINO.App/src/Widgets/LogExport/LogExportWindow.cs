/*
 * Shows a view model's masked log text and lets the user copy it to the clipboard or save a zip
 * through a save dialog. Open resolves the view model from the service container, shows the
 * window, then starts loading without waiting, so the buttons can be clicked before any text
 * exists.
 */
using System;
using Avalonia.Controls;
using Avalonia.Input.Platform;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using CYRINO.App.Controls;
using Microsoft.Extensions.DependencyInjection;

namespace CYRINO.App.Widgets.LogExport;

/// <summary>
/// The masked log tail window: the settings summary, the end of the newest log files with
/// account ids / amounts / secrets masked, and buttons to copy it or save full zips.
/// </summary>
public partial class LogExportWindow : AppWindow
{
  private static readonly FilePickerFileType ZipFileType = new("Zip archive")
  {
    Patterns = new[] { "*.zip" },
    MimeTypes = new[] { "application/zip" },
    AppleUniformTypeIdentifiers = new[] { "public.zip-archive" }
  };

  public LogExportWindow()
  {
    InitializeComponent();
  }

  private LogExportViewModel ViewModel => DataContext as LogExportViewModel;

  public static LogExportWindow Open(Window owner)
  {
    var vm = Program.Services.GetRequiredService<LogExportViewModel>();
    var window = new LogExportWindow { DataContext = vm };
    window.Show(owner);
    // Loading is started but not awaited, so Open returns at once.
    _ = vm.LoadAsync();
    return window;
  }

  private async void OnCopyClick(object sender, RoutedEventArgs e)
  {
    var vm = ViewModel;
    // This check covers both a missing view model and text that is not loaded yet or is empty.
    if (vm is not { HasText: true })
      return;
    var clipboard = Clipboard;
    if (clipboard == null)
      return;
    await clipboard.SetTextAsync(vm.Text);
    vm.OnCopied();
  }

  private async void OnSaveClick(object sender, RoutedEventArgs e)
  {
    var vm = ViewModel;
    if (vm == null)
      return;

    var file = await this.StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
    {
      Title = "Export logs",
      SuggestedFileName = vm.GetExportFileName(),
      DefaultExtension = ".zip".TrimStart('.'),
      FileTypeChoices = new[] { ZipFileType },
      ShowOverwritePrompt = true
    });
    if (file == null)
      return;

    using (file)
    {
      // The view model gets a stream factory, so it decides when the file opens, and the file is
      // disposed only after SaveAsync finishes.
      await vm.SaveAsync(async () =>
      {
        var stream = await file.OpenWriteAsync();
        // Truncating a seekable stream stops a shorter export from leaving old bytes at the end of
        // an overwritten file.
        if (stream.CanSeek)
          stream.SetLength(0);
        return stream;
      }, file.Name);
    }
  }

  private void OnCloseClick(object sender, RoutedEventArgs e) => Close();
}
