using System.Globalization;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using CYRINO.Contracts.Constants;
using CYRINO.Contracts.Dtos.Community;
using CYRINO.Contracts.Http;
using CYRINO.Contracts.Interfaces.IApiClients;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace CYRINO.Community;

/// <summary>
/// The HTTP client for the Community API.
/// Every exchange is reported through <see cref="CommunityApiResponseDto{T}"/>,
/// so this client doesn't throw on a failed exchange, except for a cancellation.
/// It also keeps one SignalR connection to the Community hub:
/// <see cref="StartHubAsync"/> connects (with the access token),
/// and from there <see cref="MessageReceived"/>, <see cref="CommunityDeleted"/>
/// and <see cref="CommunityUpdated"/> are raised.
/// The connection reconnects on its own (<see cref="HubRetryPolicy"/>), and when it
/// gets back, <see cref="HubReconnected"/> is raised, so that the subscriptions
/// (which are per connection in the hub) can be made again.
/// If the connection can't start, the REST calls still work,
/// so <see cref="StartHubAsync"/> doesn't throw either.
/// </summary>
public sealed class CommunityApiClient : ICommunityApiClient, IAsyncDisposable
{
    /// <summary>
    /// One shared instance for every REST exchange; the hub builds its own options from the same
    /// factory, so both read times through the UTC converter.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = CreateJsonOptions();

    private readonly HttpClient _http;
    private readonly ILogger<CommunityApiClient>? _logger;
    /// <summary>
    /// Swapped out with Interlocked.Exchange when disposed, so two disposals never both dispose the
    /// same connection.
    /// </summary>
    private HubConnection? _hub;

    public CommunityApiClient(HttpClient http, ILogger<CommunityApiClient>? logger = null)
    {
        _http = http;
        _logger = logger;
    }

    /// <summary>
    /// Builds an HTTP client that logs its traffic through <see cref="LoggingHttpHandler"/>,
    /// with the Community timeout, the app's user agent and JSON as the accepted answer.
    /// </summary>
    /// <param name="handler">The inner handler, or null to take a <see cref="SocketsHttpHandler"/>.</param>
    /// <param name="logger">Where to write the traffic, or null to not log it.</param>
    public static HttpClient CreateHttpClient(HttpMessageHandler? handler = null, ILogger? logger = null)
    {
        // The logging handler wraps the inner handler, so it sees each request and answer as they
        // go over the wire.
        HttpClient client =
            new(LoggingHttpHandler.Wrap(handler ?? new SocketsHttpHandler(), logger))
            {
                Timeout = CommunityConstants.HttpTimeout
            };
        string version = typeof(CommunityApiClient).Assembly.GetName().Version?.ToString(
        3) ?? "0.0.0";
        client.DefaultRequestHeaders.UserAgent.Add(new ProductInfoHeaderValue(
            "IxveVo", version));
        client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue(
            "application/json"));

        return client;
    }


    /// <summary>
    /// Someone sent a message in a community whose hub subscription this client has.
    /// </summary>
    public event Action<CommunityMessageDto>? MessageReceived;

    /// <summary>
    /// A community this client is subscribed to was deleted.
    /// </summary>
    public event Action<long>? CommunityDeleted;

    /// <summary>
    /// A community this client is subscribed to was changed.
    /// </summary>
    public event Action<CommunityDto>? CommunityUpdated;

    /// <summary>
    /// The hub connection came back after a loss, so every subscription made with
    /// <see cref="SubscribeAsync"/> before must be made again by the caller.
    /// It isn't raised by a new <see cref="StartHubAsync"/> run.
    /// </summary>
    public event Action? HubReconnected;

    /// <summary>
    /// The hub connection ended for good: it can't reconnect, or the server ended it.
    /// Until the next <see cref="StartHubAsync"/> run succeeds, every hub call of this
    /// client does nothing and no pushed DTO arrives, so the caller has to know,
    /// so that it can try to connect again instead of assuming it's still connected.
    /// </summary>
    public event Action? HubClosed;

    // REST

    /// <summary>
    /// Searches the communities one page at a time, optionally by text and by tag.
    /// The access token is optional.
    /// </summary>
    public Task<CommunityApiResponseDto<CommunityPageDto>> SearchAsync(
        string? search, long? tagId, int currentPage, int pageSize, string? accessToken,
        CancellationToken cancellationToken = default)
    {
        // Each optional part ends with '&' so the mandatory currentPage part can always follow
        // without a leading separator check.
        StringBuilder query = new("?");
        if (!string.IsNullOrEmpty(search))
        {
            // Escaped because free text can hold '&', '=' or spaces that would otherwise split or
            // corrupt the query.
            query.Append("search=").Append(Uri.EscapeDataString(search)).Append('&');
        }
        if (tagId is not null)
        {
            // Invariant culture keeps the number free of group separators whatever the current
            // culture is.
            query.Append("tagId=").Append(tagId.Value.ToString(
                CultureInfo.InvariantCulture)).Append('&');
        }
        // Example: search "a b", tag 7, page 2, size 20 gives
        // ?search=a%20b&tagId=7&currentPage=2&pageSize=20.
        query.Append("currentPage=").Append(currentPage.ToString(
            CultureInfo.InvariantCulture)).Append("&pageSize=").Append(
            pageSize.ToString(CultureInfo.InvariantCulture));


        return SendAsync<CommunityPageDto>(HttpMethod.Get, "https://community.example/community/api/communities" + query, null,
            accessToken, cancellationToken);
    }

    /// <summary>
    /// The communities this member joined.
    /// </summary>
    public Task<CommunityApiResponseDto<List<CommunityDto>>> GetMineAsync(
        string accessToken, CancellationToken cancellationToken = default)
        => SendAsync<List<CommunityDto>>(HttpMethod.Get, "https://community.example/community/api/communities/mine", null, accessToken,
            cancellationToken);

    /// <summary>
    /// Creates a community.
    /// </summary>
    public Task<CommunityApiResponseDto<CommunityDto>> CreateAsync(
        string name, string description, long tagId, string accessToken,
        CancellationToken cancellationToken = default)
        => SendAsync<CommunityDto>(HttpMethod.Post, "https://community.example/community/api/communities",
            new { name, description, tagId }, accessToken, cancellationToken);

    /// <summary>
    /// Changes a community's name, description and tag.
    /// </summary>
    public Task<CommunityApiResponseDto<CommunityDto>> UpdateAsync(
        long communityId, string name, string description, long tagId,
        string accessToken, CancellationToken cancellationToken = default)
        => SendAsync<CommunityDto>(HttpMethod.Put,
            CommunityUrl(communityId), new { name, description, tagId },
            accessToken, cancellationToken);

    /// <summary>
    /// Pins or unpins a community.
    /// </summary>
    public Task<CommunityApiResponseDto<bool>> SetPinnedAsync(
        long communityId, bool isPinned, string accessToken,
        CancellationToken cancellationToken = default)
        => SendAsync<bool>(HttpMethod.Put,
            CommunityUrl(communityId) + "/pin", new { isPinned }, accessToken,
            cancellationToken);

    /// <summary>
    /// The signed-in member, as the Community API knows them.
    /// </summary>
    public Task<CommunityApiResponseDto<CommunityMeDto>> GetMeAsync(
        string accessToken, CancellationToken cancellationToken = default)
        => SendAsync<CommunityMeDto>(HttpMethod.Get, "https://community.example/community/api/me", null, accessToken,
            cancellationToken);

    /// <summary>The tags communities can be filed under.</summary>
    public Task<CommunityApiResponseDto<List<CommunityTagDto>>> GetTagsAsync(
        string accessToken, CancellationToken cancellationToken = default)
        => SendAsync<List<CommunityTagDto>>(HttpMethod.Get, "https://community.example/community/api/tags", null, accessToken,
            cancellationToken);

    /// <summary>
    /// Creates a tag (a <c>null</c> tagId) or changes one.
    /// </summary>
    public Task<CommunityApiResponseDto<CommunityTagDto>> SaveTagAsync(
        long? tagId, string name, bool isLtOnly, string accessToken,
        CancellationToken cancellationToken = default)
        => SendAsync<CommunityTagDto>(HttpMethod.Put, "https://community.example/community/api/tags",
            new { tagId, name, isLtOnly }, accessToken, cancellationToken);

    /// <summary>
    /// Deletes a tag.
    /// </summary>
    public Task<CommunityApiResponseDto<bool>> DeleteTagAsync(
        long tagId, string accessToken, CancellationToken cancellationToken = default)
        => SendAsync<bool>(
            HttpMethod.Delete, "https://community.example/community/api/tags/" + tagId.ToString(CultureInfo.InvariantCulture), null, accessToken,
            cancellationToken);

    /// <summary>
    /// Deletes a community.
    /// </summary>
    public Task<CommunityApiResponseDto<bool>> DeleteAsync(
        long communityId, string accessToken, CancellationToken cancellationToken = default)
        => SendAsync<bool>(HttpMethod.Delete, CommunityUrl(communityId), null,
            accessToken, cancellationToken);

    /// <summary>Joins a community; the body is empty, the member comes from the token.</summary>
    public Task<CommunityApiResponseDto<bool>> JoinAsync(
        long communityId, string accessToken, CancellationToken cancellationToken = default)
        => SendAsync<bool>(HttpMethod.Post,
            CommunityUrl(communityId) + "/members", null, accessToken,
            cancellationToken);

    /// <summary>
    /// Takes the member out of the community.
    /// </summary>
    public Task<CommunityApiResponseDto<bool>> LeaveAsync(
        long communityId, string accessToken, CancellationToken cancellationToken = default)
        => SendAsync<bool>(HttpMethod.Delete,
            CommunityUrl(communityId) + "/members/me", null, accessToken,
            cancellationToken);

    /// <summary>The messages before <paramref name="beforeId"/> (or the newest ones), at most <paramref name="limit"/>.</summary>
    public Task<CommunityApiResponseDto<List<CommunityMessageDto>>> GetMessagesAsync(
        long communityId, long? beforeId, int limit, string accessToken,
        CancellationToken cancellationToken = default)
    {
        // Appended after the community URL, so the path becomes /communities/{id}/messages?...
        StringBuilder query = new("/messages?");
        if (beforeId is not null)
        {
            query.Append("beforeId=").Append(beforeId.Value.ToString(
                CultureInfo.InvariantCulture)).Append('&');
        }
        // With no beforeId the query is only ?limit=N, which asks for the newest messages.
        query.Append("limit=").Append(limit.ToString(CultureInfo.InvariantCulture));


        return SendAsync<List<CommunityMessageDto>>(
            HttpMethod.Get, CommunityUrl(communityId) + query, null, accessToken,
            cancellationToken);
    }

    /// <summary>
    /// Sends a message to a community.
    /// </summary>
    public Task<CommunityApiResponseDto<CommunityMessageDto>> SendMessageAsync(
        long communityId, string text, string accessToken,
        CancellationToken cancellationToken = default)
        => SendAsync<CommunityMessageDto>(HttpMethod.Post,
            CommunityUrl(communityId) + "/messages", new { text }, accessToken,
            cancellationToken);

    // The SignalR hub

    /// <summary>True when the hub connection is connected.</summary>
    public bool IsHubConnected
        => _hub?.State == HubConnectionState.Connected;

    /// <summary>
    /// Connects to the community hub, with the member's current access token
    /// (it is asked again whenever the hub negotiates a connection).
    /// Does nothing and returns true when a connection is already there.
    /// Returns false when no connection could be opened (the caller retries then);
    /// it doesn't throw either.
    /// Only the caller's cancellation travels up.
    /// </summary>
    public async Task<bool> StartHubAsync(
        Func<Task<string?>> accessTokenProvider,
        CancellationToken cancellationToken = default)
    {
        // Connecting, Connected and Reconnecting all count as present, so a second run never opens
        // a parallel connection.
        if (_hub is { State: not HubConnectionState.Disconnected })
        {
            return true;
        }
        if (_hub is not null)
        {
            // A Disconnected connection can't serve again after a final close, so it is thrown
            // away and a fresh one built.
            await DisposeHubAsync();
        }

        HubConnection hub = new
            HubConnectionBuilder()
                .WithUrl(LoggingHttpHandler.MapServiceUrl(new Uri("https://community.example/community/api/hubs/community")), options =>
                {
                    // The provider is called on every negotiation, including automatic reconnects,
                    // so a refreshed token is picked up without restarting.
                    options.AccessTokenProvider = accessTokenProvider;
                })
                .WithAutomaticReconnect(new HubRetryPolicy())
            .AddJsonProtocol(options =>
                {
                    // A separate instance, because SignalR takes ownership of the options it is
                    // given.
                    options.PayloadSerializerOptions = CreateJsonOptions();
                })
            .Build();

        // The hub pushes three kinds of DTO, and this client forwards them as events.
        hub.On<CommunityMessageDto>("MessageReceived", dto => MessageReceived?.Invoke(dto));
        // The hub sends only the id of a deleted community, not a DTO.
        hub.On<long>("CommunityDeleted", id => CommunityDeleted?.Invoke(id));
        hub.On<CommunityDto>("CommunityUpdated", dto => CommunityUpdated?.Invoke(dto));

        // Only logged; the hub calls fail until Reconnected because the state isn't Connected
        // meanwhile.
        hub.Reconnecting += ex =>
        {
            _logger?.LogWarning("Community hub lost: {Reason}; reconnecting", ex?.Message ?? "closed");
            return Task.CompletedTask;
        };
        // After a reconnect the hub has a new connection id, so its per-connection subscriptions
        // are gone until the caller subscribes again.
        hub.Reconnected += _ =>
        {
            HubReconnected?.Invoke();
            return Task.CompletedTask;
        };
        hub.Closed += ex =>
        {
            // Only this client's current connection, ignoring a stale one that
            // disposing it ends a moment later.
            if (ReferenceEquals(_hub, hub))
            {
                _logger?.LogWarning("Community hub closed: {Reason}", ex?.Message ?? "closed");
                HubClosed?.Invoke();
            }

            return Task.CompletedTask;
        };

        // Set before StartAsync so that the Closed handler's reference check matches this
        // connection if it fails while starting.
        _hub = hub;
        try
        {
            await hub.StartAsync(cancellationToken);
            return true;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // No connection now; the next run retries.
            _logger?.LogWarning("Community hub couldn't connect: {ExceptionType}: {ExceptionMessage}", ex.GetType().Name, ex.Message);
            // Clears _hub, so the next run builds a new connection instead of finding a failed
            // one.
            await DisposeHubAsync();
            return false;
        }
    }

    /// <summary>
    /// Ends the hub connection, so the next <see cref="StartHubAsync"/> starts from zero.
    /// </summary>
    public Task StopHubAsync(CancellationToken cancellationToken = default)
        => DisposeHubAsync();

    /// <summary>
    /// Hub method <c>Subscribe</c> for a community.
    /// Returns false when the hub isn't connected or the call fails;
    /// the caller retries then.
    /// </summary>
    public Task<bool> SubscribeAsync(long communityId, CancellationToken cancellationToken = default)
        => InvokeAsync("Subscribe", communityId, cancellationToken);

    /// <summary>
    /// Hub method <c>Unsubscribe</c> for a community.
    /// </summary>
    public Task<bool> UnsubscribeAsync(long communityId, CancellationToken cancellationToken = default)
        => InvokeAsync("Unsubscribe", communityId, cancellationToken);

    /// <inheritdoc />
    public async ValueTask DisposeAsync() => await DisposeHubAsync();

    /// <summary>
    /// Reads _hub once into a local, so a concurrent dispose between the state check and the call
    /// can't swap the instance underneath.
    /// </summary>
    private async Task<bool> InvokeAsync(string method, long communityId, CancellationToken cancellationToken)
    {
        HubConnection? hub = _hub;
        // A null hub also fails this check, so calls before StartHubAsync just return false.
        if (hub?.State != HubConnectionState.Connected)
        {
            return false;
        }
        try
        {
            await hub.InvokeAsync(method, communityId, cancellationToken);
            return true;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // Cancellation by the caller isn't caught here and propagates.
            _logger?.LogWarning("Community hub {Method}({CommunityId}) failed: {ExceptionMessage}", method, communityId, ex.Message);
            return false;
        }
    }

    private async Task DisposeHubAsync()
    {
        // Clearing the field first makes the Closed handler of the disposed connection see a
        // different _hub and stay silent.
        HubConnection? hub = Interlocked.Exchange(ref _hub, null);
        if (hub is not null)
        {
            await hub.DisposeAsync();
        }
    }

    // Shared code

    private static string CommunityUrl(long communityId)
        => "https://community.example/community/api/communities/" + communityId.ToString(CultureInfo.InvariantCulture);

    /// <summary>
    /// One exchange with the API, with the access token sent.
    /// A failed request or a timeout of the HttpClient becomes part of
    /// <see cref="CommunityApiResponseDto{T}"/>, not a thrown exception.
    /// The caller's own cancellation still throws.
    /// </summary>
    private async Task<CommunityApiResponseDto<T>> SendAsync<T>(
        HttpMethod method, string url, object? body, string accessToken,
        CancellationToken cancellationToken)
    {
        try
        {
            using HttpRequestMessage request = new(method, url);
            // Only a non-null body sets Content, so GET and DELETE go out without one.
            if (body is not null)
            {
                // The runtime type is used because the bodies are anonymous objects, which the
                // static type object would not serialize by member.
                request.Content = new StringContent(
                    JsonSerializer.Serialize(body, body.GetType(), JsonOptions),
                    Encoding.UTF8, "application/json");
            }
            // Sent on every request, even when the token is null, as with an unauthenticated
            // search.
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
            using HttpResponseMessage response = await _http.SendAsync(
                request, cancellationToken);
            // Read before the status check so that a failed answer's text can be handed back in
            // Body.
            string text = await response.Content.ReadAsStringAsync(
                cancellationToken);
            // Retry-After can be a delay or a date; a date becomes the span left from now, which
            // is negative if it already passed.
            CommunityApiResponseDto<T> result = new()
            {
                StatusCode = (int)response.StatusCode,
                RetryAfter = response.Headers.RetryAfter is { } r
                    ? r.Delta ?? r.Date - DateTimeOffset.UtcNow : null
            };
            // On failure Value stays default, and only Body holds the server's text.
            if (!response.IsSuccessStatusCode)
            {
                result.Body = text;
            }
            else if (typeof(T) == typeof(bool))
            {
                // Answers without a body (join, leave, delete, pin):
                // success alone means "done".
                result.Value = (T)(object)true;
            }
            else
            {
                // An unreadable body gives a default Value with a success status, not an error.
                result.Value = Deserialize<T>(text);
            }
            return result;
        }
        catch (OperationCanceledException) when (!cancellationToken.IsCancellationRequested)
        {
            // The HttpClient's own timeout, not the caller's cancellation.
            return new CommunityApiResponseDto<T> { IsTimedOut = true };
        }
        catch (HttpRequestException ex)
        {
            // Only connection-level failures land here; an HTTP error status is a normal result
            // above.
            return new CommunityApiResponseDto<T> { Error = ex.Message };
        }
    }

    /// <summary>
    /// A literal JSON null yields default as well, without a logged warning.
    /// </summary>
    private T? Deserialize<T>(string text)
    {
        try
        {
            return JsonSerializer.Deserialize<T>(text, JsonOptions);
        }
        catch (Exception ex) when (ex is JsonException or FormatException)
        {
            _logger?.LogWarning("Community API answer couldn't be read as {Type}: {ExceptionMessage}", typeof(T).Name, ex.Message);
            return default;
        }
    }

    /// <summary>
    /// Web defaults give camelCase names and case-insensitive reading; null members are left out of
    /// request bodies, so a null tagId on save is not sent.
    /// </summary>
    private static JsonSerializerOptions CreateJsonOptions() => new(JsonSerializerDefaults.Web)
    {
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
        Converters = { new UtcDateTimeOffsetConverter() }
    };
}
