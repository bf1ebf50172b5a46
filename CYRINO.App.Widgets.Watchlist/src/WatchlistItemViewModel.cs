using CommunityToolkit.Mvvm.ComponentModel;
using CYRINO.Contracts.Dtos.Watchlists;

namespace CYRINO.App.Widgets.Watchlist;

/// <summary>
/// A watchlist as a row, which can be renamed or deleted.
/// </summary>
public partial class WatchlistItemViewModel : ObservableObject
{
    private readonly WatchlistViewModel _owner;
    private readonly WatchlistDto _watchlist;
    private readonly bool _isActive;

    /// <summary>
    /// A watchlist row.
    /// </summary>
    public WatchlistItemViewModel(WatchlistViewModel owner, WatchlistDto watchlist, bool isActive)
    {
        _owner = owner;
        _watchlist = watchlist;
        // Fixed for the row's lifetime; a change of active watchlist needs new rows.
        _isActive = isActive;
        // Starts as the current name so an opened rename field shows it for editing; it is not
        // reset here when a rename is cancelled.
        RenameText = _watchlist.Name;
    }

    public WatchlistViewModel Owner => _owner;
    public WatchlistDto Watchlist => _watchlist;
    public string Id => _watchlist.Id;
    public string Name => _watchlist.Name;
    /// <summary>
    /// Taken from the watchlist as given when the row was made; the row does not track later symbol
    /// changes.
    /// </summary>
    public int Count => _watchlist.Count;
    public bool IsActive => _isActive;

    /// <summary>
    /// Hover text on the delete button – says why it can't be used when the watchlist is the last one.
    /// </summary>
    public string DeleteToolTip => _owner.CanDelete ? "Delete" : "The last watchlist can't be deleted";

    /// <summary>
    /// The caption on the delete confirmation.
    /// </summary>
    public string DeletePrompt => _watchlist.Count == 1 ? "Delete with its 1 symbol?" : $"Delete with its {_watchlist.Count} symbols?";

    /// <summary>
    /// True while the rename field is open for this watchlist.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsIdle))]
    public partial bool IsRenaming { get; set; }

    /// <summary>
    /// True while waiting for the delete to be confirmed.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsIdle))]
    public partial bool IsConfirmingDelete { get; set; }

    /// <summary>True when no rename or delete is in progress.</summary>
    public bool IsIdle => !IsRenaming && !IsConfirmingDelete;

    /// <summary>
    /// The name as typed while renaming, starting as the watchlist's name.
    /// </summary>
    [ObservableProperty]
    public partial string RenameText { get; set; }
}
