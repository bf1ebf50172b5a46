/*
 * Backs a ticket form that logs the user in when needed, builds a CreateTicketRequest from the
 * form fields, sends it through the ticket manager, and then shows either the created ticket's
 * link or an error. Observable fields raise change notifications that re-check whether
 * SubmitCommand and LogOutCommand can run and refresh derived display properties such as
 * SubmitText and IsCreated. SubmitAsync and LogOutAsync both set IsSubmitting while they run,
 * which disables both commands, so the two cannot overlap. The log preview is reloaded from the
 * ticket manager when it is opened, and again when the selected line count changes while it is
 * open.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Avalonia.Media;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CYRINO.App.Helpers;
using CYRINO.App.ViewModels;
using CYRINO.Contracts.Constants;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IManagers;
using CYRINO.Contracts.Requests.AppAccount;
using CYRINO.Contracts.Requests.Tickets;
using DrabeTia.Exceptions;
using Microsoft.Extensions.Logging;

namespace CYRINO.App.Widgets.Ticket;

public partial class TicketViewModel : ViewModelBase
{
    private readonly ITicketManager _ticketManager;
    private readonly IAppAccountManager _appAccountManager;
    private readonly ILogger<TicketViewModel> _logger;

    public Uri SignUpUri { get; } = new("https://trading-desk.example/support/register");

    public TicketViewModel(
        ITicketManager ticketManager,
        IAppAccountManager appAccountManager,
        ILogger<TicketViewModel> logger)
    {
        _logger = logger;
        _ticketManager = ticketManager;
        _appAccountManager = appAccountManager;
        // Username starts from the account manager's stored value. Null means logged out, and that
        // decides IsLoggedIn, SubmitText and which commands are enabled.
        Username = appAccountManager.GetUsername();
    }

    public IReadOnlyList<int> LogLineCounts => TicketConstants.LogLineCounts;
    public int MaxTitleLength => 256;
    public int MaxEmailLength => 320;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(SubmitCommand))]
    [NotifyCanExecuteChangedFor(nameof(LogOutCommand))]
    [NotifyPropertyChangedFor(nameof(IsLoggedIn))]
    [NotifyPropertyChangedFor(nameof(LoggedInText))]
    [NotifyPropertyChangedFor(nameof(SubmitText))]
    private string? _username;

    public bool IsLoggedIn => Username != null;

    public string? LoggedInText => Username != null ? $"Sending as {Username}" : null;

    /// <summary>
    /// While a submission is running, the stage text replaces the idle label, so the button reads
    /// "Logging in…" or "Sending…".
    /// </summary>
    public string SubmitText => SubmitStageText ?? (IsLoggedIn ? "Send report" : "Log in and send");

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(SubmitText))]
    private string? _submitStageText;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(SubmitCommand))]
    private string? _accountEmail;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(SubmitCommand))]
    private string? _password;

    /// <summary>
    /// IsBug and IsFeature are independent flags. If both are set, BuildRequest picks Bug.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasType))]
    [NotifyCanExecuteChangedFor(nameof(SubmitCommand))]
    private bool _isBug;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasType))]
    [NotifyCanExecuteChangedFor(nameof(SubmitCommand))]
    private bool _isFeature;

    public bool HasType => IsBug || IsFeature;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(SubmitCommand))]
    private string? _title;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(SubmitCommand))]
    private string? _stepsToReproduce;

    [ObservableProperty] private string? _workaround;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(SubmitCommand))]
    private string? _wanted;

    [ObservableProperty] private bool _attachLogs = true;

    [ObservableProperty] private int _selectedLogLineCount = 500;

    [ObservableProperty]
    private bool _isLogPreviewOpen;

    [ObservableProperty]
    private string _logPreview = string.Empty;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(SubmitCommand))]
    [NotifyCanExecuteChangedFor(nameof(LogOutCommand))]
    private bool _isSubmitting;

    [ObservableProperty]
    private string? _errorText;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsCreated))]
    [NotifyCanExecuteChangedFor(nameof(SubmitCommand))]
    private Uri? _createdUri;

    public bool IsCreated => CreatedUri != null;

    [ObservableProperty] private string? _createdText;

    [ObservableProperty] private string? _createdNoteText;

    [RelayCommand(CanExecute = nameof(CanSubmit))]
    private async Task SubmitAsync()
    {
        // IsSubmitting is set before the first await, so both commands are disabled before any
        // network call starts.
        IsSubmitting = true;
        ErrorText = null;

        try
        {
            if (!IsLoggedIn)
            {
                SubmitStageText = "Logging in…";

                var logIn = await _appAccountManager.LogInAsync(new AccountLogInRequest
                {
                    Email = AccountEmail,
                    Password = Password
                });

                if (!logIn.IsSuccess)
                {
                    ErrorText = logIn.Error;
                    // Returning early still runs the finally block, which clears the stage text
                    // and IsSubmitting. The password stays in the form so the user can correct it
                    // and retry.
                    return;
                }

                Password = null;
                Username = logIn.Username;
            }

            // Keeps the name used for sending so it can refill the email field if the server asks
            // for a new login.
            var username = Username;
            SubmitStageText = "Sending…";
            var result = await _ticketManager.CreateAsync(BuildRequest());

            // Success means a URL that parses as absolute. A missing or relative URL falls to the
            // error branch. A non-null CreatedUri keeps SubmitCommand disabled from then on,
            // because CanSubmit requires it to be null.
            if (result.Url != null && Uri.TryCreate(result.Url, UriKind.Absolute, out var createdUri))
            {
                CreatedUri = createdUri;
                CreatedText = $"Ticket #{result.Number} sent to TalroZa.";
                CreatedNoteText = BuildCreatedNote(result.DroppedLogLines);
            }
            else
            {
                ErrorText = result.Error;

                if (result.NeedsLogIn)
                {
                    // Re-reads the stored username. If it is now null, the form returns to the
                    // email and password path, and an empty email field gets the earlier username.
                    Username = _appAccountManager.GetUsername();

                    if (Username == null && string.IsNullOrWhiteSpace(AccountEmail))
                    {
                        AccountEmail = username;
                    }
                }
            }
        }
        catch (DrabeTiaBadRequestException badRequestException)
        {
            // Only bad-request exceptions are turned into an error message here. Other exceptions
            // propagate after the finally block resets the form state.
            _logger.LogCaught(badRequestException, LogLevel.Information);
            ErrorText = badRequestException.ToUserMessage();
        }
        finally
        {
            SubmitStageText = null;
            IsSubmitting = false;
        }
    }

    /// <summary>
    /// A logged-out user needs a non-blank email and a non-empty password. Each evaluation builds a
    /// full request so that TicketHelpers can check the required fields.
    /// </summary>
    private bool CanSubmit() =>
        !IsSubmitting
        && CreatedUri == null
        && (IsLoggedIn || (!string.IsNullOrWhiteSpace(AccountEmail) && !string.IsNullOrEmpty(Password)))
        && TicketHelpers.HasRequiredFields(BuildRequest());

    [RelayCommand(CanExecute = nameof(CanLogOut))]
    private async Task LogOutAsync()
    {
        IsSubmitting = true;
        ErrorText = null;

        try
        {
            await _appAccountManager.LogOutAsync();
            Username = _appAccountManager.GetUsername();
        }
        finally
        {
            IsSubmitting = false;
        }
    }

    private bool CanLogOut() => IsLoggedIn && !IsSubmitting;

    /// <summary>
    /// Type is null when neither checkbox is ticked.
    /// </summary>
    private CreateTicketRequest BuildRequest() => new()
    {
        Type = IsBug ? TicketType.Bug : IsFeature ? TicketType.Feature : null,
        Title = Title,
        StepsToReproduce = StepsToReproduce,
        Workaround = Workaround,
        Wanted = Wanted,
        AttachLogs = AttachLogs,
        LogLineCount = SelectedLogLineCount
    };
    
    private void LoadLogPreview()
    {
        var lines = _ticketManager.GetLogLines(SelectedLogLineCount);
        // An empty log shows a placeholder sentence instead of a blank preview.
        LogPreview = lines.Count == 0
            ? "The message log is empty."
            : string.Join(Environment.NewLine, lines);
    }

    /// <summary>
    /// For example, 120 dropped lines give "The oldest 120 log lines were left out…". Zero or a
    /// negative count gives no note.
    /// </summary>
    private static string? BuildCreatedNote(int droppedLogLines) =>
        droppedLogLines <= 0 ? null : $"The oldest {droppedLogLines} log lines were left out to fit the size limit.";

    partial void OnSelectedLogLineCountChanged(int value)
    {
        // The log is read only while the preview is visible.
        if (IsLogPreviewOpen) LoadLogPreview();
    }

    partial void OnIsLogPreviewOpenChanged(bool value)
    {
        // Closing the preview keeps the last loaded text. Only opening it reloads.
        if (value) LoadLogPreview();
    }
}
