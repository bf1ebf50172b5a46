// Stand-in for the site's stored state: members, registrations, sessions, tickets, communities (part of stubs/WebServices).
using System.Security.Cryptography;

namespace WebServices;

/// <summary>What the site holds in memory: members, registrations, sessions, tickets, communities.</summary>
public sealed class Site
{
    public readonly Lock Gate = new();
    /// <summary>
    /// Members, registrations, sessions, tickets and communities live only in this process's
    /// memory, so they are gone when it stops, whereas a real site keeps its accounts.
    /// </summary>
    public readonly Dictionary<string, Member> Members = new(StringComparer.OrdinalIgnoreCase);
    public readonly Dictionary<long, Registration> Registrations = [];
    public readonly Dictionary<long, Session> Sessions = [];
    public readonly Dictionary<string, string> Outbox = new(StringComparer.OrdinalIgnoreCase);
    public readonly Dictionary<string, List<DateTimeOffset>> Failures = new(StringComparer.OrdinalIgnoreCase);
    public readonly List<Ticket> Tickets = [];
    public readonly Dictionary<long, Tag> Tags = new() { [1] = new(1, "General", false), [2] = new(2, "Stocks", false), [3] = new(3, "Futures", false), [4] = new(4, "Forex", false), [5] = new(5, "Announcements", true) };
    public readonly Dictionary<long, Group> Communities = [];
    public readonly List<Message> Messages = [];
    public readonly Dictionary<string, CtraderGrant> CtraderCodes = [];
    long _next = 1000;

    public long NextId() => Interlocked.Increment(ref _next);

    public static string Token(int bytes = 32) => Convert.ToBase64String(RandomNumberGenerator.GetBytes(bytes)).TrimEnd('=').Replace('+', '-').Replace('/', '_');

    /// <summary>The member behind a live access token (Bearer header, or access_token query for the hub).</summary>
    public Member? Caller(HttpRequest request)
    {
        var header = request.Headers.Authorization.ToString();
        var token = header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? header[7..].Trim() : request.Query["access_token"].ToString();
        if (token.Length == 0) return null;
        using (Gate.EnterScope())
        {
            var session = Sessions.Values.FirstOrDefault(x => x.AccessToken == token && x.AccessExpiresAt > DateTimeOffset.UtcNow);
            return session is null ? null : Members.Values.FirstOrDefault(x => x.Id == session.MemberId);
        }
    }
}

public sealed record Member(long Id, string Email, string Password, bool IsAdmin);
public sealed record Registration(long Id, string Email, string Password, string Code, DateTimeOffset ExpiresAt) { public int Attempts { get; set; } }
public sealed class Session
{
    public long Id { get; init; }
    public long MemberId { get; init; }
    public string Username { get; init; } = "";
    public string AccessToken { get; set; } = "";
    public DateTimeOffset AccessExpiresAt { get; set; }
    public string RefreshToken { get; set; } = "";
    public DateTimeOffset RefreshExpiresAt { get; set; }
}
public sealed record Ticket(int Number, long MemberId, string Type, string Title, string Body, string AppVersion, string OperatingSystem, DateTimeOffset CreatedAt, string Url);
public sealed record Tag(long Id, string Name, bool IsLtOnly);
public sealed class Group
{
    public long Id { get; init; }
    public string Name { get; set; } = "";
    public string? Description { get; set; }
    public long TagId { get; set; }
    public long OwnerId { get; init; }
    public DateTimeOffset CreatedAt { get; init; }
    public HashSet<long> Members { get; } = [];
    public HashSet<long> PinnedBy { get; } = [];
}
public sealed record Message(long Id, long CommunityId, string Text, DateTimeOffset SentAt, long AuthorId, string AuthorName);
public sealed record CtraderGrant(string ClientId, string RedirectUri, string Scope, DateTimeOffset ExpiresAt);
