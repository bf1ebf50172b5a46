/*
 * Drives a community widget: signing in, the user's own communities, a paged and tag-filtered
 * search, creating and editing communities, tag administration, and a live chat for one community
 * at a time. Every manager result goes through Accept first, which drops the widget back to a
 * logged-out state when the result says a log-in is needed. Only one chat is open at a time:
 * OpenChat closes the previous one, and the chat's token source, subscribed id and message lists
 * are cleared together by CloseChat. Manager and account events are posted to the Avalonia UI
 * thread and ignored once Dispose has run. Responses that arrive late are dropped by checking that
 * Selected or _browseVersion is still what it was when the request started.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Threading;
using CYRINO.App.Helpers;
using CYRINO.App.ViewModels;
using CYRINO.App.Stores;
using CYRINO.Contracts.Dtos;
using CYRINO.Contracts.Dtos.Community;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IManagers;
using CYRINO.Contracts.Requests.Community;
using DrabeTia.Exceptions;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using CYRINO.App.Workspace;

namespace CYRINO.App.Widgets.Community;

public partial class CommunityViewModel : ViewModelBase, IWidgetVisibility, IDisposable
{
    public Uri SignUpUri { get; } = new("https://portal.example/support/register");

    /// <summary>
    /// These come from the constructor, and the two managers are also event sources: the
    /// constructor subscribes to them and Dispose unsubscribes.
    /// </summary>
    private readonly ICommunityManager _communityManager;
    private readonly IAppAccountManager _appAccountManager;
    private readonly DisplayTimeStore _displayTime;
    private readonly ILogger<CommunityViewModel> _logger;

    /// <summary>
    /// Ids of the rows in Messages, index for index, so Merge can insert a row and its id at the
    /// same position. The first entry is the BeforeId cursor that LoadOlderAsync uses.
    /// </summary>
    private readonly List<long> _messageIds = [];
    /// <summary>
    /// The full tag list from the last load. It is replaced rather than changed in place, and it
    /// feeds TagItems and all three option collections.
    /// </summary>
    private List<CommunityTagDto> _tags = [];
    /// <summary>
    /// Token source for the open chat's message loads. CloseChat cancels and disposes it, so loads
    /// started for a chat that has since closed end with OperationCanceledException.
    /// </summary>
    private CancellationTokenSource? _chat;
    /// <summary>
    /// Community whose live messages are subscribed. CloseChat unsubscribes it, unless OpenChat
    /// cleared it first so that it can hand the old id to SubscribeThenLoadAsync.
    /// </summary>
    private long? _subscribedId;
    /// <summary>
    /// Set only while this user's own delete request runs, so that OnCommunityDeleted does not show
    /// a "deleted by its admin" notice for it.
    /// </summary>
    private long? _deletingId;
    /// <summary>
    /// Last browse page that loaded successfully; LoadMoreAsync asks for the page after it.
    /// </summary>
    private int _browsePage;
    /// <summary>
    /// Raised by each page-1 load, and a response is used only if the value still matches. For
    /// example, search A starts as version 3, then a filter change starts search B as version 4.
    /// When A's answer comes back, 3 != 4, so it is dropped, and its finally leaves IsSearching set
    /// for B.
    /// </summary>
    private int _browseVersion;
    /// <summary>
    /// True while RefreshTagOptions rebuilds TagFilters, so the re-selection that rebuild causes
    /// does not start a new search.
    /// </summary>
    private bool _refreshingFilters;
    private bool _disposed;

    /// <summary>
    /// The first entry always carries no tag, here and after every rebuild, so with it selected a
    /// search sends no TagId.
    /// </summary>
    public ObservableCollection<CommunityTagFilterOption> TagFilters { get; } = [];
    public ObservableCollection<CommunityTagDto> CreateTagOptions { get; } = [];
    public ObservableCollection<CommunityTagItemViewModel> TagItems { get; } = [];
    public ObservableCollection<CommunityItemViewModel> MyCommunities { get; } = [];
    public ObservableCollection<CommunityItemViewModel> BrowseResults { get; } = [];
    public ObservableCollection<CommunityTagDto> EditTagOptions { get; } = [];
    public ObservableCollection<CommunityMessageRowViewModel> Messages { get; } = [];

    /// <summary>
    /// The constructor wires up the events, seeds the tag filter and takes the current log-in
    /// state. If already logged in, it starts the session load without awaiting it, so data arrives
    /// after the constructor returns.
    /// </summary>
    public CommunityViewModel(
        ICommunityManager communityManager,
        IAppAccountManager appAccountManager,
        DisplayTimeStore displayTime,
        ILogger<CommunityViewModel> logger)
    {
        _communityManager = communityManager;
        _appAccountManager = appAccountManager;
        _displayTime = displayTime;
        _logger = logger;

        communityManager.MessageReceived += OnMessageReceived;
        communityManager.CommunityDeleted += OnCommunityDeleted;
        communityManager.CommunityUpdated += OnCommunityUpdated;
        communityManager.Reconnected += OnReconnected;
        appAccountManager.SessionEnded += OnSessionEnded;

        // Selecting this entry sets no tag filter, and it is the fallback whenever a previously
        // selected tag disappears.
        TagFilters.Add(new CommunityTagFilterOption(null));
        SelectedTagFilter = TagFilters[0];

        IsLoggedIn = communityManager.IsLoggedIn;
        AccountEmail = appAccountManager.GetUsername();

        if (IsLoggedIn)
            LoadSessionAsync();
    }

    /// <summary>
    /// Input limits for the view to enforce; this class itself checks only for blank values.
    /// </summary>
    public int MaxNameLength => 50;
    public int MaxDescriptionLength => 500;
    public int MaxMessageLength => 2000;
    public int MaxTagNameLength => 30;
    public int MaxEmailLength => 320;

    public string NameHint => "3 to 50 characters, unique. At most 5 new communities a day.";

    #region logging in

    /// <summary>
    /// Each of these properties re-evaluates CanLogIn, so the command enables as soon as email and
    /// password are filled in and no log-in is running.
    /// </summary>
    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(LogInCommand))]
    private bool isLoggedIn;

    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(LogInCommand))]
    private string? accountEmail;

    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(LogInCommand))]
    private string? password;

    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(LogInCommand))]
    private bool isLoggingIn;

    [ObservableProperty]
    private string? logInError;

    /// <summary>
    /// On a failed result the error is shown and the user stays logged out. On success the password
    /// is cleared and BecomeLoggedIn starts the session load. Only the bad-request exception is
    /// turned into a message; IsLoggingIn is reset either way.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanLogIn))]
    private async Task LogInAsync()
    {
        IsLoggingIn = true;
        LogInError = null;

        try
        {
            var result = await _appAccountManager.LogInAsync(new()
            {
                Email = AccountEmail,
                Password = Password
            }, default);

            if (!result.IsSuccess)
            {
                LogInError = result.Error;
                return;
            }

            // Cleared before BecomeLoggedIn, which also disables the command because IsLoggedIn
            // becomes true.
            Password = null;
            BecomeLoggedIn();
        }
        catch (DrabeTiaBadRequestException ex)
        {
            LogHelpers.LogCaught(_logger, ex, LogLevel.Information);
            LogInError = ErrorMessageHelpers.ToUserMessage(ex);
        }
        finally
        {
            IsLoggingIn = false;
        }
    }

    /// <summary>
    /// The email must contain non-white characters, while the password only has to be non-empty, so
    /// a password made of spaces is accepted.
    /// </summary>
    private bool CanLogIn() => !IsLoggedIn && !IsLoggingIn && !string.IsNullOrWhiteSpace(AccountEmail) && !string.IsNullOrEmpty(Password);

    #endregion

    #region navigation

    /// <summary>
    /// Each Is…Page flag is computed from this value, so every one of them is notified whenever the
    /// page changes.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(IsMinePage)), NotifyPropertyChangedFor(nameof(IsBrowsePage)),
     NotifyPropertyChangedFor(nameof(IsCreatePage)), NotifyPropertyChangedFor(nameof(IsChatPage)),
     NotifyPropertyChangedFor(nameof(IsEditPage)), NotifyPropertyChangedFor(nameof(IsTagsPage)), NotifyPropertyChangedFor(nameof(IsListPage))]
    private CommunityPage page = CommunityPage.Mine;

    public bool IsMinePage => Page == CommunityPage.Mine;
    public bool IsBrowsePage => Page == CommunityPage.Browse;
    public bool IsCreatePage => Page == CommunityPage.Create;
    public bool IsChatPage => Page == CommunityPage.Chat;
    public bool IsEditPage => Page == CommunityPage.Edit;
    public bool IsTagsPage => Page == CommunityPage.Tags;
    /// <summary>
    /// True for Mine, Browse, Create and Tags, meaning every page except a single community's chat
    /// or edit form.
    /// </summary>
    public bool IsListPage => Page is not (CommunityPage.Chat or CommunityPage.Edit);

    [ObservableProperty, NotifyPropertyChangedFor(nameof(CanEdit)), NotifyCanExecuteChangedFor(nameof(EditCommand))]
    private bool isLtAdmin;

    /// <summary>
    /// Pinning, tag commands and the pickable tags all depend on this flag. So on every change it
    /// updates CanPin on every listed item and on Selected, re-checks both tag commands, and
    /// rebuilds the tag options. Losing the flag while on the Tags page sends the user back to
    /// Mine.
    /// </summary>
    partial void OnIsLtAdminChanged(bool value)
    {
        foreach (var community in MyCommunities.Concat(BrowseResults))
            community.CanPin = value;

        if (Selected != null)
            Selected.CanPin = value;

        AddTagCommand.NotifyCanExecuteChanged();
        DeleteTagCommand.NotifyCanExecuteChanged();

        RefreshTagOptions();

        if (!value && Page == CommunityPage.Tags)
            Page = CommunityPage.Mine;
    }

    #endregion

    #region tags

    [ObservableProperty]
    private CommunityTagFilterOption? selectedTagFilter;

    partial void OnSelectedTagFilterChanged(CommunityTagFilterOption? value)
    {
        // A filter change reloads page 1, but only after a first search has happened and not while
        // RefreshTagOptions is re-selecting. The load is started without being awaited.
        if (!_refreshingFilters && IsLoggedIn && HasSearched)
            LoadBrowsePageAsync(1);
    }

    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(AddTagCommand))]
    private string? newTagName;

    [ObservableProperty]
    private bool newTagIsLtOnly;

    /// <summary>
    /// Shared by adding and deleting tags, so neither can start while a tag save is in flight.
    /// </summary>
    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(AddTagCommand)), NotifyCanExecuteChangedFor(nameof(DeleteTagCommand))]
    private bool isSavingTag;

    [ObservableProperty]
    private string? tagsError;

    public string TagNameHint => "2 to 30 characters. An CYRINO-only tag can only be given by Northgate Systems admins and shows as Northgate Systems's.";

    /// <summary>
    /// A notice rather than an error, such as a chat that was deleted or left.
    /// </summary>
    [ObservableProperty]
    private string? noticeText;

    /// <summary>
    /// Many flags and commands depend on which community is open, so all of them are refreshed when
    /// it changes, including when CloseChat sets it to null.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(CanLeave)), NotifyPropertyChangedFor(nameof(CanDelete)), NotifyPropertyChangedFor(nameof(CanEdit)),
     NotifyCanExecuteChangedFor(nameof(EditCommand)), NotifyCanExecuteChangedFor(nameof(SendCommand)), NotifyCanExecuteChangedFor(nameof(LeaveCommand)), NotifyCanExecuteChangedFor(nameof(DeleteCommand))]
    private CommunityItemViewModel? selected;

    /// <summary>
    /// Shared by Send, Leave and Delete, so only one of these chat actions runs at a time.
    /// </summary>
    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(SendCommand)), NotifyCanExecuteChangedFor(nameof(LeaveCommand)), NotifyCanExecuteChangedFor(nameof(DeleteCommand))]
    private bool isBusy;

    [ObservableProperty]
    private string? chatError;

    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(SendCommand))]
    private string? draft;

    /// <summary>
    /// Admins cannot leave; they can only delete. Non-admins can only leave.
    /// </summary>
    public bool CanLeave => Selected is { IsAdmin: false };

    public bool CanDelete => Selected is { IsAdmin: true };

    /// <summary>
    /// Editing is open to the community's admin, or to anyone with IsLtAdmin even if they do not
    /// administer the community.
    /// </summary>
    public bool CanEdit => Selected is { } selectedCommunity && (selectedCommunity.IsAdmin || IsLtAdmin);

    /// <summary>
    /// The open community is captured before the await. The reply is merged only if that same item
    /// is still Selected, because the user may have switched chats in the meantime. If the message
    /// also arrives through MessageReceived, Merge skips it whenever FindInsertIndex returns a
    /// negative index.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanSend))]
    private async Task SendAsync()
    {
        var community = Selected;
        if (community is null) return;

        IsBusy = true;
        ChatError = null;

        try
        {
            var result = await _communityManager.SendMessageAsync(new()
            {
                CommunityId = community.Id,
                Text = Draft
            }, default);

            // Accept runs first so that a log-in failure is handled. A success without a value
            // counts as a failure.
            if (!Accept(result) || result.Value is not { } message)
            {
                HandleChatFailure(community, result);
                return;
            }

            // The draft is cleared only on success, so text that failed to send stays in the box.
            Draft = null;

            if (Selected == community)
                Merge(community, [message]);
        }
        catch (DrabeTiaBadRequestException ex)
        {
            LogHelpers.LogCaught(_logger, ex, LogLevel.Information);
            ChatError = ErrorMessageHelpers.ToUserMessage(ex);
        }
        finally
        {
            IsBusy = false;
        }
    }

    private bool CanSend() => Selected != null && !IsBusy && !string.IsNullOrWhiteSpace(Draft);

    /// <summary>
    /// The local state is updated without reloading: membership off, member count down, and the
    /// community removed from Mine. The chat then closes with a notice. No exception is caught
    /// here, but IsBusy is still reset.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanLeaveNow))]
    private async Task LeaveAsync()
    {
        var community = Selected;
        if (community is null) return;

        IsBusy = true;
        ChatError = null;

        try
        {
            var result = await _communityManager.LeaveAsync(community.Id, default);

            if (!Accept(result))
            {
                HandleChatFailure(community, result);
                return;
            }

            community.IsMember = false;
            // The count is clamped, so a count of 0 stays 0 instead of becoming -1.
            community.MemberCount = Math.Max(0, community.MemberCount - 1);

            RemoveFromMine(community.Id);
            // CloseChat sets Selected to null, which is why the notice uses the captured local
            // variable.
            CloseChat();
            Page = CommunityPage.Mine;
            NoticeText = $"You left “{community.Name}”.";
        }
        finally
        {
            IsBusy = false;
        }
    }

    private bool CanLeaveNow() => CanLeave && !IsBusy;

    [RelayCommand(CanExecute = nameof(CanDeleteNow))]
    private async Task DeleteAsync()
    {
        var community = Selected;
        if (community is null) return;

        IsBusy = true;
        ChatError = null;
        // The id is set before the request so that a CommunityDeleted event handled during the
        // call is recognised as this user's own delete. If the event is handled after the finally
        // clears it, the community is already gone from MyCommunities and Selected, so the name
        // lookup yields null and no notice is shown either.
        _deletingId = community.Id;

        try
        {
            var result = await _communityManager.DeleteAsync(community.Id, default);

            if (!Accept(result))
            {
                HandleChatFailure(community, result);
                return;
            }

            RemoveCommunity(community.Id, $"“{community.Name}” was deleted.");
        }
        finally
        {
            _deletingId = null;
            IsBusy = false;
        }
    }

    private bool CanDeleteNow() => CanDelete && !IsBusy;

    #endregion

    #region edit

    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(SaveEditCommand))]
    private string? editName;

    [ObservableProperty]
    private string? editDescription;

    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(SaveEditCommand))]
    private CommunityTagDto? editTag;

    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(SaveEditCommand))]
    private bool isSavingEdit;

    [ObservableProperty]
    private string? editError;

    /// <summary>
    /// The form is filled from the selected item and the page switches right away. Tags are loaded
    /// only if none are loaded yet. Edit options are built only if the same community is still
    /// selected after that await.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanEdit))]
    private async Task EditAsync()
    {
        var community = Selected;
        if (community is null) return;

        EditName = community.Name;
        EditDescription = community.Description;
        EditError = null;
        Page = CommunityPage.Edit;

        if (_tags.Count == 0)
            await LoadTagsAsync();

        if (Selected == community)
            RefreshEditTagOptions(community.Tag?.Id);
    }

    /// <summary>
    /// When the community is not found, it is removed everywhere with the error as the notice; any
    /// other failure stays on the form. On success every shown copy is updated, and the page
    /// returns to the chat only if the user is still on this community's edit form.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanSaveEdit))]
    private async Task SaveEditAsync()
    {
        var community = Selected;
        if (community is null) return;

        IsSavingEdit = true;
        EditError = null;

        try
        {
            var result = await _communityManager.UpdateAsync(new()
            {
                CommunityId = community.Id,
                Name = EditName,
                Description = EditDescription,
                TagId = EditTag?.Id
            }, default);

            if (!Accept(result) || result.Value is not { } updated)
            {
                if (result.IsNotFound)
                    RemoveCommunity(community.Id, result.Error);
                else
                    EditError = result.Error;

                return;
            }

            ApplyUpdate(updated);

            if (Selected == community && Page == CommunityPage.Edit)
                Page = CommunityPage.Chat;
        }
        catch (DrabeTiaBadRequestException ex)
        {
            LogHelpers.LogCaught(_logger, ex, LogLevel.Information);
            EditError = ErrorMessageHelpers.ToUserMessage(ex);
        }
        finally
        {
            IsSavingEdit = false;
        }
    }

    /// <summary>
    /// With no tag picked, saving is not possible; this can happen when RefreshEditTagOptions finds
    /// no option matching the id.
    /// </summary>
    private bool CanSaveEdit() => !IsSavingEdit && !string.IsNullOrWhiteSpace(EditName) && EditTag != null;

    [RelayCommand]
    private void CancelEdit()
    {
        EditError = null;

        // With nothing selected, the page stays where it is.
        if (Selected != null)
            Page = CommunityPage.Chat;
    }

    #endregion

    #region mine

    [ObservableProperty, NotifyPropertyChangedFor(nameof(IsMineEmpty))]
    private bool isLoadingMine;

    [ObservableProperty]
    private string? mineError;

    /// <summary>
    /// The collection does not notify this property on its own, so every place here that changes
    /// MyCommunities raises it by hand.
    /// </summary>
    public bool IsMineEmpty => !IsLoadingMine && MyCommunities.Count == 0;

    /// <summary>
    /// Leaving any chat and reloading the list from the server happens on every visit, not only the
    /// first.
    /// </summary>
    [RelayCommand]
    private async Task ShowMineAsync()
    {
        CloseChat();
        Page = CommunityPage.Mine;

        await LoadMineAsync();
    }

    #endregion

    #region browse

    [ObservableProperty]
    private string? searchText;

    /// <summary>
    /// Both search commands are disabled while any page is loading.
    /// </summary>
    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(SearchCommand)), NotifyCanExecuteChangedFor(nameof(LoadMoreCommand)),
     NotifyPropertyChangedFor(nameof(IsBrowseEmpty))]
    private bool isSearching;

    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(LoadMoreCommand))]
    private bool hasMoreResults;

    [ObservableProperty]
    private string? browseError;

    /// <summary>
    /// True once a search has come back, so the empty state isn't shown before anything has been asked.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(IsBrowseEmpty))]
    private bool hasSearched;

    /// <summary>
    /// Shows the empty state only after a search has finished and returned nothing.
    /// </summary>
    public bool IsBrowseEmpty => HasSearched && !IsSearching && BrowseResults.Count == 0;

    [RelayCommand]
    private async Task ShowBrowseAsync()
    {
        CloseChat();
        NoticeText = null;
        Page = CommunityPage.Browse;

        // Only the first visit searches automatically; later visits keep the earlier results.
        if (!HasSearched)
            await SearchAsync();
    }

    [RelayCommand(CanExecute = nameof(CanSearch))]
    private Task SearchAsync() => LoadBrowsePageAsync(1);

    private bool CanSearch() => !IsSearching;

    [RelayCommand(CanExecute = nameof(CanLoadMore))]
    private Task LoadMoreAsync() => LoadBrowsePageAsync(_browsePage + 1);

    private bool CanLoadMore() => HasMoreResults && !IsSearching;

    #endregion

    #region create

    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(CreateCommand))]
    private string? newName;

    [ObservableProperty]
    private string? newDescription;

    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(CreateCommand))]
    private CommunityTagDto? newTag;

    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(CreateCommand))]
    private bool isCreating;

    [ObservableProperty]
    private string? createError;

    /// <summary>
    /// Tags are reloaded on every visit, so the tag choices reflect changes made elsewhere.
    /// </summary>
    [RelayCommand]
    private async Task ShowCreateAsync()
    {
        CloseChat();
        NoticeText = null;
        CreateError = null;
        Page = CommunityPage.Create;

        await LoadTagsAsync();
    }

    /// <summary>
    /// On success the form is cleared, the new community goes to the top of Mine, and its chat
    /// opens.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanCreate))]
    private async Task CreateAsync()
    {
        IsCreating = true;
        CreateError = null;

        try
        {
            var result = await _communityManager.CreateAsync(new()
            {
                Name = NewName,
                Description = NewDescription,
                TagId = NewTag?.Id
            }, default);

            if (!Accept(result) || result.Value is not { } community)
            {
                CreateError = result.Error;
                return;
            }

            NewName = null;
            NewDescription = null;
            NewTag = null;

            var item = CreateItem(community);
            // Inserted at the top rather than in name order; the next LoadMineAsync sorts the list
            // by name again.
            MyCommunities.Insert(0, item);
            OnPropertyChanged(nameof(IsMineEmpty));

            OpenChat(item);
        }
        catch (DrabeTiaBadRequestException ex)
        {
            LogHelpers.LogCaught(_logger, ex, LogLevel.Information);
            CreateError = ErrorMessageHelpers.ToUserMessage(ex);
        }
        finally
        {
            IsCreating = false;
        }
    }

    private bool CanCreate() => !IsCreating && !string.IsNullOrWhiteSpace(NewName) && NewTag != null;

    #endregion

    #region tags page

    /// <summary>
    /// The saved tag is added to _tags through SortTags, and its row goes into TagItems at a
    /// name-ordered position. Then every tag option is rebuilt.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanAddTag))]
    private async Task AddTagAsync()
    {
        IsSavingTag = true;
        TagsError = null;

        try
        {
            var result = await _communityManager.SaveTagAsync(new() { Name = NewTagName, IsLtOnly = NewTagIsLtOnly }, default);

            if (!Accept(result) || result.Value is not { } added)
            {
                TagsError = result.Error;
                return;
            }

            NewTagName = null;
            NewTagIsLtOnly = false;

            _tags = CommunityHelpers.SortTags([.. _tags, added]);

            // Counts rows whose name sorts at or before the new one, using culture-aware,
            // case-insensitive comparison. For rows "art" and "music" and a new tag "games", only
            // "art" counts, so the new row goes at index 1. This assumes TagItems is already in
            // name order by the same comparer.
            var index = TagItems.Count(x => StringComparer.CurrentCultureIgnoreCase.Compare(x.Tag.Name, added.Name) <= 0);
            TagItems.Insert(index, CreateTagItem(added));

            RefreshTagOptions();
        }
        catch (DrabeTiaBadRequestException ex)
        {
            LogHelpers.LogCaught(_logger, ex, LogLevel.Information);
            TagsError = ErrorMessageHelpers.ToUserMessage(ex);
        }
        finally
        {
            IsSavingTag = false;
        }
    }

    private bool CanAddTag() => IsLtAdmin && !IsSavingTag && !string.IsNullOrWhiteSpace(NewTagName);

    /// <summary>
    /// On success the tag is removed from both the rows and _tags, and the options are rebuilt. No
    /// exception is caught, but IsSavingTag is still reset.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanDeleteTag))]
    private async Task DeleteTagAsync(CommunityTagItemViewModel? tag)
    {
        if (tag is null) return;

        IsSavingTag = true;
        TagsError = null;

        try
        {
            var result = await _communityManager.DeleteTagAsync(tag.Id, default);

            if (!Accept(result))
            {
                TagsError = result.Error;
                return;
            }

            TagItems.Remove(tag);
            _tags = [.. _tags.Where(x => x.Id != tag.Id)];

            RefreshTagOptions();
        }
        finally
        {
            IsSavingTag = false;
        }
    }

    private bool CanDeleteTag(CommunityTagItemViewModel? tag) => IsLtAdmin && !IsSavingTag;

    [RelayCommand]
    private async Task ShowTagsAsync()
    {
        // Non-admins cannot reach this page, even if the command is run.
        if (!IsLtAdmin) return;

        CloseChat();
        NoticeText = null;
        TagsError = null;
        Page = CommunityPage.Tags;

        await LoadTagsAsync();
    }

    #endregion

    #region chat

    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(LoadOlderCommand)), NotifyPropertyChangedFor(nameof(IsChatEmpty))]
    private bool isLoadingMessages;

    /// <summary>
    /// Set only by LoadMessagesAsync and cleared by CloseChat.
    /// </summary>
    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(LoadOlderCommand))]
    private bool hasOlder;

    /// <summary>
    /// Like IsMineEmpty, this is raised by hand from Merge, since Messages does not notify it.
    /// </summary>
    public bool IsChatEmpty => !IsLoadingMessages && Messages.Count == 0;

    [RelayCommand(CanExecute = nameof(CanLoadOlder))]
    private async Task LoadOlderAsync()
    {
        var community = Selected;
        if (community is null || _messageIds.Count == 0) return;

        // The first id held is passed as BeforeId to fetch the page that comes before it.
        await LoadMessagesAsync(community, _messageIds[0]);
    }

    private bool CanLoadOlder() => HasOlder && !IsLoadingMessages;

    #endregion

    [RelayCommand]
    private async Task BackAsync() => await ShowMineAsync();

    /// <summary>
    /// Picks up a log-in made outside this widget (for example by another view on the same manager)
    /// when the widget is shown again.
    /// </summary>
    public void SetShown(bool isShown)
    {
        if (isShown && !IsLoggedIn && _communityManager.IsLoggedIn)
            BecomeLoggedIn();
    }

    /// <summary>
    /// Repeated calls do nothing. Handlers already posted to the UI thread check _disposed, so they
    /// do nothing after this either.
    /// </summary>
    public void Dispose()
    {
        if (_disposed) return;
        _disposed = true;

        _communityManager.MessageReceived -= OnMessageReceived;
        _communityManager.CommunityDeleted -= OnCommunityDeleted;
        _communityManager.CommunityUpdated -= OnCommunityUpdated;
        _communityManager.Reconnected -= OnReconnected;
        _appAccountManager.SessionEnded -= OnSessionEnded;

        CloseChat();
        GC.SuppressFinalize(this);
    }

    #region loading

    /// <summary>
    /// The order matters. LoadMeAsync sets IsLtAdmin after Mine is loaded, and its change handler
    /// then sets CanPin on those items. Tags load last, so the pickable tag options are built with
    /// the admin flag already known.
    /// </summary>
    private async Task LoadSessionAsync()
    {
        await LoadMineAsync();
        await LoadMeAsync();
        await LoadTagsAsync();
    }

    /// <summary>
    /// Any failure, including a missing value, leaves the user as a non-admin. The boolean from
    /// Accept is not needed here; it runs only for its log-in handling.
    /// </summary>
    private async Task LoadMeAsync()
    {
        if (!IsLoggedIn) return;

        try
        {
            var result = await _communityManager.GetMeAsync(default);

            Accept(result);
            IsLtAdmin = result.Value?.IsLtAdmin ?? false;
        }
        catch (Exception ex)
        {
            LogHelpers.LogCaught(_logger, ex, LogLevel.Warning);
            IsLtAdmin = false;
        }
    }

    /// <summary>
    /// On success the rows are rebuilt from scratch and all options refreshed. On failure the
    /// previous tags stay and only the error changes.
    /// </summary>
    private async Task LoadTagsAsync()
    {
        if (!IsLoggedIn) return;

        try
        {
            var result = await _communityManager.GetTagsAsync(default);

            if (!Accept(result) || result.Value is not { } tags)
            {
                TagsError = result.Error;
                return;
            }

            TagsError = null;
            _tags = [.. tags];
            TagItems.Clear();

            foreach (var tag in _tags)
                TagItems.Add(CreateTagItem(tag));

            RefreshTagOptions();
        }
        catch (Exception ex)
        {
            LogHelpers.LogCaught(_logger, ex, LogLevel.Warning);
            TagsError = ex.Message;
        }
    }

    /// <summary>
    /// The list is replaced only on success, so a failed reload keeps what was shown before.
    /// Results are ordered by name using culture-aware, case-insensitive comparison.
    /// </summary>
    private async Task LoadMineAsync()
    {
        if (!IsLoggedIn) return;

        IsLoadingMine = true;
        MineError = null;

        try
        {
            var result = await _communityManager.GetMineAsync(default);

            if (!Accept(result) || result.Value is not { } communities)
            {
                MineError = result.Error;
                return;
            }

            MyCommunities.Clear();

            foreach (var community in communities.OrderBy(x => x.Name, StringComparer.CurrentCultureIgnoreCase))
                MyCommunities.Add(CreateItem(community));
        }
        catch (Exception ex)
        {
            LogHelpers.LogCaught(_logger, ex, LogLevel.Warning);
            MineError = ex.Message;
        }
        finally
        {
            IsLoadingMine = false;
            OnPropertyChanged(nameof(IsMineEmpty));
        }
    }

    /// <summary>
    /// Page 1 clears the results, while later pages append to them. Ids already shown are skipped,
    /// because entries can shift between pages. After each load, pinned items are moved to the
    /// front. Only bad-request exceptions become messages.
    /// </summary>
    private async Task LoadBrowsePageAsync(int page)
    {
        var version = page == 1 ? ++_browseVersion : _browseVersion;

        IsSearching = true;
        BrowseError = null;

        try
        {
            var result = await _communityManager.SearchAsync(new()
            {
                Search = SearchText,
                TagId = SelectedTagFilter?.Tag?.Id,
                CurrentPage = page
            }, default);

            // Drops the response if a newer page-1 search has started since this one, whether this
            // was a first page or a load-more.
            if (version != _browseVersion) return;

            if (!Accept(result) || result.Value is not { } response)
            {
                BrowseError = result.Error;
                return;
            }

            if (page == 1)
                BrowseResults.Clear();

            foreach (var community in response.Payload)
                if (BrowseResults.All(x => x.Id != community.Id))
                    BrowseResults.Add(CreateItem(community));

            ReorderBrowse();

            _browsePage = page;
            // An empty page ends paging whatever the helper reports. Otherwise the helper decides
            // from the response and the number of items now shown.
            HasMoreResults = response.Payload.Count > 0 && CommunityHelpers.HasMorePages(response, BrowseResults.Count);

            HasSearched = true;
        }
        catch (DrabeTiaBadRequestException ex)
        {
            LogHelpers.LogCaught(_logger, ex, LogLevel.Information);
            BrowseError = ErrorMessageHelpers.ToUserMessage(ex);
        }
        finally
        {
            if (version == _browseVersion)
                IsSearching = false;

            OnPropertyChanged(nameof(IsBrowseEmpty));
        }
    }

    #endregion

    #region actions

    /// <summary>
    /// The target state is the opposite of the item's current state. On success every shown copy is
    /// updated and the browse list reordered. A not-found result removes the community. Any other
    /// error goes to the chat if this item is open, and to the browse page otherwise.
    /// </summary>
    private async Task TogglePinAsync(CommunityItemViewModel community)
    {
        var pin = !community.IsPinned;
        community.IsPinning = true;

        try
        {
            var result = await _communityManager.SetPinnedAsync(community.Id, pin, default);

            if (!Accept(result))
            {
                if (result.IsNotFound)
                    RemoveCommunity(community.Id, result.Error);
                else if (Selected == community)
                    ChatError = result.Error;
                else
                    BrowseError = result.Error;

                return;
            }

            foreach (var same in Find(community.Id))
                same.IsPinned = pin;

            ReorderBrowse();
        }
        finally
        {
            community.IsPinning = false;
        }
    }

    /// <summary>
    /// Saves a row's edits. The row is then reset to the server's version, that tag is replaced in
    /// _tags and the list re-sorted, and both lists' communities carrying the tag get the new
    /// version. Selected is not in this loop.
    /// </summary>
    private async Task SaveTagAsync(CommunityTagItemViewModel tag)
    {
        tag.IsBusy = true;
        TagsError = null;

        try
        {
            var result = await _communityManager.SaveTagAsync(new() { Id = tag.Id, Name = tag.Name, IsLtOnly = tag.IsLtOnly }, default);

            if (!Accept(result) || result.Value is not { } saved)
            {
                TagsError = result.Error;
                return;
            }

            tag.Reset(saved);

            _tags = CommunityHelpers.SortTags(_tags.Select(x => x.Id == saved.Id ? saved : x));

            RefreshTagOptions();

            foreach (var community in MyCommunities.Concat(BrowseResults))
            {
                if (community.Tag?.Id == saved.Id)
                    community.Tag = saved;
            }
        }
        catch (DrabeTiaBadRequestException ex)
        {
            LogHelpers.LogCaught(_logger, ex, LogLevel.Information);
            TagsError = ErrorMessageHelpers.ToUserMessage(ex);
        }
        finally
        {
            tag.IsBusy = false;
        }
    }

    /// <summary>
    /// Rebuilds the create, filter and edit choices from _tags, keeping each current pick by id. If
    /// the picked create tag is no longer offered, NewTag becomes null, which disables Create.
    /// </summary>
    private void RefreshTagOptions()
    {
        var newTagId = NewTag?.Id;

        CreateTagOptions.Clear();

        foreach (var tag in _tags.GetPickableTags(IsLtAdmin))
            CreateTagOptions.Add(tag);

        NewTag = CreateTagOptions.FirstOrDefault(x => x.Id == newTagId);

        var filterId = SelectedTagFilter?.Tag?.Id;

        // Stops OnSelectedTagFilterChanged from searching while the filter list is cleared and
        // refilled.
        _refreshingFilters = true;

        try
        {
            TagFilters.Clear();
            TagFilters.Add(new CommunityTagFilterOption(null));

            foreach (var tag in _tags)
                TagFilters.Add(new CommunityTagFilterOption(tag));

            // If the filtered tag is gone, the selection falls back to the untagged first entry.
            SelectedTagFilter = TagFilters.FirstOrDefault(x => x.Tag?.Id == filterId) ?? TagFilters[0];
        }
        finally
        {
            _refreshingFilters = false;
        }

        // The user's unsaved pick is preferred over the community's stored tag. The stored tag is
        // passed along so it stays on offer.
        if (Page == CommunityPage.Edit && Selected is { } community)
            RefreshEditTagOptions(EditTag?.Id ?? community.Tag?.Id, community.Tag);
    }

    /// <summary>
    /// The community's current tag is added to the choices even when GetPickableTags does not
    /// return it, so editing never forces a tag change. If pickedId matches no option, EditTag
    /// becomes null and saving is disabled.
    /// </summary>
    private void RefreshEditTagOptions(long? pickedId, CommunityTagDto? current = null)
    {
        current ??= Selected?.Tag;

        var tags = _tags.GetPickableTags(IsLtAdmin, current?.Id);

        if (current != null && tags.All(x => x.Id != current.Id))
            tags = CommunityHelpers.SortTags([.. tags, current]);

        EditTagOptions.Clear();

        foreach (var tag in tags)
            EditTagOptions.Add(tag);

        EditTag = EditTagOptions.FirstOrDefault(x => x.Id == pickedId);
    }

    /// <summary>
    /// Reorders in place with Move instead of clearing, so the existing item instances stay in the
    /// list. Each pass puts ordered[to] at index to; earlier slots are already final. For example,
    /// with the list [A, B, C] and ordered [B, A, C], the first pass moves B from 1 to 0, and the
    /// later passes find A and C already in place.
    /// </summary>
    private void ReorderBrowse()
    {
        var ordered = BrowseResults.PinnedFirst(x => x.IsPinned);

        for (var to = 0; to < ordered.Count; to++)
        {
            var from = BrowseResults.IndexOf(ordered[to]);

            if (from != to)
                BrowseResults.Move(from, to);
        }
    }

    /// <summary>
    /// One community can be shown by separate item instances in Mine and Browse, plus Selected.
    /// This collects all of them so updates reach every copy, and Distinct drops repeated entries,
    /// such as an item JoinAsync put in both lists.
    /// </summary>
    private List<CommunityItemViewModel> Find(long communityId)
    {
        var matches = MyCommunities.Concat(BrowseResults).Where(x => x.Id == communityId).ToList();

        if (Selected is { } selected && selected.Id == communityId)
            matches.Add(selected);

        return matches.Distinct().ToList();
    }

    private void ApplyUpdate(CommunityDto community)
    {
        foreach (var same in Find(community.Id))
            same.Apply(community);

        // When a tag filter is active and the update moves the community off that tag, it is
        // dropped from the browse results. It is then reordered, since its pinned state may also
        // have changed.
        if (SelectedTagFilter?.Tag is { } filter && community.Tag?.Id != filter.Id && BrowseResults.FirstOrDefault(x => x.Id == community.Id) is { } moved)
        {
            BrowseResults.Remove(moved);
            OnPropertyChanged(nameof(IsBrowseEmpty));
        }

        ReorderBrowse();
    }

    /// <summary>
    /// On success the item becomes a member and its count goes up. That same instance is appended
    /// to Mine if absent, and its chat opens. A not-found result shows the error and removes the
    /// community without a notice.
    /// </summary>
    private async Task JoinAsync(CommunityItemViewModel community)
    {
        community.IsJoining = true;
        BrowseError = null;

        try
        {
            var result = await _communityManager.JoinAsync(community.Id, default);

            if (!Accept(result))
            {
                BrowseError = result.Error;

                if (result.IsNotFound)
                    RemoveCommunity(community.Id, null);

                return;
            }

            community.IsMember = true;
            community.MemberCount++;

            if (MyCommunities.All(x => x.Id != community.Id))
            {
                MyCommunities.Add(community);
                OnPropertyChanged(nameof(IsMineEmpty));
            }

            OpenChat(community);
        }
        finally
        {
            community.IsJoining = false;
        }
    }

    private void Open(CommunityItemViewModel community)
    {
        // The open callback does nothing for non-members, who have to join first.
        if (!community.IsMember) return;

        OpenChat(community);
    }

    /// <summary>
    /// _subscribedId is cleared before CloseChat, so CloseChat does not unsubscribe. The old id
    /// goes to SubscribeThenLoadAsync instead, which unsubscribes only after the new subscription
    /// is made. A fresh token source replaces the one CloseChat cancelled. The load is not awaited.
    /// </summary>
    private void OpenChat(CommunityItemViewModel community)
    {
        var previous = _subscribedId;

        _subscribedId = null;

        CloseChat();

        NoticeText = null;
        ChatError = null;
        Selected = community;
        Page = CommunityPage.Chat;

        var cancellationTokenSource = new CancellationTokenSource();
        _chat = cancellationTokenSource;
        _subscribedId = community.Id;

        SubscribeThenLoadAsync(community, previous, cancellationTokenSource.Token);
    }

    private async Task SubscribeThenLoadAsync(CommunityItemViewModel community, long? previous, CancellationToken cancellationToken)
    {
        try
        {
            // Uses no token, so the subscription completes even if the chat closes right away. A
            // failure is only logged, and messages still load.
            await _communityManager.SubscribeAsync(community.Id, CancellationToken.None);
        }
        catch (Exception ex)
        {
            LogHelpers.LogCaught(_logger, ex, LogLevel.Warning);
        }

        if (previous is { } old)
            await UnsubscribeAsync(old);

        // Stops here if the chat was closed, or another one opened, during the subscribe calls.
        if (cancellationToken.IsCancellationRequested) return;

        await LoadMessagesAsync(community, null);
    }

    private async Task LoadMessagesAsync(CommunityItemViewModel community, long? beforeId)
    {
        // The token is taken from the chat that is open when the call is made, so closing that
        // chat cancels this request.
        var cancellationToken = _chat?.Token ?? CancellationToken.None;

        IsLoadingMessages = true;

        try
        {
            var result = await _communityManager.GetMessagesAsync(new()
            {
                CommunityId = community.Id,
                BeforeId = beforeId,
                Limit = 50
            }, cancellationToken);

            // A reply for a chat that is no longer open is ignored.
            if (Selected != community) return;

            if (!Accept(result) || result.Value is not { } messages)
            {
                HandleChatFailure(community, result);
                return;
            }

            Merge(community, messages);

            // Older pages always set HasOlder. A latest-page load sets it only while the list
            // holds no more than this page. For example, a first load of 30 leaves 30 ≤ 30, so
            // HasOlder becomes false. A reconnect reload returning 50 into 120 held ids leaves
            // HasOlder unchanged.
            if (beforeId != null || _messageIds.Count <= messages.Count)
                HasOlder = messages.Count >= 50;
        }
        catch (OperationCanceledException)
        {
            // The chat was closed, or another one opened, while this was on its way back.
        }
        catch (Exception ex)
        {
            LogHelpers.LogCaught(_logger, ex, LogLevel.Warning);

            if (Selected == community)
                ChatError = ex.Message;
        }
        finally
        {
            // If the chat changed, CloseChat has already reset this flag, and the new chat's load
            // may own it now.
            if (Selected == community)
                IsLoadingMessages = false;
        }
    }

    /// <summary>
    /// Adds messages in the position FindInsertIndex gives, keeping _messageIds and Messages index
    /// for index. A negative index skips the message, which is how repeats from sends, events and
    /// reloads are dropped. Each row records whether the author owns the community and a display
    /// time.
    /// </summary>
    private void Merge(CommunityItemViewModel community, IEnumerable<CommunityMessageDto> messages)
    {
        foreach (var message in messages)
        {
            // Messages for another community are skipped; a CommunityId of 0 is let through as
            // belonging to this chat.
            if (message.CommunityId != 0 && message.CommunityId != community.Id) continue;

            var index = CommunityHelpers.FindInsertIndex(_messageIds, message.Id);
            if (index < 0) continue;

            _messageIds.Insert(index, message.Id);
            Messages.Insert(index, new CommunityMessageRowViewModel(
                message,
                message.AuthorId == community.OwnerId,
                _displayTime.FormatDayTime(message.SentAt, "HH:mm", "d MMM HH:mm")));
        }

        OnPropertyChanged(nameof(IsChatEmpty));
    }

    private void CloseChat()
    {
        // Takes and nulls _chat in one step, so the same source is cancelled and disposed only
        // once.
        var cancellationTokenSource = Interlocked.Exchange(ref _chat, null);

        cancellationTokenSource?.Cancel();
        cancellationTokenSource?.Dispose();

        if (_subscribedId is { } communityId)
        {
            _subscribedId = null;
            // Not awaited; UnsubscribeAsync logs its own failures.
            _ = UnsubscribeAsync(communityId);
        }

        // Clearing Selected refreshes every command and flag tied to it.
        Selected = null;

        Messages.Clear();
        _messageIds.Clear();

        HasOlder = false;
        IsLoadingMessages = false;
        Draft = null;
        ChatError = null;
    }

    /// <summary>
    /// Failures are logged and swallowed, so closing or switching chats never throws from here.
    /// </summary>
    private async Task UnsubscribeAsync(long communityId)
    {
        try
        {
            await _communityManager.UnsubscribeAsync(communityId, default);
        }
        catch (Exception ex)
        {
            LogHelpers.LogCaught(_logger, ex, LogLevel.Warning);
        }
    }

    /// <summary>
    /// Must run before a result's value is read. A result needing log-in resets the log-in state,
    /// shows its error on the log-in form and closes the chat. Only IsSuccess is returned.
    /// </summary>
    private bool Accept(CommunityResultDto result)
    {
        if (result.NeedsLogIn)
        {
            IsLoggedIn = false;
            IsLtAdmin = false;
            LogInError = result.Error;
            CloseChat();
        }

        return result.IsSuccess;
    }

    /// <summary>
    /// Not-found removes the community everywhere. Other errors are shown only if this community is
    /// still the open chat.
    /// </summary>
    private void HandleChatFailure(CommunityItemViewModel community, CommunityResultDto result)
    {
        if (result.IsNotFound)
        {
            RemoveCommunity(community.Id, result.Error);
            return;
        }

        if (Selected == community)
            ChatError = result.Error;
    }

    /// <summary>
    /// Takes a community down wherever it is shown, with a notice if it was the open chat.
    /// </summary>
    private void RemoveCommunity(long communityId, string? notice)
    {
        // The community is taken off both lists whether or not it is the open chat.
        RemoveFromMine(communityId);

        if (BrowseResults.FirstOrDefault(x => x.Id == communityId) is { } browse)
        {
            BrowseResults.Remove(browse);
            OnPropertyChanged(nameof(IsBrowseEmpty));
        }

        // The page and notice change only for the open chat; a null notice clears any earlier one.
        if (Selected?.Id != communityId) return;

        CloseChat();
        Page = CommunityPage.Mine;
        NoticeText = notice;
    }

    private void RemoveFromMine(long communityId)
    {
        if (MyCommunities.FirstOrDefault(x => x.Id == communityId) is not { } community) return;

        MyCommunities.Remove(community);
        OnPropertyChanged(nameof(IsMineEmpty));
    }

    private void BecomeLoggedIn()
    {
        IsLoggedIn = true;
        LogInError = null;
        // The manager's stored username wins, and the typed email is kept only if it returns null.
        AccountEmail = _appAccountManager.GetUsername() ?? AccountEmail;

        // Not awaited, so the log-in command finishes before the lists load.
        LoadSessionAsync();
    }

    /// <summary>
    /// Each item gets this view model's Open, JoinAsync and TogglePinAsync as its callbacks, and
    /// pinning is enabled from the current admin flag.
    /// </summary>
    private CommunityItemViewModel CreateItem(CommunityDto community) => new(community, Open, JoinAsync, TogglePinAsync)
    {
        CanPin = IsLtAdmin
    };

    /// <summary>
    /// Saving from a tag row goes through SaveTagAsync.
    /// </summary>
    private CommunityTagItemViewModel CreateTagItem(CommunityTagDto tag) => new(tag, SaveTagAsync);

    #endregion

    #region events

    /// <summary>
    /// Live messages are merged only when they are for the open chat; all others are dropped.
    /// </summary>
    private void OnMessageReceived(CommunityMessageDto message) => Dispatcher.UIThread.Post(() =>
    {
        if (_disposed) return;

        if (Selected is not { } community || community.Id != message.CommunityId) return;

        Merge(community, [message]);
    });

    private void OnCommunityUpdated(CommunityDto community) => Dispatcher.UIThread.Post(() =>
    {
        if (!_disposed)
            ApplyUpdate(community);
    });

    /// <summary>
    /// The name is looked up before removal, from the open chat or from Mine. No notice is shown
    /// for this user's own delete or for a community shown in neither place; for example, a result
    /// found only in browse is removed silently.
    /// </summary>
    private void OnCommunityDeleted(long communityId) => Dispatcher.UIThread.Post(() =>
    {
        if (_disposed) return;

        var name = Selected?.Id == communityId
            ? Selected.Name
            : MyCommunities.FirstOrDefault(x => x.Id == communityId)?.Name;

        RemoveCommunity(communityId, _deletingId == communityId || name == null
            ? null
            : $"“{name}” was deleted by its admin.");
    });

    /// <summary>
    /// After a reconnect the latest page of the open chat is fetched again and merged, skipping
    /// messages already held. Nothing happens if a load is already running.
    /// </summary>
    private void OnReconnected() => Dispatcher.UIThread.Post(() =>
    {
        if (_disposed) return;

        if (Selected is { } community && !IsLoadingMessages)
            LoadMessagesAsync(community, null);
    });

    /// <summary>
    /// Resets the log-in state and admin flag and closes the chat. AccountEmail is left as it was.
    /// </summary>
    private void OnSessionEnded() => Dispatcher.UIThread.Post(() =>
    {
        if (_disposed) return;

        CloseChat();
        IsLoggedIn = false;
        IsLtAdmin = false;
    });

    #endregion
}
