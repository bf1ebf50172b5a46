// Stand-in for the community REST API and its SignalR hub (part of stubs/WebServices).
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.SignalR;

namespace WebServices;

/// <summary>The community REST API and its SignalR hub; members are the site's signed-in accounts.</summary>
public static class Community
{
    const string Api = "/{host}/community/api";

    public static void Map(WebApplication app)
    {
        var site = app.Services.GetRequiredService<Site>();
        var hub = app.Services.GetRequiredService<IHubContext<CommunityHub>>();
        app.MapHub<CommunityHub>(Api + "/hubs/community");

        IResult With(HttpRequest r, Func<Member, IResult> work)
        {
            if (site.Caller(r) is not { } m) return Results.Unauthorized();
            using (site.Gate.EnterScope()) return work(m);
        }
        IResult Owned(HttpRequest r, long id, Func<Member, Group, IResult> work) => With(r, m =>
            !site.Communities.TryGetValue(id, out var g) ? Results.NotFound() : g.OwnerId != m.Id && !m.IsAdmin ? Results.StatusCode(403) : work(m, g));
        object Dto(Group g, Member m) => new
        {
            id = g.Id, name = g.Name, description = g.Description, tag = site.Tags.GetValueOrDefault(g.TagId), isPinned = g.PinnedBy.Contains(m.Id),
            isMember = g.Members.Contains(m.Id), memberCount = g.Members.Count, ownerId = g.OwnerId, createdAt = g.CreatedAt,
        };
        IResult? Invalid(JsonObject b, Member m) =>
            Accounts.Str(b, "name").Length is 0 or > 60 ? Accounts.Errors(("Name", "A name of 1 to 60 characters is required."))
            : !long.TryParse(Accounts.Str(b, "tagId"), out var tag) || !site.Tags.TryGetValue(tag, out var t) ? Accounts.Errors(("TagId", "Unknown tag."))
            : t.IsLtOnly && !m.IsAdmin ? Accounts.Errors(("TagId", "This tag is reserved.")) : null;

        app.MapGet(Api + "/communities", (HttpRequest r, string? search, long? tagId, int? currentPage, int? pageSize) => With(r, m =>
        {
            var found = site.Communities.Values.Where(g => (search is not { Length: > 0 } || g.Name.Contains(search, StringComparison.OrdinalIgnoreCase) || (g.Description ?? "").Contains(search, StringComparison.OrdinalIgnoreCase))
                && (tagId is null || g.TagId == tagId)).OrderByDescending(g => g.Members.Count).ThenBy(g => g.Id).ToList();
            var size = Math.Clamp(pageSize ?? 20, 1, 100);
            return Results.Json(new { payload = found.Skip((Math.Max(1, currentPage ?? 1) - 1) * size).Take(size).Select(g => Dto(g, m)), pagination = new { totalCount = found.Count } });
        }));
        app.MapGet(Api + "/communities/mine", (HttpRequest r) => With(r, m => Results.Json(site.Communities.Values.Where(g => g.Members.Contains(m.Id)).Select(g => Dto(g, m)))));
        app.MapPost(Api + "/communities", (HttpRequest r, JsonObject b) => With(r, m =>
        {
            if (Invalid(b, m) is { } bad) return bad;
            var g = new Group { Id = site.NextId(), Name = Accounts.Str(b, "name"), Description = Accounts.Str(b, "description"), TagId = long.Parse(Accounts.Str(b, "tagId")), OwnerId = m.Id, CreatedAt = DateTimeOffset.UtcNow };
            g.Members.Add(m.Id);
            site.Communities[g.Id] = g;
            return Results.Json(Dto(g, m), statusCode: 201);
        }));
        app.MapPut(Api + "/communities/{id:long}", (HttpRequest r, long id, JsonObject b) => Owned(r, id, (m, g) =>
        {
            if (Invalid(b, m) is { } bad) return bad;
            (g.Name, g.Description, g.TagId) = (Accounts.Str(b, "name"), Accounts.Str(b, "description"), long.Parse(Accounts.Str(b, "tagId")));
            foreach (var member in site.Members.Values.Where(x => g.Members.Contains(x.Id)))
                _ = hub.Clients.User(member.Id.ToString()).SendAsync("CommunityUpdated", Dto(g, member));
            return Results.Json(Dto(g, m));
        }));
        app.MapPut(Api + "/communities/{id:long}/pin", (HttpRequest r, long id, JsonObject b) => With(r, m =>
        {
            if (!site.Communities.TryGetValue(id, out var g)) return Results.NotFound();
            _ = Accounts.Str(b, "isPinned") == "true" ? g.PinnedBy.Add(m.Id) : g.PinnedBy.Remove(m.Id);
            return Results.NoContent();
        }));
        app.MapDelete(Api + "/communities/{id:long}", (HttpRequest r, long id) => Owned(r, id, (m, g) =>
        {
            site.Communities.Remove(id);
            site.Messages.RemoveAll(x => x.CommunityId == id);
            _ = hub.Clients.Group(Room(id)).SendAsync("CommunityDeleted", id);
            return Results.NoContent();
        }));
        app.MapPost(Api + "/communities/{id:long}/members", (HttpRequest r, long id) => With(r, m =>
            site.Communities.TryGetValue(id, out var g) ? (g.Members.Add(m.Id) ? Results.NoContent() : Results.Conflict()) : Results.NotFound()));
        app.MapDelete(Api + "/communities/{id:long}/members/me", (HttpRequest r, long id) => With(r, m =>
            !site.Communities.TryGetValue(id, out var g) ? Results.NotFound() : g.OwnerId == m.Id ? Accounts.Errors(("Id", "The owner cannot leave.")) : g.Members.Remove(m.Id) ? Results.NoContent() : Results.NotFound()));
        app.MapGet(Api + "/communities/{id:long}/messages", (HttpRequest r, long id, long? beforeId, int? limit) => With(r, m =>
            !site.Communities.TryGetValue(id, out var g) ? Results.NotFound() : !g.Members.Contains(m.Id) ? Results.StatusCode(403)
            : Results.Json(site.Messages.Where(x => x.CommunityId == id && (beforeId is null || x.Id < beforeId)).TakeLast(Math.Clamp(limit ?? 50, 1, 200)))));
        app.MapPost(Api + "/communities/{id:long}/messages", (HttpRequest r, long id, JsonObject b) => With(r, m =>
        {
            if (!site.Communities.TryGetValue(id, out var g)) return Results.NotFound();
            if (!g.Members.Contains(m.Id)) return Results.StatusCode(403);
            var text = Accounts.Str(b, "text");
            if (text.Length is 0 or > 2000) return Accounts.Errors(("Text", "A message of 1 to 2000 characters is required."));
            var message = new Message(site.NextId(), id, text, DateTimeOffset.UtcNow, m.Id, m.Email.Split('@')[0]);
            site.Messages.Add(message);
            _ = hub.Clients.Group(Room(id)).SendAsync("MessageReceived", message);
            return Results.Json(message, statusCode: 201);
        }));
        app.MapGet(Api + "/me", (HttpRequest r) => With(r, m => Results.Json(new { id = m.Id, isLtAdmin = m.IsAdmin })));
        app.MapGet(Api + "/tags", (HttpRequest r) => With(r, _ => Results.Json(site.Tags.Values)));
        app.MapPut(Api + "/tags", (HttpRequest r, JsonObject b) => With(r, m =>
        {
            if (!m.IsAdmin) return Results.StatusCode(403);
            if (Accounts.Str(b, "name").Length == 0) return Accounts.Errors(("Name", "A name is required."));
            var id = long.TryParse(Accounts.Str(b, "tagId"), out var t) ? t : site.NextId();
            if (!site.Tags.ContainsKey(id) && Accounts.Str(b, "tagId").Length > 0) return Results.NotFound();
            return Results.Json(site.Tags[id] = new Tag(id, Accounts.Str(b, "name"), Accounts.Str(b, "isLtOnly") == "true"));
        }));
        app.MapDelete(Api + "/tags/{id:long}", (HttpRequest r, long id) => With(r, m =>
            !m.IsAdmin ? Results.StatusCode(403) : site.Communities.Values.Any(g => g.TagId == id) ? Accounts.Errors(("TagId", "The tag is in use.")) : site.Tags.Remove(id) ? Results.NoContent() : Results.NotFound()));
    }

    public static string Room(long id) => "community-" + id;
}

/// <summary>Hub clients subscribe to the communities they show; the access token names the member.</summary>
public sealed class CommunityHub(Site site) : Hub
{
    public override Task OnConnectedAsync()
    {
        if (Context.GetHttpContext() is not { } http || site.Caller(http.Request) is null) Context.Abort();
        return Task.CompletedTask;
    }

    public Task Subscribe(long communityId) => Groups.AddToGroupAsync(Context.ConnectionId, Community.Room(communityId));

    public Task Unsubscribe(long communityId) => Groups.RemoveFromGroupAsync(Context.ConnectionId, Community.Room(communityId));
}

/// <summary>Names a hub connection after the member whose access token opened it.</summary>
public sealed class MemberIdProvider(Site site) : IUserIdProvider
{
    public string? GetUserId(HubConnectionContext connection) => connection.GetHttpContext() is { } http ? site.Caller(http.Request)?.Id.ToString() : null;
}
