/*
 * Connects the ticker box to the view model in DataContext: the box asks it for suggestions,
 * picked or typed tickers are added to it, and the box is reset with recent suggestions after
 * every pick, entry, cancel or attach.
 */
using Avalonia.Controls;
using CYRINO.App.Controls;
using System.Linq;
using System.Threading.Tasks;

namespace CYRINO.App.Widgets.Settings;

public partial class TickerSettingsView : UserControl
{
  public TickerSettingsView()
  {
    InitializeComponent();

    // With no view model, an empty completed task is returned so the box always gets a result.
    TickerBox.Suggest = (text, ct) =>
      ViewModel?.GetSuggestionsAsync(text, ct) ?? Task.FromResult(Enumerable.Empty<object>());
    TickerBox.Picked += item => { TickerBox.Reset(ViewModel?.GetRecentSuggestions()); ViewModel?.Add(item.Contract); };
    // The add task is not awaited, so the box resets before the typed ticker is resolved.
    TickerBox.Entered += text => { TickerBox.Reset(ViewModel?.GetRecentSuggestions()); _=ViewModel?.AddTickerAsync(text); };
    TickerBox.Cancelled += () => TickerBox.Reset(ViewModel?.GetRecentSuggestions());
    AttachedToVisualTree += (_, _) => TickerBox.Reset(ViewModel?.GetRecentSuggestions());
  }

  TickerSettingsSettingViewModel? ViewModel => DataContext as TickerSettingsSettingViewModel;
}
