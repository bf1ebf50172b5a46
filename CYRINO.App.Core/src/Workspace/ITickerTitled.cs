/*
 * Supplies a title and its ticker editor, with property-change notifications so bound views can
 * refresh.
 */
using System.ComponentModel;
using CYRINO.App.ViewModels;

namespace CYRINO.App.Workspace;

public interface ITickerTitled : INotifyPropertyChanged
{
    string Title { get; }
    TickerTitleEditor TickerEditor { get; }
}
