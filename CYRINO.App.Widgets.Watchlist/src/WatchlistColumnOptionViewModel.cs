using CommunityToolkit.Mvvm.ComponentModel;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;

namespace CYRINO.App.Widgets.Watchlist;

/// <summary>
/// One column in the columns popup, which can be shown or hidden and sorted by.
/// </summary>
public partial class WatchlistColumnOptionViewModel : ObservableObject
{
    private readonly WatchlistViewModel _owner;
    private readonly WatchlistSortColumn _column;
    private readonly string _name;
    private readonly WatchlistColumnItemViewModel? _custom;
    private bool _updating;

    /// <summary>
    /// A known or custom column.
    /// </summary>
    public WatchlistColumnOptionViewModel(WatchlistViewModel owner, WatchlistSortColumn column, string name, WatchlistColumnItemViewModel? custom = null)
    {
        _owner = owner;
        _column = column;
        _name = name;
        _custom = custom;

        // Known columns get their key from the column alone, since the custom ID is null; custom
        // columns need the ID to tell them apart, as they share one column value.
        Key = WatchlistColumnHelpers.GetKey(_column, _custom?.Id);

        // Set before any Update call; the shown-changed handler runs here too and passes true to
        // the owner for a new column.
        IsShown = true;
        CanToggle = true;
    }

    public WatchlistViewModel Owner => _owner;
    public WatchlistSortColumn Column => _column;
    public string Name => _name;

    /// <summary>
    /// The custom column this is, or null for a known one.
    /// </summary>
    public WatchlistColumnItemViewModel? Custom => _custom;

    /// <summary>
    /// True when this is a custom column.
    /// </summary>
    public bool IsCustom => _custom != null;

    /// <summary>
    /// The custom column's ID, or null for a known column.
    /// </summary>
    public string? CustomColumnId => _custom?.Id;

    /// <summary>
    /// The column's key, made from the column and the custom column's ID.
    /// </summary>
    public string Key { get; }

    /// <summary>
    /// True when the column can be sorted by – custom columns always can.
    /// </summary>
    public bool IsSortable => _column == WatchlistSortColumn.Custom || WatchlistColumnHelpers.IsSortable(_column);

    /// <summary>
    /// True when the column can be moved up.
    /// </summary>
    [ObservableProperty]
    public partial bool CanMoveUp { get; private set; }

    /// <summary>
    /// True when the column can be moved down.
    /// </summary>
    [ObservableProperty]
    public partial bool CanMoveDown { get; private set; }

    /// <summary>
    /// Sets whether the column can be moved up or down.
    /// </summary>
    public void SetPlace(bool canMoveUp, bool canMoveDown)
    {
        // Set by the owner from the column's place in the list, for example the first column gets
        // false for up.
        CanMoveUp = canMoveUp;
        CanMoveDown = canMoveDown;
    }

    /// <summary>
    /// True when the column is shown.
    /// </summary>
    [ObservableProperty]
    public partial bool IsShown { get; set; }

    /// <summary>
    /// True when the column's show/hide switch is enabled.
    /// </summary>
    [ObservableProperty]
    public partial bool CanToggle { get; set; }

    /// <summary>
    /// True when this is the column the list is sorted by.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(SortGlyph))]
    [NotifyPropertyChangedFor(nameof(SortToolTip))]
    public partial bool IsSorted { get; set; }

    /// <summary>
    /// True when the sorted column is sorted high to low.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(SortGlyph))]
    [NotifyPropertyChangedFor(nameof(SortToolTip))]
    public partial bool IsDescending { get; set; }

    /// <summary>
    /// Arrow showing the sort direction of the sorted column, or a double arrow on the others.
    /// </summary>
    public string SortGlyph => !IsSorted ? "⇅" : IsDescending ? "↓" : "↑";

    /// <summary>
    /// Hover text describing how the column is sorted.
    /// </summary>
    public string SortToolTip => IsSorted ? IsDescending ? "Sorted high to low; click for low to high" : "Sorted low to high; click for high to low" : "Sort by this column";

    /// <summary>
    /// Copies its state in without passing the shown state back to the owner.
    /// </summary>
    public void Update(bool isShown, bool canToggle, bool isSorted, bool isDescending)
    {
        // Raised so the property change handler skips calling the owner; the values come from the
        // owner, so passing them back would report a change it made itself.
        _updating = true;

        try
        {
            IsShown = isShown;
            CanToggle = canToggle;
            // IsSorted and IsDescending each raise SortGlyph and SortToolTip, so both texts may
            // refresh twice in one update.
            IsSorted = isSorted;
            IsDescending = isDescending;
        }
        finally
        {
            // Cleared in finally so a throwing change handler can't leave later user toggles
            // silently ignored.
            _updating = false;
        }
    }

    /// <summary>
    /// Only user changes reach the owner; changes made inside Update are kept local.
    /// </summary>
    partial void OnIsShownChanged(bool value)
    {
        if (!_updating)
        {
            _owner.SetColumnShown(this, value);
        }
    }
}
