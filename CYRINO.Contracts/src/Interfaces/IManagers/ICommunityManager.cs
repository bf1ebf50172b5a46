using CYRINO.Contracts.Dtos.Community;
using CYRINO.Contracts.Requests.Community;

namespace CYRINO.Contracts.Interfaces.IManagers;

/// <summary>
/// The public Community API — ticker-keyed rooms anyone can read, post to while signed in
/// with GitHub, and rate infrastructure-byte-by-byte after. Login is the first action of
/// every flow that needs it: requests go out carrying the saved account's JWT, a 401
/// triggers one transparent device-flow sign-in (<see cref="ICtraderLoginManager"/> hosts it)
/// and one retry, and end users never see a 401. The broker never writes these tables and
/// the user's own IB numbers never leave the box.
///
/// Moderation and vetting are server-side only — every room write comes back from the
/// server, so a room is never op-written locally and queued for later anyway (see the
/// no-local-cache rule). An outage mid-flow surfaces as a failed result; nothing the user
/// typed is lost because nothing was dropped locally in the first place.
/// </summary>
public interface ICommunityManager
{
    /// <summary>
    /// Signed in — the /app middleware's chapi_jwt gate. It does not track broker
    /// connection state: communities are online-only by design, and a dropped websocket
    /// is a reconnect, not a logout.
    /// </summary>
    bool IsLoggedIn { get; }

    /// <summary>Paged, filterable, name-searchable room list. Read-only, no sign-in needed.</summary>
    Task<CommunityResultDto<CommunityPageDto>> SearchAsync(SearchCommunitiesRequest request, CancellationToken cancellationToken = default);

    /// <summary>The caller's own rooms (authored or, as admin, any) — the account page's list (the backups.dat target). Read-only; every room needs the right to see it, so a signed-out caller gets nothing to list.</summary>
    Task<CommunityResultDto<IReadOnlyList<CommunityDto>>> GetMineAsync(CancellationToken cancellationToken = default);

    /// <summary>Author creates a ticker community. Server resolves ticker to conId.</summary>
    Task<CommunityResultDto<CommunityDto>> CreateAsync(CreateCommunityRequest request, CancellationToken cancellationToken = default);

    /// <summary>Author edits their own community's title or description — admins included: there's no admin path on the server today and the client matches, so the client doesn't invent one.</summary>
    Task<CommunityResultDto<CommunityDto>> UpdateAsync(UpdateCommunityRequest request, CancellationToken cancellationToken = default);

    /// <summary>
    /// Pins or unpins the community for the account that signed in with GitHub — a per-user row
    /// that has no meaning outside a login, so it's a no-op answering 401 while signed out. IB's
    /// broker query list, which pinning is sourced from, has no community in it.
    /// Unpinning is idempotent by design (a DELETE of a row that isn't there is a success), so
    /// the caller never has to know whether the pin existed.
    /// </summary>
    Task<CommunityResultDto> SetPinnedAsync(long communityId, bool isPinned, CancellationToken cancellationToken = default);

    /// <summary>The caller's own rights in one community — delete, edit, read, post — for deciding which controls to draw. Read-only, so a signed-out caller is told the honest thing: four no's.</summary>
    Task<CommunityResultDto<CommunityMeDto>> GetMeAsync(CancellationToken cancellationToken = default);

    /// <summary>The platform's tag vocabulary — the merged page every caller sees, names resolved to labels, usable as-is to select a room by tag. Read-only.</summary>
    Task<CommunityResultDto<IReadOnlyList<CommunityTagDto>>> GetTagsAsync(CancellationToken cancellationToken = default);

    /// <summary>Save (create or edit) a tag — the platform one (empty account) for admins only, the account's own list (non-empty) for the author. Returns the saved tag.</summary>
    Task<CommunityResultDto<CommunityTagDto>> SaveTagAsync(SaveCommunityTagRequest request, CancellationToken cancellationToken = default);

    /// <summary>Delete a tag — the platform one (empty account) for admins only, the account's own (non-empty) for the author. Rooms keep the raw name.</summary>
    Task<CommunityResultDto> DeleteTagAsync(long tagId, CancellationToken cancellationToken = default);

    /// <summary>Author deletes their own community — messages, ratings, and membership go with it (ON DELETE CASCADE). Admins included, same as <see cref="UpdateAsync"/>.</summary>
    Task<CommunityResultDto> DeleteAsync(long communityId, CancellationToken cancellationToken = default);

    // Membership is server-side and required to post — after a connection drop the user
    // just joins again; there is no client-side membership.

    Task<CommunityResultDto> JoinAsync(long communityId, CancellationToken cancellationToken = default);
    /// <summary>
    /// Joining and leaving return a result with no payload. Membership lives only on the server, so
    /// the local state holds nothing to update here.
    /// </summary>
    Task<CommunityResultDto> LeaveAsync(long communityId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Page of messages, newest-first from the server. Cursor null = newest; otherwise pass
    /// the server's nextCursor for older messages (strictly-before-this-message). Moderated
    /// messages are filtered out server-side, not by the client — this never sees them.
    /// </summary>
    Task<CommunityResultDto<IReadOnlyList<CommunityMessageDto>>> GetMessagesAsync(GetCommunityMessagesRequest request, CancellationToken cancellationToken = default);

    /// <summary>Post a message. Requires membership (server-side) — a 403 means not-a-member.</summary>
    Task<CommunityResultDto<CommunityMessageDto>> SendMessageAsync(SendCommunityMessageRequest request, CancellationToken cancellationToken = default);

    /// <summary>
    /// Join this community's SignalR group so new messages arrive. Per-community (one open
    /// room at a time), not connection-lifetime. Note this stays open across a message-history
    /// <see cref="GetMessagesAsync"/> refetch.
    /// </summary>
    Task SubscribeAsync(long communityId, CancellationToken cancellationToken = default);

    /// <summary>Leave the community's SignalR group. Ok to call when not subscribed.</summary>
    Task UnsubscribeAsync(long communityId, CancellationToken cancellationToken = default);

    /// <summary>
    /// MessageReceived carries the message itself. CommunityDeleted carries only the id, so a
    /// handler must match it against the room it has open.
    /// </summary>
    event Action<CommunityMessageDto> MessageReceived;
    event Action<long> CommunityDeleted;

    /// <summary>Fires on the live edit push — the room's current state, the same object <see cref="CreateAsync"/>/<see cref="UpdateAsync"/> return — so an open room's header can refresh without the user leaving and returning.</summary>
    event Action<CommunityDto> CommunityUpdated;

    /// <summary>
    /// The websocket reconnected — membership was rebuilt but message subscriptions weren't
    /// (500-community limit), so subscribers refetch their own history, same as the pinned
    /// charts list. Carries no data by design: the hub does a cross-group Clients.Others
    /// broadcast on reconnect, which would collide with the active group's push, so the
    /// client just refetches rather than getting a payload.
    /// </summary>
    event Action Reconnected;
}
