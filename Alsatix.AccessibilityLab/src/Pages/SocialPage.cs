using System.ComponentModel;
using Alsatix.AccessibilityLab.Controls;
using Alsatix.AccessibilityLab.Services;
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.Presentation.Services;
using Alsatix.Presentation.ViewModels;

namespace Alsatix.AccessibilityLab.Pages;

/// <summary>
/// A page over one social view model: the model runs while the page is shown, each snapshot is
/// rendered by the page, the model's announcements are spoken, and the shared account, pending
/// request and refresh controls come from <see cref="SecondaryActions"/>.
/// </summary>
public abstract class SocialPage : ClubPage
{
    protected const double Spacing = 16;
    protected const string Empty = "";
    private bool _visible;

    /// <param name="initialMaximumAge">Kept for callers: the model always reads a fresh snapshot on entry.</param>
    /// <param name="commandStore">Kept for callers: the model created by <paramref name="create"/> holds the store.</param>
    protected SocialPage(Func<IUserDialogs, SocialViewModel> create, TimeSpan? initialMaximumAge = null,
        ICommunityCommandStore? commandStore = null) : base(string.Empty)
    {
        ViewModel = create(new PageDialogs(this));
        BindingContext = ViewModel;
        ViewModel.AnnouncementRequested += text =>
        {
            if (_visible) SemanticScreenReader.Default.Announce(text);
        };
        ViewModel.SocialSoundRequested += sound => SocialSoundSession.Play(sound);
        ViewModel.PropertyChanged += OnModelChanged;
    }

    protected SocialViewModel ViewModel { get; }

    protected abstract void RenderSnapshot(SocialSnapshot snapshot);

    protected abstract void ClearSnapshot();

    protected static Label Label(string text) => GameStyle.Label(text);

    protected static Button Accessible(string id) => GameStyle.Button(string.Empty, id, static () => { });

    protected static void StyleMessage(Label label)
    {
        label.FontSize = GameStyle.Type.Body;
        GameStyle.BindColor(label, Microsoft.Maui.Controls.Label.TextColorProperty, GameStyle.Muted);
    }

    protected void AddCentered(View view)
    {
        view.MaximumWidthRequest = 720;
        view.HorizontalOptions = LayoutOptions.Center;
        Body.Add(view);
    }

    /// <summary>A button whose failure is reported through the view model.</summary>
    protected Button ActionButton(string text, string id, Func<Task> action, bool destructive = false) =>
        GameStyle.Button(text, id, async () =>
        {
            try { await action(); }
            catch (Exception exception) { ViewModel.ReportError(exception); }
        }, danger: destructive);

    /// <summary>Connection state, the last result, the pending request, the account prompt and refresh.</summary>
    protected View SecondaryActions()
    {
        var connection = GameStyle.Label(string.Empty, GameStyle.Type.Body, GameStyle.Muted);
        connection.SetBinding(Microsoft.Maui.Controls.Label.TextProperty, nameof(SocialViewModel.Connection));
        var feedback = GameStyle.Label(string.Empty, GameStyle.Type.Body);
        feedback.SetBinding(Microsoft.Maui.Controls.Label.TextProperty, nameof(SocialViewModel.Feedback));

        var pending = new VerticalStackLayout { Spacing = Spacing };
        pending.Add(GameStyle.Label(L.Social_Pending, GameStyle.Type.Body));
        pending.Add(ActionButton(L.Social_CheckPending, "social.pending.retry", ViewModel.RetryCommunityAsync));
        pending.Add(ActionButton(L.Social_ReviewDiscard, "social.pending.discard", ViewModel.DiscardCommunityAsync, true));

        var account = new VerticalStackLayout { Spacing = Spacing };
        var heading = GameStyle.SectionTitle(L.Social_AccountHeading);
        SemanticProperties.SetHeadingLevel(heading, SemanticHeadingLevel.Level2);
        account.Add(heading);
        account.Add(GameStyle.Label(L.Social_AccountHint, GameStyle.Type.Body, GameStyle.Muted));
        account.Add(GameStyle.Button(L.Social_OpenAccount, "social.account", () => Open(new AccountPage())));
        account.SetBinding(IsVisibleProperty, nameof(SocialViewModel.ShowAccount));

        var refresh = GameStyle.Button(L.Social_Refresh, "social.refresh", static () => { }, true);
        refresh.Command = ViewModel.RefreshCommand;

        void ShowPending() => pending.IsVisible = ViewModel.PendingCommunity is not null;
        ViewModel.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName is null or "" or nameof(SocialViewModel.PendingCommunity)) Dispatcher.Dispatch(ShowPending);
        };
        ShowPending();

        return new VerticalStackLayout { Spacing = Spacing, Children = { connection, feedback, pending, account, refresh } };
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        _visible = true;
        await ViewModel.EnterAsync();
    }

    protected override void OnDisappearing()
    {
        _visible = false;
        ViewModel.Leave();
        base.OnDisappearing();
    }

    private void OnModelChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName is null or "" or nameof(SocialViewModel.Snapshot) or nameof(SocialViewModel.CanAct)
            or nameof(SocialViewModel.PendingCommunity))
            Dispatcher.Dispatch(Render);
    }

    private void Render()
    {
        if (ViewModel.Snapshot is { } snapshot) RenderSnapshot(snapshot);
        else ClearSnapshot();
    }
}
