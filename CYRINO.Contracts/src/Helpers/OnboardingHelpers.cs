/*
 * Runs the onboarding flow as a state machine over an OnboardingEntity: ChooseBroker, then
 * Connect, then Tutorial, ending in Completed or Skipped. The mutating methods change the entity
 * in place and return a bool that says whether they acted. The entity stores only the current
 * TutorialStep. Its position is worked out again from the Steps list by IndexOf on every call, so
 * Steps alone fixes the order and the count. CreateStatus turns the entity into the DTO the app
 * sees, and Completes tells whether a user action finishes the step that is showing.
 */
using CYRINO.Contracts.Dtos.Onboarding;
using CYRINO.Contracts.Entities;
using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Helpers;

/// <summary>The pure rules the onboarding flow follows; no clock, no threads, no I/O.</summary>
public static class OnboardingHelpers
{
    /// <summary>The tutorial order.</summary>
    public static IReadOnlyList<TutorialStepDto> Steps { get; } =
    [
        new() { Step = TutorialStep.Welcome,        Title = "Welcome to Limitless Workstation",                                                                    Body = "You're connected. This short tour shows how the app is put together: windows, views, widgets and docks. Some steps ask you to try something; Next always goes on, and Skip tour ends it (menu → Tutorial brings it back)." },
        new() { Step = TutorialStep.Menu,           Title = "The menu",                                                                                            Body = "Everything starts from the menu (☰) at the top left: log in and out, open widgets, open more windows, export or import your layout, settings and help.",                                                                                                                                                                Anchor = TutorialAnchor.Menu },
        new() { Step = TutorialStep.AddWidget,      Title = "Widgets",                                                                                             Body = "A widget is one panel: a chart, a watchlist, positions, orders, news … The workspace starts empty; you open what you need. Every pick opens a new instance, so you can have several charts, each with its own symbol and timeframe.",                                                                                Anchor = TutorialAnchor.Menu,   WaitsFor = TutorialAction.WidgetAdded,    Task = "Open menu → Widgets and pick a widget, e.g. Chart." },
        new() { Step = TutorialStep.WidgetFrame,    Title = "A widget's header",                                                                                   Body = "Every widget has a header. Drag it to move the widget. Its buttons show where the data comes from, link it to a color group, show it fullscreen (Ctrl+Shift+F) and close it (✕). Docked on a side it also has a pin.",                                                                                                      Anchor = TutorialAnchor.Center },
        new() { Step = TutorialStep.Docks,          Title = "Docks",                                                                                               Body = "The left, right and bottom edges are docks. A docked widget gets an icon on its edge; one widget per dock is expanded at a time, and clicking its icon again collapses it so the center grows. Pinned widgets stay open, unpinned ones close when you click elsewhere.",                                                  Anchor = TutorialAnchor.LeftDock, WaitsFor = TutorialAction.WidgetDocked, Task = "Drag a widget by its header onto the left or right edge (or open a Watchlist, which docks on the left)." },
        new() { Step = TutorialStep.Split,          Title = "Splitting the center",                                                                                Body = "The center holds widgets side by side or stacked, nested as deep as you like. While you drag a widget over a center widget, the nearest edge lights up: drop there to split. Drag the line between two widgets to resize them.", Anchor = TutorialAnchor.Center, WaitsFor = TutorialAction.CenterSplit, Task = "Put two widgets in the center: open another one, or drag one beside, above or below a center widget." },
        new() { Step = TutorialStep.Views,          Title = "Views",                                                                                               Body = "The tabs above the center are views, each with its own split layout: one for charts, one for options … Docked and floating widgets are shared by every view. Double-click a tab to rename it, right-click it to duplicate or move it, Ctrl+Tab to switch.",                                                            Anchor = TutorialAnchor.AddView, WaitsFor = TutorialAction.ViewAdded,     Task = "Click + to add a view." },
        new() { Step = TutorialStep.Floating,       Title = "Floating widgets",                                                                                    Body = "A widget dragged out of the window floats in a window of its own, e.g. on another screen. Closing that window closes the widget; drag its header back onto the workspace to dock it again.",                                                                                                                            Anchor = TutorialAnchor.Center, WaitsFor = TutorialAction.WidgetFloated, Task = "Drag a widget by its header outside this window." },
        new() { Step = TutorialStep.Windows,        Title = "More windows",                                                                                        Body = "Menu → New window (Ctrl+Shift+N) opens another workspace window with views, docks and widgets of its own. Drag widgets or view tabs between windows. Every window comes back where it was on the next start.",                                                                                                                   Anchor = TutorialAnchor.Menu,   WaitsFor = TutorialAction.WindowOpened,   Task = "Open menu → New window." },
        new() { Step = TutorialStep.LinkGroups,     Title = "Link groups",                                                                                         Body = "The chain button in a widget's header puts it in a color group. Widgets in the same group show the same symbol: click a row in a watchlist and the charts and option chains of its group follow. New widgets start in Red; Not linked keeps a widget on its own symbol.",                                              Anchor = TutorialAnchor.Center },
        new() { Step = TutorialStep.ChartTemplates, Title = "Chart templates",                                                                             Body = "Right-click a chart → Templates… saves its setup (timeframe, period, indicators, trading hours …) under a name. Apply it to any chart, star it as the default for new charts, or let charts follow it so a change on one reaches them all.",                                                                        Anchor = TutorialAnchor.Center },
        new() { Step = TutorialStep.Layout,         Title = "Your layout",                                                                                         Body = "Windows, views and widgets are saved when you exit and come back on the next start. Menu → Export layout… writes them to a file and Import layout… brings them back, e.g. on another computer.", Anchor = TutorialAnchor.Menu },
        new() { Step = TutorialStep.StatusBar,      Title = "The status bar",                                                                                      Body = "At the bottom: the connection (click it to log in or out), the account, the market data streams in use (IB allows about 90 at once), the UI scale and the clock.",                                    Anchor = TutorialAnchor.Connection },
        new() { Step = TutorialStep.Finish,         Title = "You're set",                                                                                          Body = "That's the tour. Settings (Ctrl+,) holds the rest. Menu → Tutorial runs it again any time." }
    ];

    /// <summary>
    /// FindBroker searches this list, so a BrokerKind only counts as offered once it has an entry
    /// here.
    /// </summary>
    public static IReadOnlyList<BrokerDto> Brokers { get; } =
    [
        new() { Kind = BrokerKind.InteractiveBrokers, Name = "Interactive Brokers", Description = "Stocks, ETFs, options, futures and more through IB Gateway. You log in in IB's own window; the app never sees your password." },
        new() { Kind = BrokerKind.CTrader,            Name = "cTrader",             Description = "FTMO and other cTrader brokers: forex and CFDs through Spotware's Open API. You sign in with your cTrader ID in the browser; the app never sees your password." }
    ];

    /// <summary>
    /// A first run always starts at broker selection, before any connection or tutorial step.
    /// </summary>
    public static OnboardingEntity CreateFirstRun() => new() { Stage = OnboardingStage.ChooseBroker };

    /// <summary>
    /// Returns the first entry whose Kind matches, or null when the kind has no entry in Brokers.
    /// </summary>
    public static BrokerDto? FindBroker(BrokerKind kind) => Brokers.FirstOrDefault(x => x.Kind == kind);

    /// <summary>The position of <paramref name="step"/>; 0 for an unknown or missing step.</summary>
    public static int IndexOf(TutorialStep? step)
    {
        // A linear scan over the 14 steps; for example, IndexOf(TutorialStep.Views) returns 6.
        for (int i = 0; i < Steps.Count; i++)
        {
            // The parameter is nullable, and null never equals a step's non-null Step value, so a
            // null step falls through to the fallback.
            if (Steps[i].Step == step)
            {
                return i;
            }
        }

        // Treating an unknown or null step as the first one keeps Steps[IndexOf(...)] in range
        // everywhere, even for a stored step that is no longer in the list.
        return 0;
    }

    /// <summary>
    /// The status the backend hands the app. In the tutorial the current step travels with it,
    /// and <paramref name="isStepDone"/> settles a step that waits for something.
    /// </summary>
    public static OnboardingStatusDto CreateStatus(OnboardingEntity entity, bool isStepDone)
    {
        // Outside the tutorial the status carries no Step, StepNumber or IsStepDone, but StepCount
        // is still filled in.
        if (entity.Stage != OnboardingStage.Tutorial)
        {
            return new OnboardingStatusDto
            {
                Stage          = entity.Stage,
                Broker         = entity.Broker,
                RememberBroker = entity.RememberBroker,
                StepCount      = Steps.Count
            };
        }

        // Safe to index with directly because IndexOf never returns a value outside 0..Count-1.
        int             index = IndexOf(entity.Step);
        TutorialStepDto step  = Steps[index];
        // StepNumber is 1-based, so Welcome shows as 1 of 14. IsStepDone is forced false for a
        // step with no WaitsFor: on the Menu step it stays false even when isStepDone is true.
        return new OnboardingStatusDto
        {
            Stage          = entity.Stage,
            Broker         = entity.Broker,
            RememberBroker = entity.RememberBroker,
            Step           = step,
            StepNumber     = index + 1,
            StepCount      = Steps.Count,
            IsStepDone     = isStepDone && step.WaitsFor != TutorialAction.None
        };
    }

    /// <summary>
    /// Picks a broker and moves to the Connect stage. No-op outside the ChooseBroker and Connect
    /// stages, and when that broker is already the one being connected.
    /// </summary>
    public static bool ChooseBroker(OnboardingEntity entity, BrokerKind broker)
    {
        // Connect is accepted as well as ChooseBroker, so the user can switch brokers while a
        // connection is pending.
        if (entity.Stage is not (OnboardingStage.ChooseBroker or OnboardingStage.Connect))
        {
            return false;
        }

        // Only a repeat of the broker already being connected is refused. Picking the same broker
        // from ChooseBroker still moves the flow on to Connect.
        if (entity.Stage == OnboardingStage.Connect && entity.Broker == broker)
        {
            return false;
        }

        // The broker and the stage change together, so a Connect stage always has a broker
        // recorded.
        entity.Broker = broker;
        entity.Stage  = OnboardingStage.Connect;
        return true;
    }

    /// <summary>
    /// Returns false when the flag already has that value, so the caller can tell that nothing
    /// changed.
    /// </summary>
    public static bool SetRememberBroker(OnboardingEntity entity, bool remember)
    {
        if (entity.RememberBroker == remember)
        {
            return false;
        }

        entity.RememberBroker = remember;
        return true;
    }

    /// <summary>
    /// The broker a log-in should go through: the status's broker when one is still needed and
    /// known, otherwise whatever the backend is already configured for (<paramref name="activeBroker"/>).
    /// </summary>
    public static BrokerKind GetLastBroker(this OnboardingStatusDto status, BrokerKind activeBroker) =>
        status.NeedsBroker && status.Broker is { } broker ? broker : activeBroker;

    /// <summary>
    /// Starts the tutorial once a broker is connected. No-op outside the ChooseBroker and Connect
    /// stages: a login requested from anywhere else never pops a tutorial up unasked.
    /// </summary>
    public static bool Connected(OnboardingEntity entity, BrokerKind broker)
    {
        // Also accepted straight from ChooseBroker, so a connection can start the tutorial without
        // passing through Connect.
        if (entity.Stage is not (OnboardingStage.ChooseBroker or OnboardingStage.Connect))
        {
            return false;
        }

        // Overwrites any earlier choice with the broker that actually connected.
        entity.Broker = broker;
        entity.Stage  = OnboardingStage.Tutorial;
        // The tutorial always opens on the first entry of Steps, which is Welcome.
        entity.Step   = Steps[0].Step;
        return true;
    }

    /// <summary>Moves to the next step, or completes the tutorial after the last one. No-op outside Tutorial.</summary>
    public static bool Next(OnboardingEntity entity)
    {
        // Next, Back and Skip all refuse outside Tutorial, so a stray call after completion cannot
        // reopen the tour.
        if (entity.Stage != OnboardingStage.Tutorial)
        {
            return false;
        }

        // An unknown step counts as index 0, so Next moves it to the second step. At Finish (index
        // 13), next becomes 14.
        int next = IndexOf(entity.Step) + 1;
        // A next index of 14 or more equals Steps.Count, so it ends the tour instead of indexing
        // past the list.
        if (next >= Steps.Count)
        {
            // Finishing the last step records Completed, which is kept apart from Skipped.
            entity.Stage = OnboardingStage.Completed;
            // Step is cleared once the tour is over; CreateStatus does not read it outside
            // Tutorial.
            entity.Step = null;
        }
        else
        {
            entity.Step = Steps[next].Step;
        }

        return true;
    }

    /// <summary>
    /// Steps back one place. For example, Menu (index 1) goes back to Welcome (index 0).
    /// </summary>
    public static bool Back(OnboardingEntity entity)
    {
        if (entity.Stage != OnboardingStage.Tutorial)
        {
            return false;
        }

        // On the first step, or on an unknown step, this gives -1.
        int previous = IndexOf(entity.Step) - 1;
        if (previous < 0)
        {
            // Back from the first step returns false and changes nothing; unlike Next, it never
            // changes the stage.
            return false;
        }

        entity.Step = Steps[previous].Step;
        return true;
    }

    /// <summary>
    /// Ends the tour early. Restart can bring it back later, because Skipped is not refused there.
    /// </summary>
    public static bool Skip(OnboardingEntity entity)
    {
        if (entity.Stage != OnboardingStage.Tutorial)
        {
            return false;
        }

        // Clears the step in the same way that completion does.
        entity.Stage = OnboardingStage.Skipped;
        entity.Step  = null;
        return true;
    }

    /// <summary>Reruns the tutorial from the first step; no-op before a connection exists.</summary>
    public static bool Restart(OnboardingEntity entity)
    {
        // Refused only before a connection. Any other stage restarts the tour: Tutorial, Completed
        // and Skipped all do.
        if (entity.Stage is OnboardingStage.ChooseBroker or OnboardingStage.Connect)
        {
            return false;
        }

        // A restart from inside the tutorial rewinds to the first step and returns true, even when
        // that step is already showing.
        entity.Stage = OnboardingStage.Tutorial;
        entity.Step  = Steps[0].Step;
        return true;
    }

    /// <summary>
    /// Whether a successful action advances the tutorial: the step that is showing waits for
    /// exactly that action.
    /// </summary>
    public static bool Completes(OnboardingEntity entity, TutorialAction action) =>
        entity.Stage == OnboardingStage.Tutorial
        && action != TutorialAction.None
        && Steps[IndexOf(entity.Step)].WaitsFor == action;
}
