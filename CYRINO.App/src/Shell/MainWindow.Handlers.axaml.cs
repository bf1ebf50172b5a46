/*
 * Event handlers for the main shell window. Menu and toolbar clicks go to the view model, to async
 * helpers, or to auxiliary windows that open once and are raised if already shown. Manager and
 * navigator events are queued onto the UI thread, and closing the window detaches those
 * subscriptions.
 */
using System;
using CYRINO.App.Controls;
using CYRINO.App.Pages.TradingPage;
using CYRINO.App.Stores;
using CYRINO.App.Widgets.CtraderLogin;
using CYRINO.App.Widgets.Gateway;
using CYRINO.App.Widgets.LogExport;
using CYRINO.App.Widgets.OrderTicket;
using CYRINO.App.Widgets.PriceAlerts;
using CYRINO.App.Widgets.Ticket;
using CYRINO.App.Workspace;
using CYRINO.Contracts.Dtos.Orders;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Interfaces.IManagers;
using Avalonia.LogicalTree;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using Avalonia.Threading;

namespace CYRINO.App.Shell;

public partial class MainWindow : AppWindow, IFullscreenHost
{
    /// <summary>
    /// Describes JSON layout files by extension, MIME type and Apple type identifier, so file
    /// pickers can filter them on each platform.
    /// </summary>
    private static readonly FilePickerFileType LayoutFileType = new("Limitless Workstation layout") {Patterns = ["*.json"], MimeTypes = ["application/json"], AppleUniformTypeIdentifiers = ["public.json"]};

    private void OnOrderModifyRequested(OpenOrderDto order)
    {
        // Post queues the modify dialog on the UI thread whatever thread raises the event; the
        // returned task is not awaited.
        Dispatcher.UIThread.Post(() => OrderTicketWindow.ShowModifyAsync(this, order));
    }

    private void OnPriceAlertAlarmChanged()
    {
        Dispatcher.UIThread.Post(ShowPriceAlertPopup);
    }

    /// <summary>
    /// Syncs the popup with the alarm manager: with nothing pending it closes any open popup, with
    /// an open popup it raises it, and otherwise it opens a new one.
    /// </summary>
    private void ShowPriceAlertPopup()
    {
        if (_priceAlertAlarmManager is null) return;

        if (_priceAlertAlarmManager.GetPending().Count == 0)
        {
            _priceAlertPopup?.Close();
            return;
        }

        if (_priceAlertPopup is not null)
        {
            _priceAlertPopup.Activate(); // Keep it focused/raised if already visible
            return;
        }

        _priceAlertPopup = PriceAlertPopupWindow.Open();
        // Clearing the field on close lets the next alarm open a fresh popup instead of activating
        // a closed window.
        _priceAlertPopup.Closed += (_, _) => _priceAlertPopup = null;
    }

    /// <summary>
    /// Detaches every handler this window added, so these sources stop calling into a closed
    /// window.
    /// </summary>
    private void OnWindowClosed(object? sender, EventArgs e)
    {
        if (_priceAlertAlarmManager is not null) _priceAlertAlarmManager.Changed -= OnPriceAlertAlarmChanged;
        if (_settingsNavigator is not null) _settingsNavigator.OpenRequested -= OnSettingsRequested;
        if (_orderTicketNavigator is not null)
        {
            _orderTicketNavigator.OpenRequested -= OnOrderTicketRequested;
            _orderTicketNavigator.ModifyRequested -= OnOrderModifyRequested;
        }
        var windows = ViewModel?.Windows;
        if (windows is not null) windows.Windows.CollectionChanged -= OnWorkspaceWindowsChanged;
    }

    private void OnSettingsClick(object? sender, RoutedEventArgs e) => OpenSettingsAsync(null);

    private void OnGatewayClick(object? sender, RoutedEventArgs e)
    {
        // While onboarding is still at broker choice, the click starts broker selection,
        // fire-and-forget, instead of any login window.
        if (ViewModel?.Onboarding.Status.Stage == OnboardingStage.ChooseBroker) { _ = ChooseBrokerAsync(); return; }
        // Non-cTrader setups get the gateway window; cTrader gets its own login window.
        if (!UsesCtrader) GatewayWindow.ShowAsync(this);
        else CtraderLoginWindow.ShowAsync(this);
    }

    private void OnFullscreenClicked() => ViewModel?.ToggleFullscreen();

    private void OnToolClicked(WorkspaceTool tool) => ViewModel?.SpawnTool(tool);

    private void OnReleaseNotesClick(object? sender, RoutedEventArgs e)
    {
        var url = ViewModel?.Update.ReleasePageUrl;
        // Nothing happens unless update info has supplied a release page URL.
        if (url is not null) _ = Launcher.LaunchUriAsync(new Uri(url));
    }

    private void OnPatchNotesClick(object? sender, RoutedEventArgs e) => OpenPatchNotes();

    private void OnOpenTicketClick(object? sender, RoutedEventArgs e)
    {
        // Same single-instance pattern as the alert popup: raise the existing window, and clear
        // the field when it closes.
        if (_ticketWindow is not null) { _ticketWindow.Activate(); return; }
        _ticketWindow = TicketWindow.Open(this);
        _ticketWindow.Closed += (_, _) => _ticketWindow = null;
    }

    private void OnExportLayoutClick(object? sender, RoutedEventArgs e) => ExportLayoutAsync();

    private void OnExportLogsClick(object? sender, RoutedEventArgs e)
    {
        if (_logExportWindow is not null) { _logExportWindow.Activate(); return; }
        _logExportWindow = LogExportWindow.Open(this);
        _logExportWindow.Closed += (_, _) => _logExportWindow = null;
    }

    private void OnOpenLogsFolderClick(object? sender, RoutedEventArgs e) => OpenLogsFolderAsync();

    private void OnOpenTelemetryViewerClick(object? sender, RoutedEventArgs e) => OpenTelemetryViewerAsync();

    private void OnImportLayoutClick(object? sender, RoutedEventArgs e) => ImportLayoutAsync();

    private void OnExitClick(object? sender, RoutedEventArgs e) => Close();
}
