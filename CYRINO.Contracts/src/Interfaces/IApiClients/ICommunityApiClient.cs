using CYRINO.Contracts.Dtos.Community;

namespace CYRINO.Contracts.Interfaces.IApiClients;

/// <summary>
/// HTTP client for the CYRINO community backend plus a SignalR
/// hub for live messages. A dedicated client (not <see cref="ISupportApiClient"/>) because this is a content
/// API, not a ticketing one. Every call returns a <see cref="CommunityApiResponseDto{T}"/>.
/// </summary>
public interface ICommunityApiClient
{
    /// <summary>Searches the backend community list. Works without a session (public read).</summary>
    Task<CommunityApiResponseDto<CommunityPageDto>> SearchAsync(string? search, long? tagId, int currentPage, int pageSize, string? accessToken, CancellationToken cancellationToken = default);
    /// <summary>Communities the current user belongs to. Requires a session.</summary>
    Task<CommunityApiResponseDto<List<CommunityDto>>> GetMineAsync(string accessToken, CancellationToken cancellationToken = default);
    /// <summary>
    /// Creates a community under one tag; the result carries the stored community as the backend
    /// returns it.
    /// </summary>
    Task<CommunityApiResponseDto<CommunityDto>> CreateAsync(string name, string? description, long tagId, string accessToken, CancellationToken cancellationToken = default);
    /// <summary>
    /// Replaces name, description and tag of an existing community in one call.
    /// </summary>
    Task<CommunityApiResponseDto<CommunityDto>> UpdateAsync(long communityId, string name, string? description, long tagId, string accessToken, CancellationToken cancellationToken = default);
    /// <summary>Pin/unpin the community in the global list (admin-only on the backend).</summary>
    Task<CommunityApiResponseDto<bool>> SetPinnedAsync(long communityId, bool isPinned, string accessToken, CancellationToken cancellationToken = default);
    /// <summary>The user's own community profile.</summary>
    Task<CommunityApiResponseDto<CommunityMeDto>> GetMeAsync(string accessToken, CancellationToken cancellationToken = default);
    /// <summary>All community tags.</summary>
    Task<CommunityApiResponseDto<List<CommunityTagDto>>> GetTagsAsync(string accessToken, CancellationToken cancellationToken = default);
    /// <summary>Add (<c>tagId</c> null) or rename a tag (admin-only on the backend).</summary>
    Task<CommunityApiResponseDto<CommunityTagDto>> SaveTagAsync(long? tagId, string name, bool isLtOnly, string accessToken, CancellationToken cancellationToken = default);
    /// <summary>
    /// Removes a tag from the community tag list.
    /// </summary>
    Task<CommunityApiResponseDto<bool>> DeleteTagAsync(long tagId, string accessToken, CancellationToken cancellationToken = default);
    /// <summary>Creator or admin only on the backend.</summary>
    Task<CommunityApiResponseDto<bool>> DeleteAsync(long communityId, string accessToken, CancellationToken cancellationToken = default);
    /// <summary>
    /// Adds the user to the community; live messages still need a separate hub subscription.
    /// </summary>
    Task<CommunityApiResponseDto<bool>> JoinAsync(long communityId, string accessToken, CancellationToken cancellationToken = default);
    /// <summary>Clears the user's community membership.</summary>
    Task<CommunityApiResponseDto<bool>> LeaveAsync(long communityId, string accessToken, CancellationToken cancellationToken = default);
    /// <summary>
    /// Reads messages older than beforeId when given, else the newest, at most limit of them, for
    /// paging back through history.
    /// </summary>
    Task<CommunityApiResponseDto<List<CommunityMessageDto>>> GetMessagesAsync(long communityId, long? beforeId, int limit, string accessToken, CancellationToken cancellationToken = default);
    /// <summary>Posts a message; the live copy also arrives via the hub.</summary>
    Task<CommunityApiResponseDto<CommunityMessageDto>> SendMessageAsync(long communityId, string text, string accessToken, CancellationToken cancellationToken = default);

    // ---- live hub ---------------------------------------------------------------------------------
    bool IsHubConnected { get; }
    /// <summary>Connects the hub, authenticating each connection via <paramref name="accessTokenProvider"/>. Does not subscribe to anything; call <see cref="SubscribeAsync"/> once a community is open.</summary>
    Task<bool> StartHubAsync(Func<Task<string?>> accessTokenProvider, CancellationToken cancellationToken = default);
    /// <summary>
    /// Disconnects the hub; subscriptions made on the old connection do not carry over to a later
    /// start.
    /// </summary>
    Task StopHubAsync(CancellationToken cancellationToken = default);
    /// <summary>Joins the live feed for one community's messages.</summary>
    Task<bool> SubscribeAsync(long communityId, CancellationToken cancellationToken = default);
    /// <summary>
    /// Leaves one community's live feed, for when its view closes.
    /// </summary>
    Task<bool> UnsubscribeAsync(long communityId, CancellationToken cancellationToken = default);
    /// <summary>Raised for a live message in a subscribed community.</summary>
    event Action<CommunityMessageDto>? MessageReceived;
    /// <summary>
    /// Raised with the id of a community that was deleted, so open views of it can close.
    /// </summary>
    event Action<long>? CommunityDeleted;
    /// <summary>
    /// Raised with the changed community, so lists and headers can refresh without refetching.
    /// </summary>
    event Action<CommunityDto>? CommunityUpdated;
    /// <summary>
    /// Raised after the hub connection comes back, so callers can restore their subscriptions and
    /// refetch messages missed meanwhile.
    /// </summary>
    event Action? HubReconnected;
    /// <summary>
    /// Raised when the hub connection ends and will not reconnect on its own.
    /// </summary>
    event Action? HubClosed;
}
