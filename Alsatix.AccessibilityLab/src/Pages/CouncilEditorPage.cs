/*
 * Form that creates a council, or edits the one whose snapshot is passed, and sends its settings
 * and governance through the view model as one action. Model property changes, posted to the main
 * thread, refill the country picker from the directory and refresh the status text and the save
 * and retry buttons. On a version conflict the page refreshes, adopts the newer version and keeps
 * the draft; on success it pops itself and, when creating, opens the new council.
 */
using Alsatix.AccessibilityLab.Controls;
using Alsatix.AccessibilityLab.Services;
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.Presentation;
using Alsatix.Presentation.ViewModels;

namespace Alsatix.AccessibilityLab.Pages;

public sealed class CouncilEditorPage : ClubPage
{
    private readonly CouncilViewModel _model;
    private readonly CouncilSnapshot? _room;
    /// <summary>
    /// Sent with each update; after a conflict it is replaced by the refreshed snapshot's version,
    /// so the next save is checked against that.
    /// </summary>
    private long? _expectedVersion;
    private readonly Entry _name = new() { Text = string.Empty };
    private readonly Editor _notice = new() { Text = string.Empty, HeightRequest = 160 };
    private readonly Entry _password = new() { IsPassword = true, IsVisible = false };
    private readonly Switch _private = new();
    private readonly Picker _country = new();
    private readonly Picker _theme = new();
    private readonly Label _status = new();
    private readonly Button _save;
    private readonly CouncilGovernanceEditor _governance;
    /// <summary>
    /// Set once the player picks a country, which stops directory updates from overriding the pick.
    /// </summary>
    private bool _countrySelectedByPlayer;
    /// <summary>
    /// True while code changes the country selection, so the picker's handler does not count that
    /// change as a player pick.
    /// </summary>
    private bool _applyingSuggestedCountry;
    private string[] _countryCodes = [];
    public CouncilEditorPage(CouncilViewModel model, CouncilSnapshot? room = null) : base(L.LoungeEditor_Create)
    {
        _model = model;
        _room = room;
        _expectedVersion = room?.Room.Version;
        _governance = new(room?.Governance);
        _private.Toggled += (_, events) => _password.IsVisible = events.Value;
        if (room is not null)
        {
            (_name.Text, _notice.Text, _private.IsToggled, _countryCodes) = (room.Room.Name, room.Room.Notice, room.Room.Private, [room.Room.Country]);
            _country.ItemsSource = _countryCodes.Select(CouncilVisual.Country).ToArray();
            // Runs before the SelectedIndexChanged handler is attached, so this initial selection
            // is not taken as a player choice.
            _country.SelectedIndex = 0;
        }
        _save = new() { Text = L.LoungeEditor_Save, AutomationId = "CouncilPrimaryAction" };
        _save.Clicked += async (_, _) => await SaveAsync();
        _country.SelectedIndexChanged += (_, _) => { if (!_applyingSuggestedCountry) _countrySelectedByPlayer = true; };
        Label("Name", _name); Label("Country", _country); Label("Theme", _theme);
        _theme.ItemsSource = CouncilCatalog.Themes.Select(CouncilVisual.Title).ToArray();
        Body.Add(GameStyle.Title(_room is null ? L.LoungeEditor_Heading : L.LoungeEditor_Settings));
        var preview = new Image { WidthRequest = 152, HeightRequest = 76, Aspect = Aspect.AspectFill };
        _theme.SelectedIndexChanged += (_, _) => { if (_theme.SelectedIndex >= 0) preview.Source = CouncilVisual.Background(CouncilCatalog.Themes[_theme.SelectedIndex]); };
        // The preview handler is attached first so an existing theme loads its image; in create
        // mode IndexOf returns -1, leaving no theme selected, and SaveAsync does nothing until one
        // is picked.
        _theme.SelectedIndex = Array.IndexOf(CouncilCatalog.Themes, room?.Room.Theme);
        Body.Add(GameStyle.Label(L.Council_ThemeExplanation, 14, GameStyle.Muted, false));
        Body.Add(preview);
        Label(L.LoungeEditor_Notice, _notice); Label(L.LoungeEditor_PasswordPlaceholder, _password);
        Body.Add(new HorizontalStackLayout { Children = { GameStyle.Label(L.LoungeEditor_Private), _private } });
        Body.Add(_governance);
        Body.Add(_status);
        var retry = GameStyle.Button(L.Common_Retry, Icon.Fixed, async () => await RetryAsync());
        retry.IsVisible = false;
        Body.Add(retry);
        Body.Add(_save);
        _model.PropertyChanged += (_, _) => MainThread.BeginInvokeOnMainThread(() =>
        {
            if (!_countrySelectedByPlayer && _model.Directory is { } directory)
            {
                _applyingSuggestedCountry = true;
                // Edit mode keeps the room's own country even if the directory lacks it, and
                // Distinct drops the duplicate when it is present; selection prefers the room's
                // country, else the directory's suggestion.
                _countryCodes = directory.Countries.Concat(_room is null ? [] : [_room.Room.Country]).Distinct().ToArray();
                _country.ItemsSource = _countryCodes.Select(CouncilVisual.Country).ToArray();
                _country.SelectedIndex = Array.IndexOf(_countryCodes, _room?.Room.Country ?? directory.SuggestedCountry);
                _applyingSuggestedCountry = false;
            }
            _status.Text = _model.Status;
            _save.IsEnabled = _model.CanAct;
            retry.IsVisible = _model.Pending is not null;
            retry.IsEnabled = !_model.IsBusy;
        });
    }
    private void Label(string text, View view)
    {
        Body.Add(GameStyle.Label(text, 15, null, true));
        // The caption doubles as the control's semantic description for screen readers.
        SemanticProperties.SetDescription(view, text);
        Body.Add(view);
    }
    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // Only create mode activates and deactivates the model here; edit mode leaves activation
        // untouched.
        if (_room is null) await _model.ActivateAsync();
    }

    protected override void OnDisappearing()
    {
        if (_room is null) _model.Deactivate();
        base.OnDisappearing();
    }

    private async Task RetryAsync()
    {
        // A successful retry leaves the page the same way a successful save does.
        if (await _model.RetryAsync() is { Success: true } saved) await LeaveAsync(saved.CouncilId);
    }

    private async Task SaveAsync()
    {
        // Requires a chosen theme and CanAct, and in create mode a confirmed dialog; CanAct is
        // checked again below because the model can change while the dialog is open.
        if (_theme.SelectedIndex < 0 || !_model.CanAct || (_room is null && !await DisplayAlertAsync(L.LoungeEditor_ConfirmTitle, L.LoungeEditor_Confirm, L.LoungeEditor_CreateAction, L.Common_Back))) return;
        if (!_model.CanAct) return;
        // Null texts become empty strings, no selected country becomes an empty code, and an empty
        // password is sent as null.
        var settings = new CouncilSettings(_name.Text ?? string.Empty, _country.SelectedIndex >= 0 ? _countryCodes[_country.SelectedIndex] : string.Empty, CouncilCatalog.Themes[_theme.SelectedIndex], _notice.Text ?? string.Empty, _private.IsToggled, string.IsNullOrEmpty(_password.Text) ? null : _password.Text);
        // Each attempt carries a fresh request id; create mode also generates the new room's id.
        var result = await _model.PerformAsync(new(Guid.NewGuid(), _room is null ? CouncilAction.Create : CouncilAction.Update, _room?.Room.Id ?? Guid.NewGuid(), ExpectedVersion: _expectedVersion, Settings: settings, Governance: _governance.Value), false, false, true);
        if (result?.Success == true)
        {
            await LeaveAsync(result.CouncilId);
        }
        else if (result?.Outcome == CouncilCode.VersionConflict)
        {
            await _model.RefreshAsync();
            // Keeps the old version if the refresh gave no snapshot; form fields are not cleared,
            // so the draft survives for another save.
            _expectedVersion = _model.Snapshot?.Room.Version ?? _expectedVersion;
            await DisplayAlertAsync(L.LoungeEditor_Changed, L.LoungeEditor_ReviewDraft, L.Common_Ok);
        }
    }

    private async Task LeaveAsync(Guid room)
    {
        // Edit mode just returns; create mode returns and then opens the newly created council by
        // its id.
        if (_room is not null) await Navigation.PopAsync();
        else { await Navigation.PopAsync(); await LabShell.OpenCouncilAsync(room); }
    }
}
