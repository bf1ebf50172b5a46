/*
 * Holds the column id and text of one watchlist cell as observable properties for UI binding. The
 * column id is fixed after construction.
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
    public partial class WatchlistCellViewModel(string columnId, string text) : ObservableObject
    {
        string columnId = columnId;

        public string ColumnId => columnId;

        [ObservableProperty]
        public partial string Text { get; set; } = text;

        /// <summary>
        /// Starts equal to Text but is a separate observable property, so changing either one
        /// leaves the other unchanged here.
        /// </summary>
        [ObservableProperty]
        public partial string EditText { get; set; } = text;
    }
}
