/*
 * Loads one player's showcase and, after confirmation, sends that player a gift. Both async
 * methods compare LifecycleVersion before and after awaiting and drop their work if it changed.
 */
using Alsatix.Localization;
using Alsatix.Contracts;
using Alsatix.Presentation.Services;

namespace Alsatix.Presentation.ViewModels;

public sealed class ProfileGiftsViewModel : SocialViewModel {
	private Guid? _player;

	public ProfileShowcase? Showcase { get; private set; }
	/// <summary>
	/// Falls back to ActorId when no player was given.
	/// </summary>
	public Guid? Player => _player ?? ActorId;

	public ProfileGiftsViewModel(IOnlineServices services, IUserDialogs dialogs, Action<Action>? dispatch = null, Guid? player = null)
		: base(services, dialogs, dispatch) => _player = player;

	public async Task LoadAsync() {
		Guid? id = Player; if (id is not Guid value) return;
		var epoch = LifecycleVersion;
		var showcase = await QueryAsync((social, token) => social.ShowcaseAsync(value, token));
		if (Visible && epoch == LifecycleVersion) { Showcase = showcase; Raise(nameof(Showcase)); }
	}

	protected override void OnSnapshot(SocialSnapshot snapshot) => _ = LoadAsync();
	protected override void OnReset() { Showcase = null; Raise(nameof(Showcase)); }

	public async Task SendAsync(CouncilGift gift) {
		// Returns silently unless acting is allowed, nothing is pending, gifts are permitted, a
		// player is known and the gift is in the snapshot's gift list.
		if (!CanAct || PendingCommunity is not null || Showcase?.CanSendGift != true || Player is not Guid recipient || Snapshot?.Community?.Gifts?.Contains(gift) != true) return;
		// CanAct and the version are checked again after the dialog, because either may change
		// while it is open.
		var epoch = LifecycleVersion; if (!await Dialogs.ConfirmAsync(L.ProfileGifts_ConfirmTitle, L.ProfileGifts_Confirm(GrowthCatalogText.Gift(gift), GrowthAmountText.Amount(gift.Currency, gift.Price), GiftText.Settlement), L.ProfileGifts_Send, L.Preview_Back) || !CanAct || epoch != LifecycleVersion) return; await PerformCommunityAsync(new(Guid.NewGuid(), CommunityAction.ProfileGift, recipient, L.Social_CommandFailed, false, 0, null, null, new(gift.Id, 1, gift.Price, gift.Currency), null), null, true);
	}
}
