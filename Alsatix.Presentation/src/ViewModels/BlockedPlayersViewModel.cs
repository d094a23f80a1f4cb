/*
 * Lists blocked accounts from the latest social snapshot, or an empty list when none is loaded,
 * and unblocks one through the base class's PerformAsync with L.Friends_Unblocked.
 */
using Alsatix.Client;
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.Presentation.Services;

namespace Alsatix.Presentation.ViewModels;

public sealed class BlockedPlayersViewModel : SocialViewModel
{
    public BlockedPlayersViewModel(IOnlineServices services, IUserDialogs dialogs, Action<Action>? dispatch = null)
        : base(services, dialogs, dispatch) { }

    public IReadOnlyList<AccountProfile> Blocked => Snapshot?.BlockedPlayers ?? [];
    public SocialPerson? Person(Guid id) => Snapshot?.Community.People.FirstOrDefault(c => c.PlayerId == id);
    /// <summary>
    /// Prefers the community entry with the same player id for the name, falling back to the name
    /// stored on the blocked profile.
    /// </summary>
    public string Name(AccountProfile person) => Person(person.PlayerId)?.Name ?? person.Name;

    public Task UnblockAsync(AccountProfile person) => PerformAsync(
        (c, ct) => c.FriendActionAsync(person.PlayerId, FriendActions.Unblock, ct), L.Friends_Unblocked);

    protected override void OnSnapshot(SocialSnapshot snapshot) => Raise(string.Empty);
    protected override void OnReset() => Raise(string.Empty);
}
