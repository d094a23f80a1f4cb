// Stand-in part: the operator's official inbox, read at start from a small data file (inbox.json beside the stand-in, or
// the path given as --inbox), with times in minutes before the stand-in's start. Every account reads the same plain
// messages (no gift), newest first a page at a time, and marks them read for itself. A player's replies and help requests
// are kept in memory and not sent anywhere: the stand-in's log shows each one for the operator.
using System.Text.Json;
using Alsatix.Contracts;

namespace Alsatix.Server;

/// <summary>One entry of the data file; SentMinutesAgo counts back from the stand-in's start.</summary>
public sealed record OperatorMessage(string Title, string Body, int SentMinutesAgo);

public sealed partial class Store
{
    const int OfficialPage = 3;
    // Newest first; Sequence numbers them from the oldest (1), and a page's NextBefore is its last Sequence.
    readonly List<OfficialMessage> _official = [];
    readonly Dictionary<(Guid Player, Guid Message), DateTimeOffset?> _officialRead = [];
    readonly Dictionary<Guid, (Guid Player, Guid? Message, string Text)> _officialReplies = [];

    /// <summary>Reads the operator's messages; a missing file holds none.</summary>
    public void LoadInbox(string path)
    {
        if (!File.Exists(path)) return;
        var now = DateTimeOffset.UtcNow;
        var sequence = 0L;
        foreach (var m in JsonSerializer.Deserialize<OperatorMessage[]>(File.ReadAllText(path), JsonSerializerOptions.Web)!.OrderByDescending(m => m.SentMinutesAgo))
            lock (_gate) _official.Insert(0, new(Guid.NewGuid(), m.Title, m.Body, now.AddMinutes(-m.SentMinutesAgo), null, 0, 0, "", 0, ++sequence));
    }

    OfficialMessage Seen(Account me, OfficialMessage message) => message with { ReadAt = _officialRead.GetValueOrDefault((me.Id, message.Id)) };

    long Unread(Account me) => _official.Count(m => !_officialRead.ContainsKey((me.Id, m.Id)));

    public IResult Official(Account me, long? before)
    {
        var page = _official.Where(m => m.Sequence < (before ?? long.MaxValue)).Take(OfficialPage).Select(m => Seen(me, m)).ToArray();
        long? next = page.Length > 0 && page[^1].Sequence > 1 ? page[^1].Sequence : null;
        return Results.Ok(new OfficialInbox(page, Unread(me), next));
    }

    public IResult FindOfficial(Account me, Guid id) =>
        _official.Find(m => m.Id == id) is { } message ? Results.Ok(new OfficialInbox([Seen(me, message)], Unread(me), null)) : Results.NotFound();

    public IResult ReadOfficial(Account me, Guid id)
    {
        if (!_official.Exists(m => m.Id == id)) return Results.NotFound();
        _officialRead.TryAdd((me.Id, id), DateTimeOffset.UtcNow);
        return Results.NoContent();
    }

    /// <summary>A reply to one message, or with none a help request: kept once per request id and shown in the log.</summary>
    public IResult ReplyOfficial(Account me, Guid? id, OfficialReply reply, ILogger log)
    {
        var message = _official.Find(m => m.Id == id);
        if (id is not null && message is null) return Results.NotFound();
        if (_officialReplies.TryAdd(reply.RequestId, (me.Id, id, reply.Text)))
            log.LogInformation("{Kind} from {UserName}: {Text}", message is null ? "Help request" : $"Reply to \"{message.Title}\"", me.UserName, reply.Text);
        return Results.NoContent();
    }
}

public static class InboxRoutes
{
    public static void Map(WebApplication app, Store store)
    {
        var log = app.Services.GetRequiredService<ILoggerFactory>().CreateLogger("Alsatix.Server.Inbox");
        store.LoadInbox(app.Configuration["inbox"] ?? Path.Combine(AppContext.BaseDirectory, "inbox.json"));
        app.MapGet("mobile/inbox", (HttpContext http, long? before) => store.Serve(http, me => store.Official(me, before)));
        app.MapGet("mobile/inbox/{id:guid}", (HttpContext http, Guid id) => store.Serve(http, me => store.FindOfficial(me, id)));
        app.MapPost("mobile/inbox/{id:guid}/read", (HttpContext http, Guid id) => store.Serve(http, me => store.ReadOfficial(me, id)));
        app.MapPost("mobile/inbox/{id:guid}/replies", (HttpContext http, Guid id, OfficialReply reply) =>
            store.Serve(http, me => store.ReplyOfficial(me, id, reply, log)));
        app.MapPost("mobile/replies", (HttpContext http, OfficialReply reply) => store.Serve(http, me => store.ReplyOfficial(me, null, reply, log)));
    }
}
