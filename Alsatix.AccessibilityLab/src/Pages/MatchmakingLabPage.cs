/*
 * Builds an accessibility lab page that drives a MatchmakingPresenter against a
 * LocalMatchmakingScenario, which simulates the queue and a local match. Each button handler
 * changes the presenter, the scenario or both, then calls Update. Update re-derives every label,
 * seat, enabled state and the connection button text from those two objects, and publishes any
 * queued presenter announcements. Scenario changes reach the presenter only through ApplySnapshot,
 * from DeliverScenario, reconnect or the old-reply button, so the presenter's confirmed state can
 * lag behind the scenario. Reset replaces both objects with new instances.
 */
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.AccessibilityLab.Services;
using Alsatix.Matchmaking.Presentation;

namespace Alsatix.AccessibilityLab.Pages;

/// <summary>Exercises the shared lobby presenter without service or render timing variables.</summary>
public sealed class MatchmakingLabPage : LabPage
{
    private readonly RadioButton _twoPlayers;
    private readonly RadioButton _fourPlayers;
    private readonly CheckBox _allowBots;
    private readonly Label _status;
    private readonly Label _wait;
    private readonly Label _scenarioDetails;
    private readonly Label _readiness;
    private readonly Button _start;
    private readonly Button _cancel;
    private readonly Button _deliver;
    private readonly Button _addHuman;
    private readonly Button _connection;
    private readonly Button _ready;
    private readonly Button _otherReady;
    private readonly Button _cancelMatch;
    /// <summary>
    /// Not readonly because Reset swaps in a new presenter, and the handlers read the field on
    /// every click rather than keeping the first instance.
    /// </summary>
    private MatchmakingPresenter _presenter = new();
    /// <summary>
    /// The scenario clock starts at the current UTC time, and the page moves it only through the
    /// Advance button.
    /// </summary>
    private LocalMatchmakingScenario _scenario = new(DateTimeOffset.UtcNow);
    /// <summary>
    /// Four seat labels cover the largest player count offered, and Update hides those beyond the
    /// requested count.
    /// </summary>
    private readonly Label[] _seats = new Label[4];
    /// <inheritdoc/>
    public MatchmakingLabPage() : base(L.MatchmakingLab_Title, L.MatchmakingLab_Intro)
    {
        Body.Add(Heading(L.MatchmakingLab_Heading));
        Body.Add(Text(L.MatchmakingLab_Count));
        _twoPlayers = new RadioButton { Content = L.MatchmakingLab_Two, GroupName = MatchmakingCountGroup, IsChecked = true, AutomationId = TwoPlayersId, FontSize = 18 };
        _fourPlayers = new RadioButton { Content = L.MatchmakingLab_Four, GroupName = MatchmakingCountGroup, AutomationId = FourPlayersId, FontSize = 18 };
        Body.Add(_twoPlayers);
        Body.Add(_fourPlayers);
        Body.Add(Text(L.MatchmakingLab_BotConsent));
        _allowBots = new CheckBox { IsChecked = false, AutomationId = AllowBotsId };
        SemanticProperties.SetDescription(_allowBots, L.MatchmakingLab_BotDescription);
        Body.Add(_allowBots);
        Body.Add(Text(L.MatchmakingLab_BotHint));
        _start = ActionButton(L.MatchmakingLab_Start, StartId, (_, _) =>
        {
            // Returns before touching the scenario, so the scenario is never started without a
            // request the presenter accepted.
            if (!_presenter.CanBeginRequest) return;
            // The same request object goes to the scenario next; for example, with Four checked
            // and bots allowed, it asks for 4 players with bot consent under a fresh id.
            JoinQueueRequest request = _presenter.BeginRequest(Guid.NewGuid(), _fourPlayers.IsChecked ? 4 : 2, _allowBots.IsChecked);
            _scenario.Begin(request);
            Update();
        });
        Body.Add(_start);
        Body.Add(ActionButton(L.MatchmakingLab_Friends, FriendsId, (_, _) => Say(L.MatchmakingLab_FriendsHint)));

        // The initial text is overwritten by the Update call at the end of the constructor.
        _status = Text(LabIds.StatusId, StatusId);
        _wait = Text(LabIds.StatusId, WaitId);
        Body.Add(Heading(L.MatchmakingLab_Status));
        Body.Add(_status);
        Body.Add(_wait);
        Body.Add(ActionButton(L.MatchmakingLab_ReadWait, ReadWaitId, (_, _) => Say(_presenter.DescribeWait(_scenario.Now))));
        _cancel = ActionButton(L.MatchmakingLab_Cancel, CancelId, (_, _) =>
        {
            // The scenario queue is cancelled only if the presenter accepted the cancel, and
            // Update runs either way so the status shows the outcome.
            if (_presenter.BeginCancel()) _scenario.CancelQueue();
            Update();
        });
        Body.Add(_cancel);
        Body.Add(Heading(L.MatchmakingLab_Lineup));
        for (int index = 0; index < _seats.Length; index++)
        {
            // Seats are numbered from 1, giving automation ids "MatchmakingLab.Seat1" through
            // "MatchmakingLab.Seat4".
            _seats[index] = Text(L.MatchmakingLab_SeatEmpty(index + 1), $"{SeatIdPrefix}{index + 1}");
            Body.Add(_seats[index]);
        }

        _readiness = Text(L.MatchmakingLab_NoMatch, ReadinessId);
        Body.Add(_readiness);
        _ready = ActionButton(L.MatchmakingLab_Ready, ReadyId, (_, _) =>
        {
            // The readiness buttons change only the scenario; the presenter's snapshot stays as it
            // was.
            _scenario.MarkViewerReady();
            Say(ScenarioText());
            Update();
        });
        _otherReady = ActionButton(L.MatchmakingLab_ReadyOthers, OtherReadyId, (_, _) =>
        {
            _scenario.MarkOtherHumansReady();
            Say(ScenarioText());
            Update();
        });
        _cancelMatch = ActionButton(L.MatchmakingLab_CancelMatch, CancelMatchId, (_, _) =>
        {
            _scenario.CancelUnstartedMatch();
            Say(ScenarioText());
            Update();
        });
        Body.Add(_ready);
        Body.Add(_otherReady);
        Body.Add(_cancelMatch);
        Body.Add(Heading(L.MatchmakingLab_Tools));
        Body.Add(Text(L.MatchmakingLab_ClockHint));
        _scenarioDetails = Text(LabIds.StatusId, ScenarioId);
        Body.Add(_scenarioDetails);
        _deliver = ActionButton(L.MatchmakingLab_Deliver, DeliverId, (_, _) => DeliverScenario());
        Body.Add(_deliver);
        _addHuman = ActionButton(L.MatchmakingLab_AddHuman, AddHumanId, (_, _) =>
        {
            // The new human is delivered at once, so the presenter sees the changed snapshot in
            // the same click.
            _scenario.AddCompatibleHuman();
            DeliverScenario();
        });
        Body.Add(_addHuman);
        Body.Add(ActionButton(L.MatchmakingLab_Advance, AdvanceId, (_, _) =>
        {
            // Moves the simulated clock 30 seconds, passing the presenter's connection state, and
            // then delivers the resulting snapshot.
            _scenario.Advance(TimeSpan.FromSeconds(30), _presenter.IsConnected);
            DeliverScenario();
        }));
        Body.Add(ActionButton(L.MatchmakingLab_OldReply, OldReplyId, (_, _) =>
        {
            // Re-applies the scenario's first join response without asking for a refresh,
            // modelling a late reply arriving after newer state.
            if (_scenario.OriginalJoinResponse is { } response)
            {
                _presenter.ApplySnapshot(response, refreshRequired: false);
            }
            Update();
        }));
        _connection = ActionButton(L.MatchmakingLab_Disconnect, ConnectionId, (_, _) =>
        {
            _presenter.SetConnected(!_presenter.IsConnected);
            // Only a reconnect applies the current snapshot, and it forces refreshRequired true;
            // disconnecting applies nothing.
            if (_presenter.IsConnected && _scenario.Current is { } snapshot) _presenter.ApplySnapshot(snapshot, true);
            Update();
        });
        Body.Add(_connection);
        Body.Add(ActionButton(L.MatchmakingLab_Reset, ResetId, (_, _) =>
        {
            _presenter = new();
            _scenario = new(DateTimeOffset.UtcNow);
            Say(L.MatchmakingLab_ResetHint);
            Update();
        }));
        AddAnnouncementPanel();
        // The radios matter here only before a request exists, because Update then takes the seat
        // count from the request.
        _twoPlayers.CheckedChanged += (_, _) => Update();
        _fourPlayers.CheckedChanged += (_, _) => Update();
        Update();
    }

    private void DeliverScenario()
    {
        // Passes the presenter's own NeedsRefresh flag; with no current scenario snapshot, it only
        // refreshes the page.
        if (_scenario.Current is { } current) _presenter.ApplySnapshot(current, _presenter.NeedsRefresh);
        Update();
    }

    private void Update()
    {
        _status.Text = _presenter.StatusText;
        _wait.Text = _presenter.DescribeWait(_scenario.Now);
        _scenarioDetails.Text = L.MatchmakingLab_Scenario(
            _scenario.Now.ToString(ScenarioTimeFormat, UiText.Culture),
            _scenario.CompatibleHumans);
        _start.IsEnabled = _presenter.CanBeginRequest;
        // The count options and bot consent lock together with Start once a request is under way.
        _twoPlayers.IsEnabled = _fourPlayers.IsEnabled = _allowBots.IsEnabled = _presenter.CanBeginRequest;
        _cancel.IsEnabled = _presenter.CanCancel;
        _deliver.IsEnabled = _presenter.IsConnected && _scenario.Current is not null;
        _addHuman.IsEnabled = _scenario.Current?.Status == QueueTicketStatus.Waiting;
        _connection.Text = _presenter.IsConnected ? L.MatchmakingLab_Disconnect : L.MatchmakingLab_Reconnect;

        QueueTicketSnapshot? confirmed = _presenter.Snapshot;
        bool ready = confirmed is { Status: QueueTicketStatus.Matched };
        // Example: with no request and Four checked, 4 seats show; after a 2-player request, seats
        // 3 and 4 stay hidden even if Four is checked later.
        int requestedCount = _presenter.Request?.Preferences.PlayerCount ?? (_fourPlayers.IsChecked ? 4 : 2);
        for (int index = 0; index < _seats.Length; index++)
        {
            _seats[index].IsVisible = index < requestedCount;
            // Until the presenter holds a Matched snapshot, every seat reads as unconfirmed.
            if (!ready)
            {
                _seats[index].Text = L.MatchmakingLab_SeatUnconfirmed(index + 1);
                continue;
            }
            int humans = _presenter.Snapshot!.HumanCount;
            // Seat 1 is always the viewer, then humans, then bots; with 2 humans in 4 seats: You,
            // Human 2, Bot 1, Bot 2 (index 2 gives 2 - 2 + 1 = 1).
            string occupant = index == 0 ? L.MatchmakingLab_You
                : index < humans ? L.MatchmakingLab_Human(index + 1)
                : L.MatchmakingLab_Bot(index - humans + 1);
            _seats[index].Text = L.MatchmakingLab_Seat(index + 1, occupant);
        }

        _readiness.Text = ready ? ScenarioText() : L.MatchmakingLab_LineupUnconfirmed;
        // Readiness actions need a matched snapshot, a live connection, no pending refresh and a
        // scenario still awaiting start.
        bool canCoordinateStart = ready && _presenter.IsConnected && !_presenter.NeedsRefresh
            && _scenario.MatchStage == SimulatedMatchStage.AwaitingStart;
        _ready.IsEnabled = canCoordinateStart && !_scenario.ViewerReady;
        // Marking others ready needs at least one other human in the confirmed snapshot.
        _otherReady.IsEnabled = canCoordinateStart && !_scenario.OtherHumansReady && _presenter.Snapshot!.HumanCount > 1;
        _cancelMatch.IsEnabled = canCoordinateStart;
        foreach (PresentationAnnouncement message in _presenter.DrainAnnouncements())
        {
            // Keep this stable across presenter instances/runs. HashCode is seeded
            // per process, which makes it a poor payload contract.
            byte[] hash = System.Security.Cryptography.SHA256.HashData(
                System.Text.Encoding.UTF8.GetBytes(message.Key));
            // The first 16 bytes of the SHA-256 digest become the id, so the same announcement key
            // always yields the same Guid.
            Guid id = new(hash.AsSpan(0, 16));
            Announcements.Publish(new LabEvent(
                id,
                LabEventKind.Instruction,
                message.Text));
        }
    }

    /// <summary>
    /// Describes the scenario's match stage; while awaiting start it shows ready humans against the
    /// current snapshot's human count, falling back to LabIds.StatusId when there is no snapshot.
    /// </summary>
    private string ScenarioText() => _scenario.MatchStage switch
    {
        SimulatedMatchStage.AwaitingStart =>
            L.MatchmakingLab_AwaitingReady(_scenario.ReadyHumans, _scenario.Current?.HumanCount.ToString(UiText.Culture) ?? LabIds.StatusId),
        SimulatedMatchStage.Starting =>
            L.MatchmakingLab_ReadyComplete,
        SimulatedMatchStage.Cancelled =>
            L.MatchmakingLab_Cancelled,
        _ => L.MatchmakingLab_NoLocalMatch,
    };

    private const string MatchmakingCountGroup = "MatchmakingLab.Count";
    private const string TwoPlayersId = "MatchmakingLab.Two";
    private const string FourPlayersId = "MatchmakingLab.Four";
    private const string AllowBotsId = "MatchmakingLab.AllowBots";
    private const string StartId = "MatchmakingLab.Start";
    private const string FriendsId = "MatchmakingLab.Friends";
    private const string StatusId = "MatchmakingLab.Status";
    private const string WaitId = "MatchmakingLab.Wait";
    private const string ReadWaitId = "MatchmakingLab.ReadWait";
    private const string CancelId = "MatchmakingLab.Cancel";
    private const string SeatIdPrefix = "MatchmakingLab.Seat";
    private const string ReadinessId = "MatchmakingLab.Readiness";
    private const string ReadyId = "MatchmakingLab.Ready";
    private const string OtherReadyId = "MatchmakingLab.OtherReady";
    private const string CancelMatchId = "MatchmakingLab.CancelMatch";
    private const string ScenarioId = "MatchmakingLab.Scenario";
    private const string DeliverId = "MatchmakingLab.Deliver";
    private const string AddHumanId = "MatchmakingLab.AddHuman";
    private const string AdvanceId = "MatchmakingLab.Advance";
    private const string OldReplyId = "MatchmakingLab.OldReply";
    private const string ConnectionId = "MatchmakingLab.Connection";
    private const string ResetId = "MatchmakingLab.Reset";
    /// <summary>
    /// A 24-hour clock with seconds, formatted with UiText.Culture in the scenario details.
    /// </summary>
    private const string ScenarioTimeFormat = "HH:mm:ss";

    /// <inheritdoc/>
    protected override void ApplyTextSize()
        => _twoPlayers.FontSize = _fourPlayers.FontSize = LargeText ? 24 : 18;
}
