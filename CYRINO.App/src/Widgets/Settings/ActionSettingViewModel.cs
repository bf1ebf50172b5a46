/*
 * A settings row with a button that calls the supplied callback through the generated RunCommand.
 * Status holds text for the caller to set. While IsBusy is true, the command cannot run.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace CYRINO.App.Widgets.Settings;

public partial class ActionSettingViewModel : SettingItemViewModel
{
    private readonly Action action;

    public ActionSettingViewModel(string title, string buttonText, Action action, string? description = null, string? keywords = null)
        : base(title, description, keywords)
    {
        this.action = action;
        ButtonText = buttonText;
    }

    public string ButtonText { get; }

    [ObservableProperty]
    public partial string? Status { get; set; }

    /// <summary>
    /// Changing IsBusy raises CanExecuteChanged on RunCommand, so a bound button re-checks CanRun
    /// and updates its enabled state. Nothing here sets IsBusy, so the caller must set it and clear
    /// it.
    /// </summary>
    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(RunCommand))]
    public partial bool IsBusy { get; set; }

    [RelayCommand(CanExecute = nameof(CanRun))]
    private void Run()
    {
        action();
    }

    private bool CanRun()
    {
        return !IsBusy;
    }
}
