using System.ComponentModel;
using Avalonia.Controls;

namespace CYRINO.App.Helpers;

/// <summary>
/// Shows a set of DataGrid columns only while a view model flag is set.
/// </summary>
public static class DataGridColumnVisibility
{
    /// <summary>
    /// Shows the columns with the given <paramref name="headers"/> while <paramref name="isVisible"/> holds for the
    /// grid's view model, hides them otherwise.
    /// </summary>
    /// <typeparam name="TViewModel">The type of the view model that triggers the visibility change.</typeparam>
    /// <param name="grid">The grid owning the columns.</param>
    /// <param name="propertyName">The view model property that turns the columns on.</param>
    /// <param name="isVisible">Whether the columns are shown for the given view model.</param>
    /// <param name="headers">The column headers to show or hide.</param>
    // ReSharper disable once MemberCanBePrivate.Global
    public static void Follow<TViewModel>(DataGrid grid, string propertyName, Func<TViewModel, bool> isVisible, params string[] headers)
        where TViewModel : class, INotifyPropertyChanged
    {
        // Holds the view model the handler is attached to, so a DataContext swap detaches from the
        // old one and it does not keep toggling this grid.
        TViewModel? current = null;

        void Apply()
        {
            // No matching view model, including a null DataContext or one of another type, hides
            // the columns.
            var visible = current is not null && isVisible(current);

            foreach (var column in grid.Columns)
            {
                // Matches only string headers by exact text; columns with non-string headers are
                // never touched.
                if (column.Header is string header && headers.Contains(header))
                {
                    column.IsVisible = visible;
                }
            }
        }

        void OnGridChanged(object? _, EventArgs __)
        {
            if (current is not null)
            {
                current.PropertyChanged -= OnChanged;
            }

            current = grid.DataContext as TViewModel;

            if (current is not null)
            {
                current.PropertyChanged += OnChanged;
            }

            Apply();
        }

        void OnChanged(object? _, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == propertyName)
            {
                Apply();
            }
        }

        grid.DataContextChanged += OnGridChanged;
        // Applied once on attach, so a matching DataContext already set is subscribed and shown;
        // otherwise columns start hidden until a matching DataContext arrives.
        OnGridChanged(grid, EventArgs.Empty);
    }
}
