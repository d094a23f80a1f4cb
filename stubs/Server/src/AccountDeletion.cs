// Stand-in part: free account deletion as PrivacyPage sends it. The account is removed from memory at once, with its
// sessions, and the request's receipt answers its status afterwards. In memory only.
using Alsatix.Contracts;

namespace Alsatix.Server;

public sealed partial class Store
{
    readonly Dictionary<Guid, (string Secret, AccountDeletionStatus Status)> _deletions = [];

    public IResult DeletionStatus(DeletionStatusRequest input) =>
        _deletions.TryGetValue(input.RequestId, out var deletion) && deletion.Secret == input.ReceiptSecret
            ? Results.Ok(deletion.Status) : Results.NotFound();

    public IResult Delete(Account me, DeleteAccountRequest input)
    {
        if (string.IsNullOrEmpty(input.ReceiptSecret) || _deletions.ContainsKey(input.RequestId)) return Results.Conflict();
        var now = DateTimeOffset.UtcNow;
        var status = new AccountDeletionStatus(input.RequestId, "completed", now, now, now);
        _deletions[input.RequestId] = (input.ReceiptSecret, status);
        Remove(me);
        return Results.Ok(status);
    }

    /// <summary>Forgets the account: its name, sessions, e-mail and privacy, its place in others' lists and conversations,
    /// the tables it hosts, its presence and membership in lounges and friend groups, and its waiting ticket.</summary>
    void Remove(Account gone)
    {
        _accounts.Remove(gone.Id);
        _names.Remove(gone.UserName);
        foreach (var token in _refresh.Where(p => p.Value.Player == gone.Id).Select(p => p.Key).ToArray()) EndSession(token);
        foreach (var access in _access.Where(p => p.Value.Player == gone.Id).Select(p => p.Key).ToArray()) _access.Remove(access);
        _emails.Remove(gone.Id);
        _privacy.Remove(gone.Id);
        foreach (var other in _accounts.Values)
        {
            Unlink(other, gone);
            other.Blocked.Remove(gone.Id);
        }
        foreach (var pair in _messages.Keys.Where(k => k.Item1 == gone.Id || k.Item2 == gone.Id).ToArray()) _messages.Remove(pair);
        foreach (var table in _tables.Values.Where(t => t.Host == gone.Id).ToArray()) _tables.Remove(table.Id);
        foreach (var lounge in _lounges.Values) { lounge.Present.Remove(gone.Id); lounge.Members.Remove(gone.Id); }
        foreach (var group in _groups.Values) group.Members.Remove(gone.Id);
        Cancel(gone.Id, null);
    }
}

public static class AccountDeletionRoutes
{
    public static void Map(WebApplication app, Store store)
    {
        app.MapPost("account/deletion-status", (DeletionStatusRequest input) => store.Locked(() => store.DeletionStatus(input)));
        app.MapPost("account/delete-free", (HttpContext http, DeleteAccountRequest input) => store.Serve(http, me => store.Delete(me, input)));
    }
}
