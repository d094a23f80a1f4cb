using Microsoft.Maui;
using Microsoft.Maui.Accessibility;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Alsatix.AccessibilityLab.Services;
using Alsatix.Presentation.ViewModels;
using Alsatix.Localization;

namespace Alsatix.AccessibilityLab.Controls;

/// <summary>
/// The table's top bar: the game's name and a leave button, with options around them.
/// Once loaded, it takes the talk button for the voice held by the page's options sheet
/// and places it beside Options.
/// </summary>
public sealed class TableTopBar : Grid
{
    private readonly Label _title;
    private readonly Label _problemText;
    private readonly Border _problem;
    private readonly Ellipse _dot;
    private string? _problemValue;
    private string? _noticeValue;
    private int _noticeGeneration;
    private PieceAccessibilityActions? _readAction;
    private readonly Button _replay;
    private readonly BoxView _balance = new()
    {
        WidthRequest = 48,
        Color = Colors.Transparent,
        IsVisible = false,
        InputTransparent = true
    };
    private Func<Task>? _replayAction;

    public Button? MicrophoneButton { get; private set; }

    public TableTopBar(string title, string id, Action leave, Action options)
    {
        FlowDirection = FlowDirection.LeftToRight;
        ColumnSpacing = 10;
        Margin = new Thickness(8, 6, 8, 2);
        ColumnDefinitions.Add(new ColumnDefinition(new GridLength(48)));
        ColumnDefinitions.Add(new ColumnDefinition(GridLength.Auto));
        ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
        ColumnDefinitions.Add(new ColumnDefinition(GridLength.Auto));
        ColumnDefinitions.Add(new ColumnDefinition(new GridLength(48)));
        AutomationProperties.SetIsInAccessibleTree(_balance, false);
        LeaveButton = GameStyle.IconButton(
            Alsatix.Presentation.Icons.Close,
            L.Table_Leave,
            id + ".Leave",
            leave);
        OptionsButton = GameStyle.IconButton(
            Alsatix.Presentation.Icons.Options,
            L.Table_Options,
            id + ".Options",
            options);
        _title = GameStyle.Label(title, 20, GameStyle.OnFelt, true);
        _title.HorizontalTextAlignment = TextAlignment.Center;
        _title.MaxLines = 1;
        _title.LineBreakMode = LineBreakMode.TailTruncation;
        SemanticProperties.SetHeadingLevel(_title, SemanticHeadingLevel.Level1);

        // A problem and an ordinary notice both say one line under the game's own name.
        _problemText = GameStyle.Label(string.Empty, 12, GameStyle.Ink, true);
        _problemText.TextColor = GameStyle.Ink;
        _problemText.MaxLines = 1;
        _problemText.LineBreakMode = LineBreakMode.TailTruncation;
        var dot = new Ellipse
        {
            WidthRequest = 7,
            HeightRequest = 7,
            Fill = new SolidColorBrush(GameStyle.Danger),
            VerticalOptions = LayoutOptions.Center
        };
        _dot = dot;
        AutomationProperties.SetIsInAccessibleTree(dot, false);
        _problem = new Border
        {
            Padding = new Thickness(8, 1),
            IsVisible = false,
            HorizontalOptions = LayoutOptions.Center,
            BackgroundColor = Color.FromArgb("#fff1d8"),
            Stroke = Colors.Transparent,
            StrokeThickness = 0,
            StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle { CornerRadius = 9 },
            Content = new HorizontalStackLayout
            {
                Spacing = 5,
                Behaviors =
                {
                    new Alsatix.AccessibilityLab.Services.LanguageDirectionBehavior()
                },
                Children = { dot, _problemText }
            }
        };
        var secondLine = new Grid
        {
            HeightRequest = 48,
            RowDefinitions =
            {
                new RowDefinition(GridLength.Star),
                new RowDefinition(new GridLength(18))
            },
            Behaviors =
            {
                new Alsatix.AccessibilityLab.Services.LanguageDirectionBehavior()
            }
        };
        secondLine.Add(_title);
        Grid.SetRowSpan(_title, 2);
        _title.VerticalTextAlignment = TextAlignment.Center;
        secondLine.Add(_problem, row: 1);
        this.Add(LeaveButton, 0, 0);
        this.Add(_balance, 1, 0);
        this.Add(secondLine, 2, 0);
        this.Add(OptionsButton, 4, 0);
        Alsatix.AccessibilityLab.Services.WindowsKeyboardRegions.RegisterCommands(this, Scopes.Top);
        _replay = GameStyle.Button(
            L.Table_Replay,
            id + ".Replay",
            async () => await ReplayAsync());
        _replay.IsVisible = false;
        this.Add(_replay, 2, 0);
        _id = id;
        Loaded += (_, _) => { Current = this; AttachMicrophone(); };
        Unloaded += (_, _) => { if (Current == this) Current = null; _noticeGeneration++; _noticeValue = null; };
    }

    /// <summary>
    /// The table being played. Set when the bar loads; null with none on screen.
    /// </summary>
    public static TableTopBar? Current { get; private set; }

    private void AttachMicrophone()
    {
        if (MicrophoneButton is not null)
        {
            return;
        }
        Element? page = this;
        while (page is not null && page is not Page)
        {
            page = page.Parent;
        }
        if (page is null)
        {
            return;
        }
        var voice = page
            .GetVisualTreeDescendants()
            .OfType<TableOptionsSheet>()
            .FirstOrDefault()?
            .KeyboardVoice;
        if (voice is not null)
        {
            AttachVoice(voice);
        }
    }

    /// <summary>
    /// Adds the talk button for a voice beside Options, once.
    /// </summary>
    public void AttachVoice(TableVoiceViewModel voice)
    {
        if (MicrophoneButton is not null)
        {
            return;
        }
        var talk = TableVoicePanel.MakeMicrophone(voice, _id + ".Talk");
        talk.SetBinding(IsVisibleProperty, nameof(voice.ShowMicrophone));
        // The balancing column follows the talk button, so the title stays centred.
        _balance.SetBinding(IsVisibleProperty, new Binding(nameof(IsVisible), source: talk));
        MicrophoneButton = talk;
        Grid.SetColumn(talk, 3);
        Children.Insert(Children.IndexOf(OptionsButton), talk);
    }

    public Button LeaveButton { get; }

    public Button OptionsButton { get; }

    /// <summary>Offers a replay in place of the title; null removes it.</summary>
    public void SetReplay(Func<Task>? action)
    {
        _replayAction = action;
        _replay.IsVisible = action is not null;
        _title.IsVisible = action is null;
    }

    private async Task ReplayAsync()
    {
        if (_replayAction is null)
        {
            return;
        }
        _replay.IsEnabled = false;
        try
        {
            await _replayAction();
        }
        catch (Exception problem)
        {
            // Speaking can fail at a seam; an unheard player still leaves through
            // the bar's own controls.
            AppFaultLog.Record(L.FaultSite_ReplayNotice, problem);
            SemanticScreenReader.Default.Announce(L.Table_ReplayFailed);
        }
        finally
        {
            _replay.IsEnabled = true;
        }
    }

    /// <summary>The table's status line, shown here but never the only place it is said.</summary>
    public void SetProblem(string? text) { _problemValue = string.IsNullOrWhiteSpace(text) ? null : text; Refresh(); }

    /// <summary>An ordinary notice, shown while no problem stands.</summary>
    public void ShowNotice(string? text, int milliseconds = 5000)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return;
        }
        _noticeValue = text;
        var generation = ++_noticeGeneration;
        Refresh();
        Dispatcher.DispatchDelayed(TimeSpan.FromMilliseconds(milliseconds), () => { if (generation == _noticeGeneration) { _noticeValue = null; Refresh(); } });
    }

    private void Refresh()
    {
        var problem = _problemValue ?? _noticeValue;
        var hasProblem = problem is not null;
        _dot.Fill = new SolidColorBrush(_problemValue is null ? GameStyle.Teal : GameStyle.Danger);
        _problem.IsVisible = hasProblem;
        _problemText.Text = hasProblem ? problem : string.Empty;
        Grid.SetRowSpan(_title, hasProblem ? 1 : 2);
        _title.VerticalTextAlignment = hasProblem ? TextAlignment.End : TextAlignment.Center;
    }

    public void SetCompact(bool compact)
    {
        ColumnSpacing = compact ? 2 : 10;
        Margin = compact ? new Thickness(2, 4, 2, 2) : new Thickness(8, 6, 8, 2);
        _balance.WidthRequest = compact ? 0 : 48;
    }

    /// <summary>What the Options button says, as the panel covers and restores the table.</summary>
    public void SetOptionsOpen(bool open) =>
        SemanticProperties.SetDescription(
            OptionsButton,
            open ? L.Table_CloseOptions : L.Table_Options);

    /// <summary>
    /// Gives the bar's Read action, beside Options among the controls, so a player
    /// reads their game by keyboard too. The card's own keys stay beside its pieces.
    /// </summary>
    public void AddReadState(Func<string> describe, Action<string> announce, params (string name, Func<bool> run)[] more)
    {
        _readAction?.Dispose();
        _readAction = new PieceAccessibilityActions(
            OptionsButton,
            [
                (
                    L.Mille_Action_ReadTable,
                    () => { announce(describe()); return true; }
                ),
                .. more
            ]);
    }

    private readonly string _id;
}
