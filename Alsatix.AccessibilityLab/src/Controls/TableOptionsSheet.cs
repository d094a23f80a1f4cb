/*
 * Builds a table options sheet that docks at the bottom of the screen. The constructor assembles a
 * scrolling stack: optional communication and ad sections, a players list, then game and end
 * sections that callers fill through AddGameItem, AddEndItem and AddRules. Open and Close switch
 * IsOpen and visibility together, activate or deactivate the ad offer, raise OpenChanged and move
 * focus into the sheet or back to the opener. While the sheet is open, each size change
 * re-measures the content and sets the scroll height between 80 and a cap based on the window
 * height. A second class shows a name label beside a flag image that hides when no flag source
 * exists.
 */
namespace Alsatix.AccessibilityLab.Controls;

using CountryFlagCatalog = Alsatix.Presentation.Services.CountryFlagCatalog;
using TablePlayerIdentity = Alsatix.Presentation.Services.TablePlayerIdentity;
using System.Threading.Tasks;
using Microsoft.Maui.Controls.Shapes;
using Alsatix.AccessibilityLab.Services;
using Alsatix.Contracts;
using Alsatix.Presentation.ViewModels;
using L = Alsatix.Localization.L;

/// <summary>A full-width table options sheet that grows with its content up to a screen-height cap; the table behind remains visible above it.</summary>
public sealed class TableOptionsSheet : ContentView
{
    private readonly ScrollView _scroll;
    private readonly string _gameId;
    private readonly VerticalStackLayout _items;
    /// <summary>
    /// Stay empty until a caller fills them; _end also receives the collapsed rules sections.
    /// </summary>
    private readonly VerticalStackLayout _game, _end;
    private readonly VerticalStackLayout _players;
    private readonly TableCommunicationViewModel? _communication;
    private readonly TableAdOffer? _ad;
    private readonly Button _close;
    /// <summary>
    /// Holds the button passed to the most recent Open, so that Close can give focus back to it.
    /// </summary>
    private Button? _opener;
    /// <summary>
    /// Guards against re-entry, because setting the scroll's HeightRequest can raise SizeChanged
    /// while a measurement is still running.
    /// </summary>
    private bool _measuring;
    public TableCommunicationPanel? Social { get; }
    public bool IsOpen { get; private set; }
    internal TableVoiceViewModel? KeyboardVoice => _communication?.Voice;
    public event Action<bool>? OpenChanged;

    public TableOptionsSheet(string id, TableCommunicationViewModel? communication)
    {
        _items = new VerticalStackLayout { Spacing = 12 };
        _items.Behaviors.Add(new LanguageDirectionBehavior());
        _game = new VerticalStackLayout { Spacing = 12 };
        _end = new VerticalStackLayout { Spacing = 12 };
        // Starts hidden; UpdatePlayers shows it only when at least one other human player is
        // seated.
        _players = new VerticalStackLayout { Spacing = 8, IsVisible = false };
        _gameId = id;
        WindowsKeyboardRegions.RegisterCommands(this, AppRegions.ActiveTable);
        IsVisible = false;
        LiveLanguage.BindFlowDirection(this);
        Margin = new Thickness(6, 0, 6, 0);

        BoxView grabber = new() { WidthRequest = 40, HeightRequest = 5, CornerRadius = 3,
            HorizontalOptions = LayoutOptions.Center, Margin = new Thickness(0, 2, 0, 0) };
        GameStyle.BindColor(grabber, BoxView.ColorProperty, GameStyle.Line);
        AutomationProperties.SetIsInAccessibleTree(grabber, false);
        Label title = GameStyle.SectionTitle(L.Table_Options, 18);
        title.VerticalTextAlignment = TextAlignment.Center;
        _close = GameStyle.Button("✕", $"{id}-options-close", () => Close());
        _close.WidthRequest = 44; _close.MinimumHeightRequest = 44; _close.Padding = 0; _close.FontSize = 22;
        SemanticProperties.SetDescription(_close, L.Table_CloseAndReturn);
        Grid header = new() { ColumnSpacing = 8 };
        header.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
        header.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Auto));
        header.Add(title);
        header.Add(_close, 1);

        _communication = communication;
        if (communication is not null)
        {
            _items.Add(new PrivateMatchSessionPanel(communication));
            Social = new TableCommunicationPanel(communication, embedded: true);
            // The reveal task is discarded; it re-measures first so that the target lies inside
            // the new scroll height before scrolling.
            Social.RevealRequested += view => _ = RevealAfterLayoutAsync(view);
            _items.Add(Social);
            // The offer counts as watchable when no online platform is known, or when the ad
            // policy allows that platform.
            _ad = new TableAdOffer(static () => OnlineServices.Current.Platform is not { } platform || Alsatix.Presentation.Services.TableAdPolicy.ViewerMayWatch(platform));
        }
        // People and game rules follow the spoken/input communication controls; the keyboard help
        // sits at the foot of the panel, under everything it describes.
        _items.Add(_players);
        if (_ad is not null)
            _items.Add(_ad);
        _items.Add(_game);
        _items.Add(_end);
        _scroll = new ScrollView { Content = _items };
        VerticalStackLayout sheet = new() { Spacing = 8 };
        sheet.Children.Add(grabber);
        sheet.Children.Add(header);
        sheet.Children.Add(_scroll);
        Border surface = GameStyle.Surface(sheet, null, 12);
        // Only the top edge is rounded: the sheet sits flush on the screen's bottom edge, so a
        // fully rounded card would show empty space at its lower corners.
        surface.StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(22, 22, 0, 0) };
        surface.Shadow = GameStyle.Lift(new SolidColorBrush(Colors.Black), .28f, 10, new Point(0, -3));
        Content = surface;
        // Both handlers are needed: the content grows when a section expands, and a change in the
        // sheet's width changes how the content wraps.
        _items.SizeChanged += HandleSizeChanged;
        SizeChanged += HandleSizeChanged;
    }

    public void AddGameItem(View view) => _game.Add(view);
    public void AddEndItem(View view) => _end.Add(view);
    /// <summary>Adds collapsed game rules to the bottom sheet.</summary>
    public void AddRules(string title, string text) => _end.Add(new GameOptionsSection(title, L.Table_NavRobin, GameStyle.Label(GameActionHelp.Append(text, _gameId, GameControlHelp.ActionPlatform), 15, GameStyle.Muted)));

    public void Toggle(Button opener)
    {
        if (IsOpen) Close();
        else Open(opener);
    }

    public void Open(Button opener)
    {
        // A repeat call is ignored, so the opener recorded by the first Open is kept.
        if (IsOpen) return;
        _opener = opener;
        UpdatePlayers();
        _ad?.Activate();
        // IsOpen must be true before HandleSizeChanged runs, because that method returns early
        // while the sheet is closed.
        IsOpen = IsVisible = true;
        HandleSizeChanged();
        OpenChanged?.Invoke(true);
        _ = _scroll.ScrollToAsync(0, 0, false);   // always start at the top; users scroll within it
        // Focus goes to the microphone when it is effectively visible, and otherwise to the close
        // button, which always exists.
        Button initialFocus = Social?.Microphone is { } micro && ScreenReaderFocus.IsEffectivelyVisible(micro) ? micro : _close;
        initialFocus.Focus();
        ScreenReaderFocus.EnsureFocus(initialFocus, 350);      // announce the first control, as NVDA does after a real Tab
    }

    public void Close(bool returnFocus = true)
    {
        if (!IsOpen) return;
        // Resets the social block so that the next Open starts from its top level.
        Social?.Reset();
        _ad?.Deactivate();
        IsOpen = IsVisible = false;
        OpenChanged?.Invoke(false);
        if (returnFocus) _opener?.Focus();
    }

    /// <summary>
    /// Lists the seated humans other than the viewer, ordered by seat; it is empty when there is no
    /// communication model or no binding.
    /// </summary>
    private System.Collections.Generic.IEnumerable<TableParticipantView> People
        => _communication?.Binding is { } binding
           ? binding.Players.Where(p => !p.IsBot && p.PlayerId != binding.ViewerId).OrderBy(p => p.SeatIndex)
           : [];

    private void UpdatePlayers()
    {
        // The list is rebuilt on each Open, so it reflects the seating at that moment.
        _players.Clear();
        TableParticipantView[] shown = People.ToArray();
        if (shown.Length == 0) { _players.IsVisible = false; return; }
        _players.Add(GameStyle.SectionTitle(L.Table_Players, 17));
        foreach (TableParticipantView person in shown)
        {
            TablePlayerIdentity identity = TablePlayerIdentity.Create(person.DisplayName, person.CountryCode, L.Common_Player);
            // The automation id comes from the seat index, so each player button has a distinct
            // id.
            Button profile = GameStyle.Button(L.Table_Profile(identity.Name), $"table-player-{person.SeatIndex}", () => OpenProfileAsync(person.PlayerId, identity.Name));
            profile.ImageSource = CountryFlagCatalog.Source(person.CountryCode);
            profile.ContentLayout = new Button.ButtonContentLayout(Button.ButtonContentLayout.ImagePosition.Right, 8);
            SemanticProperties.SetDescription(profile, L.Table_Profile(identity.Description));
            _players.Add(profile);
        }
        _players.IsVisible = true;
    }

    /// <summary>Opens a seated player's public profile by seat, closing this sheet first.</summary>
    public void OpenProfile(int seatIndex)
    {
        // An unknown seat does nothing; a missing display name falls back to the generic player
        // label.
        if (People.FirstOrDefault(p => p.SeatIndex == seatIndex) is { } person)
            OpenProfileAsync(person.PlayerId, person.DisplayName ?? L.Common_Player);
    }

    // Closes the sheet, then opens the shared public-profile page while the table remains mounted.
    private async void OpenProfileAsync(Guid playerId, string name)
    {
        Element? node = this;
        // Walks up the parents to the nearest Page; if the sheet is not attached to one, nothing
        // happens and the sheet stays open.
        while (node is not null and not Page)
            node = node.Parent;
        if (node is not Page page) return;
        // Focus is not returned to the opener, because the app is about to navigate to the profile
        // page.
        Close(false);
        try
        {
            // Navigation failures are logged rather than thrown, because an async void method has
            // no caller to receive an exception.
            await page.Navigation.PushAsync(new Pages.PublicPlayerPage(playerId, name));
        }
        catch (Exception error) { AppFaultLog.Record("open profile", error); }
    }

    /// <summary>Closes the sheet, or retreats one step of the social block when it is nested there. Returns false when the sheet is already closed.</summary>
    public bool TryClose()
    {
        if (!IsOpen) return false;
        // When the social block collapses one nested level, the sheet stays open and the step
        // counts as handled.
        if (Social?.Collapse() == true) return true;
        Close();
        return true;
    }

    private void HandleSizeChanged()
    {
        if (!IsOpen || _measuring || Handler is null)
            return;
        _measuring = true;
        try
        {
            // If the view has not been laid out yet, a width of 320 is assumed; the 24 subtracted
            // gives the content its measuring width.
            double width = Width > 0 ? Width : 320;
            double measured = _items.Measure(Math.Max(1, width - 24), double.PositiveInfinity).Height;
            // For example, a 1000-high window gives 360, which is inside 200 to 400; with no
            // window, 720 × 0.36 = 259.2.
            double cap = Math.Clamp((Window?.Height ?? 720) * 0.36, 200, 400);
            // Content measuring 50 is raised to 80, and content measuring 900 is cut to the cap so
            // that the rest scrolls.
            double height = Math.Min(Math.Max(80, measured), cap);
            // The half-pixel tolerance avoids re-setting an almost equal height, which would
            // trigger another layout pass and another size change.
            if (Math.Abs(_scroll.HeightRequest - height) > .5)
                _scroll.HeightRequest = height;
        }
        finally
        {
            _measuring = false;
        }
    }

    /// <summary>
    /// A null target scrolls to the top at once; any other target is scrolled into view with
    /// animation.
    /// </summary>
    private async Task RevealAfterLayoutAsync(View? target)
    {
        HandleSizeChanged();
        if (target is null)
            await _scroll.ScrollToAsync(0, 0, false);
        else
            await _scroll.ScrollToAsync(target, ScrollToPosition.MakeVisible, true);
    }

    private void HandleSizeChanged(object? sender, EventArgs e) => HandleSizeChanged();
}

/// <summary>A person's name with a small country flag to its start, hidden when no valid country is shown.</summary>
internal sealed class TablePlayerName : Grid
{
    private readonly Label _name;
    /// <summary>
    /// Remembers the last flag source, so the image source is reassigned only when the country
    /// changes.
    /// </summary>
    private string? _source;
    private readonly Image _flag = new()
    {
        WidthRequest = 20,
        HeightRequest = 15,
        Aspect = Aspect.AspectFit,
        VerticalOptions = LayoutOptions.Center,
        InputTransparent = true,
        IsVisible = false
    };
    public TablePlayerName(Label name)
    {
        _name = name;
        ColumnSpacing = 4;
        // Right-to-left flow mirrors the columns, so the star-sized name column lies on the right
        // and the auto-sized flag column lies to its left.
        FlowDirection = FlowDirection.RightToLeft;
        ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
        ColumnDefinitions.Add(new ColumnDefinition(GridLength.Auto));
        // The flag is decorative and is hidden from assistive technology, so a screen reader reads
        // only the name.
        AutomationProperties.SetIsInAccessibleTree(_flag, false);
        AutomationProperties.SetExcludedWithChildren(_flag, true);
        Add(name);
        this.Add(_flag, 1);
    }
    public void Apply(TablePlayerIdentity identity)
    {
        _name.Text = identity.VisibleName;
        string? source = CountryFlagCatalog.Source(identity.CountryCode);
        if (source != _source)
        {
            _source = source;
            _flag.Source = source;
        }
        _flag.IsVisible = source is not null;
        // Without a flag the column spacing is removed, so the name is not offset by an empty
        // 4-unit gap.
        ColumnSpacing = _flag.IsVisible ? 4 : 0;
    }
}
