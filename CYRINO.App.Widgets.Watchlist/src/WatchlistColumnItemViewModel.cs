/*
 * Wraps a watchlist column DTO and its owning watchlist view model, and adds UI state for renaming
 * or deleting the column. Id and Name read through to the DTO on each access.
 */
using CYRINO.Contracts.Dtos;
using CYRINO.Contracts.Dtos.Watchlists;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Avalonia.Threading;
using CYRINO.Contracts.Interfaces;
using CYRINO.Contracts;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Markup.Xaml.MarkupExtensions;

namespace CYRINO.App.Widgets.Watchlist
{
    public partial class WatchlistColumnItemViewModel(WatchlistViewModel owner,
        WatchlistColumnDto column) : ObservableObject
    {
        WatchlistViewModel owner = owner;
        WatchlistColumnDto column = column;

        public WatchlistViewModel Owner => owner;
        public string Id => column.Id;
        public string Name => column.Name;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(IsIdle))]
        public partial bool IsRenaming { get; set; } = false;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(IsIdle))]
        public partial bool IsConfirmingDelete { get; set; } = false;

        /// <summary>
        /// Computed, not stored; the NotifyPropertyChangedFor attributes on both flags raise its
        /// change event when either flag flips.
        /// </summary>
        public bool IsIdle => !IsRenaming && !IsConfirmingDelete;

        /// <summary>
        /// Set once from the column name at construction, so later name changes in the DTO are not
        /// copied here.
        /// </summary>
        [ObservableProperty]
        public partial string RenameText { get; set; } = column.Name;
    }
}
