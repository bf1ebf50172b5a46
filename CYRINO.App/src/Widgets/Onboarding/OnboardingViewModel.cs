using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CYRINO.App.ViewModels;
using CYRINO.App.Workspace;
using CYRINO.Contracts.Dtos.Onboarding;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IManagers;

namespace CYRINO.App.Widgets.Onboarding;

/// <summary>
/// The onboarding banner. It drives the tutorial — steps, progress, and the
/// hint bubble the app renders on the step's anchor — and offers "Log in" when
/// the tutorial needs a broker connected first.
/// </summary>
public partial class OnboardingViewModel : ViewModelBase, IDisposable
{
    private readonly IOnboardingManager _onboardingManager;
    private readonly TutorialActionWatcher _watcher;

    /// <param name="onboardingManager">Tutorial state and broker connection.</param>
    /// <param name="windows">The workspaces — watched so user actions can move the tour along.</param>
    public OnboardingViewModel(IOnboardingManager onboardingManager, WorkspaceWindows windows)
    {
        _onboardingManager = onboardingManager;
        // The watcher is created before the status is applied so Apply can already ask it whether
        // a replayed step's task is done.
        _watcher = new TutorialActionWatcher(windows);
        _watcher.ActionDone += onboardingManager.ReportAction;
        onboardingManager.StatusChanged += OnStatusChanged;
        // Fixed at construction; a broker list that changes later does not update it.
        CanChangeBroker = onboardingManager.GetBrokers().Count > 1;
        Status = onboardingManager.Status;
        Apply(Status);
    }

    public OnboardingStatusDto Status { get; private set; }

    public bool CanChangeBroker { get; }

    [ObservableProperty]
    public partial bool IsBrokerBannerVisible { get; set; }

    [ObservableProperty]
    public partial string BrokerBannerText { get; set; } = string.Empty;

    [ObservableProperty]
    public partial string BrokerBannerAction { get; set; } = string.Empty;

    [ObservableProperty]
    public partial bool IsChangeBrokerVisible { get; set; }

    [ObservableProperty]
    public partial bool IsTutorialVisible { get; set; }

    [ObservableProperty]
    public partial TutorialAnchor Anchor { get; set; }

    [ObservableProperty]
    public partial string StepTitle { get; set; } = string.Empty;

    [ObservableProperty]
    public partial string StepBody { get; set; } = string.Empty;

    [ObservableProperty]
    public partial string ProgressText { get; set; } = string.Empty;

    [ObservableProperty]
    public partial string TaskText { get; set; } = string.Empty;

    [ObservableProperty]
    public partial bool HasTask { get; set; }

    [ObservableProperty]
    public partial bool IsStepDone { get; set; }

    [ObservableProperty]
    public partial string NextText { get; set; } = "Next";

    [ObservableProperty]
    public partial bool IsNextPrimary { get; set; }

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(BackCommand))]
    public partial bool CanGoBack { get; set; }

    [RelayCommand]
    private void Next() => _onboardingManager.NextStep();

    [RelayCommand(CanExecute = nameof(CanGoBack))]
    private void Back() => _onboardingManager.PreviousStep();

    [RelayCommand]
    private void Skip() => _onboardingManager.SkipTutorial();

    /// <summary>
    /// Replays the tutorial from step one, for the shell menu. Declines while
    /// the tutorial is waiting on a broker — that puts replaying the whole
    /// tutorial behind the Log in button, which is not what is asked for.
    /// </summary>
    public bool RestartTutorial()
    {
        if (_onboardingManager.Status.NeedsBroker)
            return false;

        _onboardingManager.RestartTutorial();
        return true;
    }

    /// <summary>
    /// StatusChanged may be raised off the UI thread, so the update is posted; it re-reads the
    /// manager's current status rather than the argument, so a late post still shows the latest
    /// state.
    /// </summary>
    private void OnStatusChanged(OnboardingStatusDto status) =>
        Avalonia.Threading.Dispatcher.UIThread.Post(() =>
        {
            Apply(_onboardingManager.Status);
        });

    private void Apply(OnboardingStatusDto status)
    {
        Status = status;

        // Only a named broker in the NeedsBroker stage gets the "Log in to …" text; otherwise the
        // banner asks the user to choose one.
        var broker = status.Broker is { } kind
            ? OnboardingHelpers.FindBroker(kind)
            : null;

        // The banner only asks for a broker.
        IsBrokerBannerVisible = status.NeedsBroker;
        IsChangeBrokerVisible = CanChangeBroker && status.Stage == OnboardingStage.ChooseBroker;
        BrokerBannerText = status.Stage == OnboardingStage.ChooseBroker && broker != null
            ? $"Log in to {broker.Name} to get started. The tour of the app starts once you're connected."
            : "Connect a broker to get started. The tour of the app starts once you're connected.";
        BrokerBannerAction = status.Stage == OnboardingStage.ChooseBroker ? "Log in…" : "Choose a broker…";

        IsTutorialVisible = status.IsTutorialRunning;

        var step = status.Step;
        // With no step only the anchor is reset, so title, body and buttons keep their last values
        // while the tutorial is hidden.
        if (step == null)
        {
            Anchor = TutorialAnchor.None;
            return;
        }

        StepTitle = step.Title;
        StepBody = step.Body;
        ProgressText = $"{status.StepNumber} of {status.StepCount}";
        TaskText = step.Task ?? string.Empty;
        HasTask = step.WaitsFor != TutorialAction.None;
        IsStepDone = status.IsStepDone;
        CanGoBack = !status.IsFirstStep;
        // A task step not yet done offers "Skip step", so Next always stays usable; the last step
        // says "Finish" even when its task is pending.
        NextText = status.IsLastStep ? "Finish"
            : HasTask && !IsStepDone ? "Skip step"
            : "Next";

        // A task step plays Next down until the task is done; once it is
        // done, Next is how it moves on.
        IsNextPrimary = !HasTask || IsStepDone;
        Anchor = step.Anchor;

        // A user may land on a task step already done, from an earlier pass
        // through the tutorial — say so now rather than waiting for the next
        // action.
        if (HasTask && !IsStepDone && _watcher.Holds(step.WaitsFor))
            _onboardingManager.ReportAction(step.WaitsFor);
    }

    public void Dispose()
    {
        // Both subscriptions hold this object alive from the manager's side, so both are removed
        // before the watcher stops watching.
        _onboardingManager.StatusChanged -= OnStatusChanged;
        _watcher.ActionDone -= _onboardingManager.ReportAction;
        _watcher.Dispose();
    }
}
