using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;

using Avalonia.Threading;

using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.ComponentModel;

using Microsoft.Extensions.Logging;

using CYRINO.App.Helpers;
using CYRINO.App.Stores;
using CYRINO.App.Workspace;
using CYRINO.App.ViewModels;
using CYRINO.Contracts.Constants;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Dtos.Cache;
using CYRINO.Contracts.Dtos.Contracts;
using CYRINO.Contracts.Dtos.Orders;
using CYRINO.Contracts.Interfaces.IManagers;

namespace CYRINO.App.Widgets.Orders;

/// <summary>
/// Orders widget. Renders the <see cref="IOrderManager.GetOpenOrdersAsync"/> result set.
/// </summary>
public partial class OrdersViewModel : ConnectedViewModelBase, ILinkable, ITickerDragSource
{
	private readonly IOrderManager _orderManager;
	private readonly IMessageLogManager _messageLogManager;
	private readonly AccountStore _accountStore;
	private readonly OrderTicketNavigator _orderTicketNavigator;
	private bool _restoringSelection;
	private bool _reloadQueued;
	private readonly DisplayTimeStore _displayTime;
	private readonly ZonedText _updatedText;
	private readonly ZonedText _staleText;

	/// <summary>
	/// Open orders. Mutated in place across refreshes.
	/// </summary>
	public ObservableCollection<OpenOrderDto> Orders { get; } = new ObservableCollection<OpenOrderDto>();

	/// <summary>
	/// Creates a new orders view model.
	/// </summary>
	/// <param name="orderManager">Order manager</param>
	/// <param name="connectionManager">Connection manager</param>
	/// <param name="messageLogManager">Message log manager</param>
	/// <param name="accountStore">Shared account selection</param>
	/// <param name="linkGroupStore">Link group store</param>
	/// <param name="displayTime">The display time store</param>
	/// <param name="orderTicketNavigator">Single-Instance order ticket navigator</param>
	/// <param name="logger">Logger</param>
	public OrdersViewModel(
		IOrderManager orderManager,
		IConnectionManager connectionManager,
		IMessageLogManager messageLogManager,
		AccountStore accountStore,
		LinkGroupStore linkGroupStore,
		DisplayTimeStore displayTime,
		OrderTicketNavigator orderTicketNavigator,
		ILogger<OrdersViewModel> logger)
		: base(connectionManager, logger)
	{
		_orderManager = orderManager;
		_orderTicketNavigator = orderTicketNavigator;
		// The handler posts to the UI thread, so the event may be raised from any thread.
		orderManager.OrdersChanged += OnOrdersChanged;
		_messageLogManager = messageLogManager;
		_accountStore = accountStore;
		_displayTime = displayTime;

		_updatedText = new ZonedText(x => UpdatedText = x);
		_staleText = new ZonedText(x => StaleText = x);

		Link = new ContractLink(linkGroupStore, () => GetLinkContract(SelectedOrder));

		_accountStore.PropertyChanged += OnAccountChanged;
		displayTime.ZoneChanged += OnZoneChanged;

		// Deferred to the UI thread so the offline snapshot loads after construction finishes; if
		// already connected, OnConnected does the loading instead.
		Dispatcher.UIThread.Post(() =>
		{
			if (!IsConnected)
			{
				ShowSnapshot(null);
			}
		});
	}

	/// <summary>
	/// Link group participation for the shell link strip.
	/// </summary>
	public ContractLink Link { get; }

	/// <summary>
	/// Currently selected order.
	/// </summary>
	[ObservableProperty]
	public partial OpenOrderDto? SelectedOrder { get; set; }

	/// <summary>
	/// Updated column text.
	/// </summary>
	[ObservableProperty]
	public partial string UpdatedText { get; set; }

	/// <summary>
	/// Stale column text.
	/// </summary>
	[ObservableProperty]
	[NotifyPropertyChangedFor(nameof(IsStale))]
	public partial string? StaleText { get; set; }

	/// <summary>
	/// Gets a value that indicates whether the displayed data is stale.
	/// </summary>
	public bool IsStale => StaleText != null;

	/// <summary>
	/// Gets a value that indicates whether the connected broker supports account protection.
	/// </summary>
	public bool SupportsProtection => Supports(BrokerCapabilities.StopLossTakeProfit);

	/// <inheritdoc />
	protected override void OnCapabilitiesChanged()
	{
		OnPropertyChanged(nameof(SupportsProtection));
	}

	/// <summary>
	/// Refreshes orders on demand by restarting the connected session.
	/// </summary>
	[RelayCommand]
	public void Refresh()
	{
		RestartSession();
	}

	/// <inheritdoc />
	public override void Dispose()
	{
		_accountStore.PropertyChanged -= OnAccountChanged;
		_displayTime.ZoneChanged -= OnZoneChanged;
		_orderManager.OrdersChanged -= OnOrdersChanged;
		Link.Dispose();
		base.Dispose();
	}

	/// <summary>
	/// Cancels the given open order.
	/// </summary>
	[RelayCommand]
	private async Task CancelOrderAsync(OpenOrderDto order)
	{
		// Stale snapshot rows may no longer exist at the broker, so cancelling them is refused.
		if (!order.CanCancel || IsStale) return;

		try
		{
			await _orderManager.CancelOrderAsync(order.OrderId);
			_messageLogManager.Add(MessageSeverity.Information, "Orders", $"Cancel requested for order {order.OrderId} ({order.Action} {order.Quantity:#,0.####} {order.Symbol})");

			// Reloads right away instead of waiting for the next periodic refresh.
			RestartSession();
		}
		catch (Exception ex)
		{
			LogHelpers.LogCaught(Logger, ex, Microsoft.Extensions.Logging.LogLevel.Warning, nameof(CancelOrderAsync));
			ErrorMessage = ErrorMessageHelpers.ToUserMessage(ex);
		}
	}

	/// <summary>
	/// Opens a modification ticket for the order.
	/// </summary>
	[RelayCommand]
	private void EditOrder(OpenOrderDto order)
	{
		// The ticket needs a live connection, unlike cancel, which lets the call itself fail.
		if (!order.CanModify || IsStale || !IsConnected) return;

		_orderTicketNavigator.Modify(order);
	}

	private void OnOrdersChanged()
	{
		Dispatcher.UIThread.Post(() =>
		{
			// Debounces bursts of change events: only one delayed reload is pending at a time, and
			// it runs OrdersChangedDebounce after the first event.
			if (_reloadQueued) return;

			_reloadQueued = true;
			DispatcherTimer.RunOnce(() =>
			{
				_reloadQueued = false;
				// The connection may have dropped during the delay; the offline view is left
				// untouched.
				if (IsConnected)
				{
					RestartSession();
				}
			}, OrderConstants.OrdersChangedDebounce);
		});
	}

	/// <inheritdoc />
	protected override void OnConnected(CancellationToken session)
	{
		RunPeriodicAsync(LoadAsync, AccountConstants.OrdersRefreshInterval, session);
	}

	/// <inheritdoc />
	protected override void OnDisconnected()
	{
		ShowSnapshot(null);
	}

	private void OnZoneChanged()
	{
		// Re-render the captured instants in the new zone.
		_updatedText.Rebuild();
		_staleText.Rebuild();
	}

	private void OnAccountChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
	{
		if (e.PropertyName != nameof(AccountStore.SelectedAccount)) return;

		if (IsConnected)
		{
			RestartSession();
		}
		else
		{
			ShowSnapshot(null);
		}
	}

	private async Task LoadAsync(CancellationToken cancellationToken)
	{
		IReadOnlyList<OpenOrderDto> orders;
		try
		{
			orders = await _orderManager.GetOpenOrdersAsync(_accountStore.SelectedAccount, cancellationToken);
		}
		catch (Exception ex) when (ex is not OperationCanceledException && Orders.Count == 0)
		{
			ShowSnapshot(ErrorMessageHelpers.ToUserMessage(ex));
			throw;
		}

		// A successful fetch clears the stale marker, which also re-enables cancel, modify and
		// linking.
		_staleText.Clear();

		// Selection is keyed by PermId because Clear drops the old instances; a null or vanished
		// id leaves nothing selected.
		long? selectedPermId = SelectedOrder?.PermId;
		Orders.Clear();
		foreach (var order in orders)
		{
			Orders.Add(order);
		}

		// The instant is captured once so a zone change re-renders the same moment instead of a
		// new time.
		DateTimeOffset updatedAt = _displayTime.Now;
		_updatedText.Set(() => $"{orders.Count} open · updated {_displayTime.Format(updatedAt, "HH:mm:ss")}");

		RestoreSelection(selectedPermId);
	}

	/// <summary>
	/// Restores the selection by <see cref="OpenOrderDto.PermId"/> without publishing it to the link group.
	/// </summary>
	private void RestoreSelection(long? permId)
	{
		// Suppresses link publishing while reselecting, so a refresh does not push the contract to
		// linked widgets again.
		_restoringSelection = true;
		try
		{
			SelectedOrder = Orders.FirstOrDefault(x => x.PermId == permId);
		}
		finally
		{
			_restoringSelection = false;
		}
	}

	/// <inheritdoc />
	public ContractDto? GetDragContract(object? item)
	{
		return GetLinkContract(item as OpenOrderDto);
	}

	private ContractDto? GetLinkContract(OpenOrderDto? order)
	{
		var contract = order?.Contract;
		// Stale or unresolved contracts are never shared, by link or by drag.
		if (contract == null || !ContractHelpers.IsResolved(contract) || IsStale) return null;
		return contract;
	}

	private void ShowSnapshot(string? error)
	{
		// Clearing first means a missing account or snapshot leaves an empty list rather than
		// stale live rows.
		Orders.Clear();
		_staleText.Clear();
		_updatedText.Clear();

		// SnapshotAccount, not SelectedAccount, picks which cached snapshot is shown.
		string? account = _accountStore.SnapshotAccount;
		if (account == null) return;

		CachedDto<IReadOnlyList<OpenOrderDto>>? snapshot = _orderManager.GetOpenOrdersSnapshot(account);
		if (snapshot == null) return;

		foreach (var order in snapshot.Value)
		{
			Orders.Add(order);
		}

		// Snapshot rows are stale by definition.
		_updatedText.SetFixed($"{snapshot.Value.Count} open");
		// The text is built by a closure so a zone change can rebuild it with the current time.
		_staleText.Set(() => CacheHelpers.FormatStale(_displayTime.ToDisplay(snapshot.FetchedAt), _displayTime.Now, account, error));
	}

	partial void OnSelectedOrderChanged(OpenOrderDto? value)
	{
		if (!_restoringSelection && GetLinkContract(value) is { } contract)
		{
			Link.Publish(contract);
		}
	}
}
