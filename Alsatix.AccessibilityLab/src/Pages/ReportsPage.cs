/*
 * Runs a moderation screen that lists reports through a ReportsViewModel, with a status filter,
 * paging, retry and refresh controls, and a card for each report. Any model property change
 * re-renders the page through Render, which suppresses filter events while it sets the picker.
 * Page visibility and window foreground state decide when the model is entered or left, when
 * announcements are spoken and when a review may go through. A context version read before each
 * await drops results that arrive after the context changed. Evidence opens in a nested modal page
 * that zeroes its image bytes when it disappears or when the player, server or login state
 * changes.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Maui;
using Microsoft.Maui.Accessibility;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Layouts;
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.Presentation.Services;
using Alsatix.Presentation.ViewModels;
using Alsatix.AccessibilityLab.Controls;
using Alsatix.AccessibilityLab.Services;

namespace Alsatix.AccessibilityLab.Pages;

public sealed class ReportsPage : ClubPage
{
    readonly ReportsViewModel _model;
    readonly StableSocialList<SocialReport> _list;
    readonly VerticalStackLayout _content;
    readonly Picker _filter;
    readonly Button _next, _nextTop, _previous, _retry;
    /// <summary>
    /// Status codes in picker order: the picker's selected index maps back into this array, and
    /// Render uses IndexOf, which gives -1 and clears the selection when the model's filter is not
    /// listed.
    /// </summary>
    readonly string[] _filters = ["open", "all", "actioned", "dismissed"];
    /// <summary>
    /// _rendering marks a programmatic render, _visible the page being shown, _foreground the
    /// window being active, and _promptOpen a note prompt in progress.
    /// </summary>
    bool _rendering, _visible, _foreground, _promptOpen;
    Window? _window;
    /// <summary>
    /// Id of the first report at the last render, so the page scrolls to the top only when the head
    /// of the list changes.
    /// </summary>
    Guid? _firstReport;

    public ReportsPage() : base(L.Reports_Title)
    {
        // The model gets a delegate that posts work to the main thread, so its callbacks can reach
        // the UI from other threads.
        _model = new ReportsViewModel(OnlineServices.Current, new PageDialogs(this),
            action => MainThread.BeginInvokeOnMainThread(action));
        BindingContext = _model;
        _model.PropertyChanged += OnModelChanged;
        _model.AnnouncementRequested += Announce;
        Body.Add(GameStyle.Title(L.Reports_Heading));
        Body.Add(GameStyle.Label(L.Reports_Explanation, 17, GameStyle.Muted));
        var feedback = GameStyle.Label(string.Empty, 17);
        feedback.SetBinding(Label.TextProperty, nameof(ReportsViewModel.Feedback));
        Body.Add(feedback);
        // Display texts come from StatusText for each code, in the same order as _filters.
        _filter = new Picker { Title = L.Reports_Filter, ItemsSource = _filters.Select(ReportsViewModel.StatusText).ToArray() };
        SemanticProperties.SetDescription(_filter, L.Reports_FilterSpeech);
        _filter.SelectedIndexChanged += OnFilterChanged;
        _retry = GameStyle.Button(L.Reports_Retry, "reports-retry", async () => await _model.RetryAsync());
        _nextTop = GameStyle.Button(L.Reports_Older, "reports-next-top", async () => await _model.NextAsync(), true);
        // The list gets the report Id as key, CreateCard to build a card and UpdateCard to fill it
        // from a report.
        _list = new StableSocialList<SocialReport>(L.Reports_Empty, report => report.Id, CreateCard, UpdateCard);
        _previous = GameStyle.Button(L.Reports_Previous, "reports-previous", async () => await _model.PreviousAsync(), true);
        _next = GameStyle.Button(L.Reports_Older, "reports-next", async () => await _model.NextAsync(), true);
        // Hidden until Render finds the model Allowed; the top and bottom older buttons both call
        // NextAsync.
        _content = new VerticalStackLayout { Spacing = 16, IsVisible = false, Children = { _filter, _retry, _nextTop, _list, _previous, _next } };
        Body.Add(_content);
        Body.Add(GameStyle.Button(L.Reports_Refresh, "reports-refresh", async () => await _model.RefreshAsync(), true));
    }

    Button ReviewButton(string text, string speech, Func<Task> action)
    {
        Button button = GameStyle.Button(text, speech, async () => await action());
        // Enabled state follows CanReview on the BindingContext, which is the model.
        button.SetBinding(IsEnabledProperty, nameof(ReportsViewModel.CanReview));
        return button;
    }
    async Task ShowEvidenceAsync(Guid id)
    {
        // If the context version moves while the evidence loads, or the page is hidden, the result
        // is dropped instead of pushing a stale page.
        long version = _model.ContextVersion;
        ReportedMomentEvidence? evidence = await _model.ReadMomentEvidenceAsync(id);
        ReportEvidencePage page;
        if (evidence is not null && _visible && version == _model.ContextVersion)
        {
            page = new ReportEvidencePage(evidence);
            await Navigation.PushModalAsync(page);
        }
    }
    async Task ReviewAsync(Guid id, string decision)
    {
        // A second tap while a prompt is open, or while reviewing is not allowed, does nothing.
        if (_promptOpen || !_model.CanReview)
        {
            return;
        }

        _promptOpen = true;
        long version = _model.ContextVersion;
        try
        {
            // Note is limited to 1000 characters and starts empty; a null result means the user
            // chose Back.
            string? note = await DisplayPromptAsync(L.Reports_NoteTitle, L.Reports_NotePrompt, L.Common_Continue, L.Common_Back, null, 1000, null, "");

            // The decision is sent only if the page is still shown, in the foreground, and the
            // context has not changed while the prompt was open.
            if (note is not null && _visible && _foreground && version == _model.ContextVersion
                )
            {
                await _model.ReviewAsync(id, decision, note);
            }
        }
        finally
        {
            // Reset in finally so a failed or cancelled review does not block later prompts.
            _promptOpen = false;
        }
    }
    void Render()
    {
        // Set first so the SelectedIndex assignment below does not reach FilterAsync through
        // OnFilterChanged.
        _rendering = true;
        try
        {
            _content.IsVisible = _model.Allowed;
            _filter.SelectedIndex = Array.IndexOf(_filters, _model.Filter);
            _list.Update(_model.Reports);
            _next.IsVisible = _nextTop.IsVisible = _model.HasNext;
            _previous.IsVisible = _model.HasPrevious;
            _retry.IsVisible = _model.HasPending;
            // Example: paging from [A, B] to [C, D] changes first from A to C and queues a scroll;
            // an update that keeps A first does not scroll; an empty list resets _firstReport to
            // null without scrolling.
            Guid? first = _model.Reports.FirstOrDefault()?.Id;

            if (first != _firstReport)
            {
                _firstReport = first;

                if (first is not null)
                {
                    // Runs later on the dispatcher, so it rechecks that the page is visible and
                    // that no newer render changed the first report.
                    Dispatcher.Dispatch(async () =>
                    {
                        if (_visible && _firstReport == first)
                        {
                            await PageScroll.ScrollToAsync(0, 0, false);
                        }
                    });
                }
            }
        }
        finally { _rendering = false; }
    }
    protected override async void OnAppearing()
    {
        base.OnAppearing();
        _visible = _foreground = true;
        // Kept so OnDisappearing unsubscribes from the same window instance it subscribed to.
        _window = Window;

        if (_window is not null)
        {
            // Deactivated and Stopped both count as background, Activated and Resumed as
            // foreground; the _foreground flag keeps repeats harmless.
            _window.Deactivated += OnWindowBackground;
            _window.Stopped += OnWindowBackground;
            _window.Activated += OnWindowForeground;
            _window.Resumed += OnWindowForeground;
        }

        await _model.EnterAsync();
    }
    protected override void OnDisappearing()
    {
        _visible = _foreground = false;
        _model.Leave();

        if (_window is not null)
        {
            _window.Deactivated -= OnWindowBackground;
            _window.Stopped -= OnWindowBackground;
            _window.Activated -= OnWindowForeground;
            _window.Resumed -= OnWindowForeground;
            _window = null;
        }
        base.OnDisappearing();
    }
    void OnWindowBackground(object? sender, EventArgs e)
    {
        // Early return means repeated Deactivated and Stopped events call Leave once per
        // foreground period.
        if (!_foreground)
        {
            return;
        }

        _foreground = false;
        _model.Leave();
    }
    async void OnWindowForeground(object? sender, EventArgs e)
    {
        // A window coming back while this page is hidden does not re-enter the model.
        if (_visible && !_foreground)
        {
            _foreground = true;
            await _model.EnterAsync();
        }
    }
    async void OnFilterChanged(object? sender, EventArgs e)
    {
        // Ignores changes made by Render and an index of -1, which means no selection.
        if (!_rendering && _filter.SelectedIndex >= 0)
        {
            await _model.FilterAsync(_filters[_filter.SelectedIndex]);
        }
    }
    SocialCard CreateCard(SocialReport report)
    {
        // Action order matters: UpdateCard addresses the buttons by index 0, 1 and 2.
        SocialCard card = new("report-" + report.Id);
        card.Actions.Add(ReviewButton(L.Reports_Actioned, "report-decision-" + report.Id, () => ReviewAsync(report.Id, "actioned")));
        card.Actions.Add(ReviewButton(L.Reports_Dismiss, "report-dismiss-" + report.Id, () => ReviewAsync(report.Id, "dismissed")));
        card.Actions.Add(ReviewButton(L.Reports_Evidence, "report-evidence-" + report.Id, () => ShowEvidenceAsync(report.Id)));
        return card;
    }
    void UpdateCard(SocialCard card, SocialReport report)
    {
        // Body text joins reporter and time, reason, due time in short "g" format, status, then
        // the decision date and review note only when present.
        card.Update(L.Reports_About(report.TargetName),
            L.Reports_Reporter(report.ReporterName, report.CreatedAt.ToLocalTime())
            + report.Reason + " "
            + L.Safety_ReviewDue(report.DueAt.ToLocalTime().ToString("g"))
            + " " + L.Reports_Status(ReportsViewModel.StatusText(report.Status))
            + (report.ReviewedAt is { } reviewed ? L.Reports_DecisionDate(reviewed.ToLocalTime())
            : "") + (string.IsNullOrWhiteSpace(report.Resolution) ? "" : L.Reports_ReviewNote(report.Resolution)));
        ((Button)card.Actions[0]).Text = report.ImageReview ? L.Safety_RejectImage : L.Reports_Actioned;
        ((Button)card.Actions[1]).Text = report.ImageReview ? L.Safety_ApproveImage : L.Reports_Dismiss;
        // Decision buttons show only for open reports; the evidence button only when the report
        // has a moment or content.
        card.Actions.IsVisible = report.Status == "open";
        ((Button)card.Actions[2]).IsVisible = report.HasMoment || report.HasContent;
        // Sets the container's enabled state from CanReview on each update, on top of each
        // button's binding.
        card.Actions.IsEnabled = _model.CanReview;
        // Image-review reports relabel the pair: the first button rejects the image and the second
        // approves it, while still sending "actioned" and "dismissed".
        SemanticProperties.SetDescription((Button)card.Actions[0], report.ImageReview ? L.Safety_RejectImage : L.Reports_ActionSpeech(report.TargetName));
        SemanticProperties.SetDescription((Button)card.Actions[1], report.ImageReview ? L.Safety_ApproveImage : L.Reports_DismissSpeech(report.TargetName));
    }
    void OnModelChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Any property change re-renders the whole page.
        Render();
    }
    void Announce(string message)
    {
        // Announcements are dropped while the page is hidden or the window is in the background.
        if (_visible && _foreground)
        {
            SemanticScreenReader.Default.Announce(message);
        }
    }

    sealed class ReportEvidencePage : ContentPage
    {
        readonly VerticalStackLayout _body = new() { Spacing = 12, Padding = 18 };
        readonly Image _image = new() { HeightRequest = 300, Aspect = Aspect.AspectFit };
        readonly byte[]? _bytes;
        /// <summary>
        /// Player and server captured when the page is built; CheckSession compares the current
        /// values against them.
        /// </summary>
        readonly Guid? _actor = OnlineServices.Current.Player?.PlayerId;
        readonly Uri _server = OnlineServices.Current.Server;
        public ReportEvidencePage(ReportedMomentEvidence evidence)
        {
            LiveLanguage.BindFlowDirection(this);
            GameStyle.BindLobbyBackground(this, false);
            _bytes = evidence.Image;
            _body.Add(GameStyle.Label(evidence.Text, 18, GameStyle.OnFelt));
            _body.Add(GameStyle.Label(evidence.ImageDescription, 16, GameStyle.OnFelt));

            if (_bytes is not null)
            {
                _image.Source = ImageSource.FromStream(() => new MemoryStream(_bytes));
                SemanticProperties.SetDescription(_image, evidence.ImageDescription);
                _body.Add(_image);
            }

            _body.Add(GameStyle.Button(L.Common_Close, "report-evidence-close", async () =>
                   await Navigation.PopModalAsync(), true));
            Content = new ScrollView { Content = _body };
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            OnlineServices.Current.Changed += CheckSession;
            // Checking at once catches a session change that happened before the page appeared.
            CheckSession();
        }
        void CheckSession() => MainThread.BeginInvokeOnMainThread(
            () =>
            {
                // A different player or server, or an expired login, clears the image, leaves only
                // a close button and zeroes the bytes.
                if (_actor != OnlineServices.Current.Player?.PlayerId || _server
                    != OnlineServices.Current.Server
                    || OnlineServices.Current.LoginExpired)
                {
                    _image.Source = null;
                    _body.Clear();
                    _body.Add(GameStyle.Button(L.Common_Close, "report-evidence-close", async () =>
                           await Navigation.PopModalAsync(), true));

                    if (_bytes is not null)
                    {
                        // _bytes is the same array as evidence.Image, so zeroing it also clears
                        // the array the caller passed in.
                        Array.Clear(_bytes);
                    }
                }
            });
        protected override void OnDisappearing()
        {
            OnlineServices.Current.Changed -= CheckSession;
            // Image source and bytes are cleared each time the page disappears, so if it appears
            // again the image is gone.
            _image.Source = null;

            if (_bytes is not null)
            {
                Array.Clear(_bytes);
            }

            base.OnDisappearing();
        }
    }
}
