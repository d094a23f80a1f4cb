/*
 * Keeps a profile screen's account name and status in step with the online services and a growth
 * view model whose optional sections are all off. Leave unsubscribes and increments the
 * generation, so an EnterAsync still awaiting drops its updates. Change events go through the
 * dispatcher and refresh only while visible.
 */
using System.ComponentModel;
using Alsatix.Localization;
using Alsatix.Presentation.Services;

namespace Alsatix.Presentation.ViewModels;

public sealed class ProfileViewModel : ObservableViewModel {
	private readonly IOnlineServices _services;
	private readonly Action<Action> _dispatch;
	private readonly GrowthViewModel _growth;
	private bool _visible;
	private long _generation;
	private string _accountName = L.Profile_AccountFallback, _accountInfo = L.Profile_Account;
	public string AccountName => _accountName;
	public string AccountInfo => _accountInfo;

	public ProfileViewModel(IOnlineServices services, Action<Action>? dispatch = null, GrowthViewModel? growth = null) {
		_services = services;
		_dispatch = dispatch ?? (action => action());
		_growth = growth ?? new GrowthViewModel(services, null, _dispatch) { IncludeCatalog = false, IncludeInventory = false, IncludeEvents = false, IncludeHistory = false, IncludeLedger = false };
		_growth.PropertyChanged += GrowthChanged;
	}

	public async Task EnterAsync() {
		// Calling Leave first removes any earlier subscription, so repeated EnterAsync calls don't
		// stack handlers.
		Leave(); _visible = true; var generation = _generation;
		_services.Changed += Changed;
		// Refresh runs once after initialization and again after the growth model loads, each time
		// only if no Leave happened in between.
		try { await _services.InitializeAsync(); if (!_visible || generation != _generation) return; Refresh(); await _growth.EnterAsync(); if (_visible && generation == _generation) Refresh(); }
		catch (Exception error) { if (_visible && generation == _generation) Set(ref _accountInfo, OnlineText.Error(error), nameof(AccountInfo)); }
	}
	public void Leave() {
		_visible = false; _generation++; _services.Changed -= Changed; _growth.Leave();
	}
	private void Changed() => _dispatch(ReflectSafely);
	private void Refresh() {
		// Guests get the guest title, and a signed-in player with no public name gets the
		// fallback.
		Set(ref _accountName, _services.Player is null ? L.Profile_GuestTitle : PublicIdentityState.For(_services).Name(_services.Server, _services.Player.PlayerId) ?? L.Profile_AccountFallback, nameof(AccountName));
		Set(ref _accountInfo, _services.Player is null ? L.Profile_GuestDescription : _services.LoginExpired ? L.Profile_Expired : L.Profile_Ready, nameof(AccountInfo));
	}
	private void GrowthChanged(object? sender, PropertyChangedEventArgs e) => Changed();
	private void ReflectSafely() { if (_visible) Refresh(); }
}
