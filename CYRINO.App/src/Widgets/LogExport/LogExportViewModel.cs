using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CYRINO.App.Helpers;
using CYRINO.App.ViewModels;
using CYRINO.Contracts.Interfaces.IManagers;
using Microsoft.Extensions.Logging;

namespace CYRINO.App.Widgets.LogExport;

/// <summary>
/// Gathers the persisted client logs for the log export flow. The file dialog is opened by the
/// view; this model writes the archive to the stream it is given.
/// </summary>
public partial class LogExportViewModel : ViewModelBase
{
    private readonly ILogExportManager _logExportManager;
    private readonly ILogger<LogExportViewModel> _logger;

    public LogExportViewModel(ILogExportManager logExportManager, ILogger<LogExportViewModel> logger)
    {
        _logExportManager = logExportManager;
        _logger = logger;
    }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasText))]
    private string _text = string.Empty;

    /// <summary>True when there is anything to copy or save.</summary>
    public bool HasText => Text.Length > 0;

    [ObservableProperty]
    private bool _isLoading;

    [ObservableProperty]
    private string? _statusText;

    [ObservableProperty]
    private bool _isError;

    /// <summary>Read the persisted logs and present them.</summary>
    public async Task LoadAsync()
    {
        IsLoading = true;
        SetStatus("Reading the logs…", isError: false);
        try
        {
            // On failure the previous Text stays, so whatever was already shown can still be
            // copied or saved.
            Text = await _logExportManager.GetExportTextAsync(CancellationToken.None);
            SetStatus(null, isError: false);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Reading the logs failed");
            // Leaves IsError set until the next load, save or copy replaces the status.
            SetStatus("The logs could not be read: " + ErrorMessageHelpers.ToUserMessage(ex), isError: true);
        }
        finally
        {
            IsLoading = false;
        }
    }

    public string GetExportFileName() => _logExportManager.GetExportFileName();

    /// <summary>
    /// Open the destination stream and write the archive to it. The stream is disposed here after
    /// the archive has been written, including on the export's own failure.
    /// </summary>
    public async Task<bool> SaveAsync(Func<Task<Stream?>> openDestination, string fileName)
    {
        try
        {
            // A null result, such as a cancelled dialog, is handed on to the export as it is;
            // await using skips disposing a null.
            await using var destination = await openDestination();

            // CancellationToken.None means a started export runs to the end or fails; nothing here
            // can stop it.
            await _logExportManager.ExportAsync(destination, CancellationToken.None);
            SetStatus($"Saved to {fileName}.", isError: false);
            return true;
        }
        catch (Exception ex)
        {
            // Every failure, including one from opening the destination, ends up here; the caller
            // only sees false and the status text.
            _logger.LogWarning(ex, "Log export failed");
            SetStatus("The logs could not be saved: " + ErrorMessageHelpers.ToUserMessage(ex), isError: true);
            return false;
        }
    }

    public void OnCopied() => SetStatus("Copied to the clipboard.", isError: false);

    private void SetStatus(string? text, bool isError)
    {
        StatusText = text;
        IsError = isError;
    }
}
