/*
 * Wraps one community DTO as a bindable list item. The constructor copies DTO fields into
 * observable properties and builds open, join and pin commands that pass this item to callbacks
 * supplied by the owner. Apply later refreshes both the same DTO instance and the properties from
 * a newer DTO. Change hooks re-check the join and pin commands whenever a flag their predicates
 * read changes.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CYRINO.App.ViewModels;
using CYRINO.Contracts.Dtos.Community;
using CYRINO.Contracts.Helpers;

namespace CYRINO.App.Widgets.Community;

public partial class CommunityItemViewModel : ViewModelBase
{
    /// <summary>
    /// The callbacks receive this item, so the caller decides what opening, joining or pinning
    /// does; the item only exposes them as commands.
    /// </summary>
    public CommunityItemViewModel(CommunityDto community,
        Action<CommunityItemViewModel> open,
        Func<CommunityItemViewModel, Task> join,
        Func<CommunityItemViewModel, Task> pin)
    {
        Community = community;
        // Admins count as members, so an admin's item starts with joining disabled; for example,
        // IsMember false and IsAdmin true give IsMember true and CanJoin false.
        IsMember = community.IsMember || community.IsAdmin;
        MemberCount = community.MemberCount;
        Name = community.Name;
        Description = community.Description;
        Tag = community.Tag;
        IsPinned = community.IsPinned;

        OpenCommand = new RelayCommand(() => open(this));

        JoinCommand = new AsyncRelayCommand(
            () => join(this),
            () => !IsMember && !IsJoining
        );

        // CanPin is not set here and starts false, so pinning stays disabled until the owner sets
        // CanPin to true.
        PinCommand = new AsyncRelayCommand(() => pin(this),
            () => CanPin && !IsPinning);
    }

    public CommunityDto Community { get; }

    public long Id => Community.Id;

    [ObservableProperty] public partial string Name { get; set; }

    [NotifyPropertyChangedFor(nameof(HasDescription))]
    [ObservableProperty]
    public partial string Description { get; set; }

    public bool HasDescription => !string.IsNullOrWhiteSpace(Description);

    [NotifyPropertyChangedFor(nameof(HasTag))]
    [NotifyPropertyChangedFor(nameof(TagName))]
    [NotifyPropertyChangedFor(nameof(IsLtTag))]
    [NotifyPropertyChangedFor(nameof(IsPlainTag))]
    [ObservableProperty]
    public partial CommunityTagDto? Tag { get; set; }

    public bool HasTag => Tag != null;

    public string TagName => Tag?.Name ?? "No tag";

    public bool IsLtTag => Tag?.IsLtOnly == true;

    /// <summary>
    /// When Tag is null, both IsLtTag and IsPlainTag are false, so a view can tell apart no tag, a
    /// tag with IsLtOnly set and a tag without it.
    /// </summary>
    public bool IsPlainTag => Tag?.IsLtOnly == false;

    [NotifyPropertyChangedFor(nameof(PinText))]
    [ObservableProperty]
    public partial bool IsPinned { get; set; }

    [ObservableProperty]
    public partial bool CanPin { get; set; }

    [ObservableProperty]
    public partial bool IsPinning { get; set; }

    public string PinText => IsPinned
        ? "Unpin"
        : "Pin";

    public bool IsAdmin => Community.IsAdmin;

    public long OwnerId => Community.OwnerId;

    public string OwnerText => $"by {Community.OwnerName}";

    [NotifyPropertyChangedFor(nameof(CanJoin))]
    [ObservableProperty]
    public partial bool IsMember { get; set; }

    [NotifyPropertyChangedFor(nameof(CanJoin))]
    [ObservableProperty]
    public partial bool IsJoining { get; set; }

    [NotifyPropertyChangedFor(nameof(MemberCountText))]
    [ObservableProperty]
    public partial int MemberCount { get; set; }

    /// <summary>
    /// Mirrors the JoinCommand predicate so bindings can show the same state; IsMember and
    /// IsJoining both raise change notifications for it.
    /// </summary>
    public bool CanJoin => !IsMember && !IsJoining;

    public string MemberCountText => CommunityHelpers.FormatMemberCount(MemberCount);

    public IRelayCommand OpenCommand { get; }
    public IAsyncRelayCommand JoinCommand { get; }
    public IAsyncRelayCommand PinCommand { get; }

    /// <summary>
    /// Writes the incoming values into the existing Community instance first, so anything else
    /// holding that DTO sees them too, and then into the observable properties to raise change
    /// events. Membership, admin flag and Id are not copied, so IsMember, IsAdmin and Id keep their
    /// earlier values.
    /// </summary>
    public void Apply(CommunityDto community)
    {
        Community.OwnerId = community.OwnerId;
        Community.OwnerName = community.OwnerName;
        Community.CreatedAt = community.CreatedAt;
        Community.Name = community.Name;
        Community.Description = community.Description;
        Community.Tag = community.Tag;
        Community.IsPinned = community.IsPinned;
        Community.MemberCount = community.MemberCount;
        Name = community.Name;
        Description = community.Description;
        Tag = community.Tag;
        IsPinned = community.IsPinned;
        MemberCount = community.MemberCount;
        // OwnerText reads Community.OwnerName directly rather than an observable property, so its
        // change has to be raised by hand.
        OnPropertyChanged(nameof(OwnerText));
    }

    /// <summary>
    /// The null-conditional call matters during construction, when the property setters can fire
    /// these hooks before the commands are assigned.
    /// </summary>
    partial void OnCanPinChanged(bool value) =>
        PinCommand?.NotifyCanExecuteChanged();

    partial void OnIsPinningChanged(bool value) =>
        PinCommand?.NotifyCanExecuteChanged();

    /// <summary>
    /// Keeps JoinCommand's enabled state in step with IsMember and IsJoining, the two values its
    /// predicate reads.
    /// </summary>
    partial void OnIsMemberChanged(bool value) =>
        JoinCommand?.NotifyCanExecuteChanged();

    partial void OnIsJoiningChanged(bool value) =>
        JoinCommand?.NotifyCanExecuteChanged();
}
