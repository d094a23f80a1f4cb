/*
 * Shows either the social feed or one post's comment thread, depending on whether a post sequence
 * was given, and lets the player compose a post or reply with an optional described photo. Render
 * reads the model's moments or comments and Sync reconciles them into the list by sequence,
 * reusing each card and patching likes and counts in place through stored update callbacks. Each
 * moment card hides its inner parts from screen readers and exposes one combined description plus
 * a quick-actions menu. A visit counter, bumped on appearing, disappearing and player change, and
 * the current player id let every async action drop results that arrive too late.
 */
using Microsoft.Maui;
using Microsoft.Maui.Accessibility;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;
using Microsoft.Maui.Storage;
using Alsatix.AccessibilityLab.Controls;
using Alsatix.AccessibilityLab.Services;
using Alsatix.Contracts;
using Alsatix.Localization;
using static Alsatix.Localization.L;


namespace Alsatix.AccessibilityLab.Pages;

public sealed partial class SocialMomentsPageView : GrowthPage
{
    /// <summary>
    /// Null for the feed; otherwise the sequence of the post whose thread is shown, and the target
    /// of replies and comment deletes.
    /// </summary>
    private readonly long? _post;
    private readonly PlayerSafetyActions _safety;
    private readonly Editor _text;
    private readonly Entry _description;
    private readonly Image _preview = new()
    {
        HeightRequest = 210,
        Aspect = Aspect.AspectFit,
        IsVisible = false
    };
    private readonly Label _empty;
    private readonly Label _hint;
    private readonly VerticalStackLayout _list = new() { Spacing = 10 };
    private readonly Button _publish;
    private readonly Button _photo;
    private readonly Button _removePhoto;
    private readonly Button _retry;
    private readonly Button _more;
    /// <summary>
    /// Cards by sequence, holding the value each was built from so Sync can tell when the model
    /// changed it.
    /// </summary>
    private readonly Dictionary<long, (object Value, View View)> _rows = [];
    /// <summary>
    /// Per-sequence callbacks from MomentView that patch a card in place; they return false when
    /// the change needs a rebuilt card.
    /// </summary>
    private readonly Dictionary<long, Func<SocialMoment, bool>> _updates = [];
    /// <summary>
    /// Normalized bytes of the attached photo; zeroed before being dropped.
    /// </summary>
    private byte[]? _image;
    /// <summary>
    /// Player the draft and rows belong to; a different player in Render discards both.
    /// </summary>
    private Guid? _draftActor;
    /// <summary>
    /// Bumped on every appear, disappear and player change; async work captures it first and
    /// ignores its result if it moved.
    /// </summary>
    private int _visit;
    private bool _visible;
    /// <summary>
    /// True while the picker or image processing runs; it disables composing and stops
    /// OnDisappearing from clearing the preview mid-pick.
    /// </summary>
    private bool _picking;

    public SocialMomentsPageView() : this(null) { }

    public SocialMomentsPageView(long? post) : base(post is null ? Moments_Title : Moments_Comments)
    {
        _post = post;
        _safety = new PlayerSafetyActions(this, IsShown, Announce);
        _text = new Editor { Placeholder = post is null ? Moments_Compose : Moments_WriteComment, AutomationId = "SocialText", AutoSize = EditorAutoSizeOption.TextChanges };
        _text.TextChanged += OnTextChanged;
        _description = new Entry { Placeholder = Moments_DescribeImage, AutomationId = "SocialImageDescription", IsVisible = false };
        _description.TextChanged += OnDescriptionChanged;
        _photo = GameStyle.Button(Moments_AddPhoto, "SocialPhoto", PickPhoto, true);
        _removePhoto = GameStyle.Button(Moments_RemovePhoto, "SocialRemovePhoto", ClearPreview, true);
        _removePhoto.IsVisible = false;
        _publish = GameStyle.Button(post is null ? Moments_Publish : Moments_AddComment, "SocialPublish", Publish);
        _retry = GameStyle.Button(Moments_ConfirmPrevious, "SocialRetrySend", Retry, true);
        _more = GameStyle.Button(Moments_Older, "SocialMore", LoadMore, true);
        _empty = GameStyle.Label(post is null ? Moments_Empty : Moments_NoComments, 18);
        _hint = GameStyle.Label(string.Empty, 14, GameStyle.Muted);
        Body.Add(GrowthVisual.Header(post is null ? Moments_Title : Moments_Comments, post is null ? Moments_Subtitle : Moments_CommentSubtitle, null));
        foreach (var view in new View[] { _text, _photo, _preview, _description, _removePhoto, _hint, _publish, _retry })
            Body.Add(view);
        if (post is null) Body.Add(GameStyle.Button(Moments_RocketMoments, "SocialRocketMoments", OpenRocketMoments, true));
        Body.Add(_empty);
        Body.Add(_list);
        Body.Add(_more);
    }

    private void Controls()
    {
        // Composing is allowed only when the model can act, no earlier post is pending and no pick
        // is running.
        var pending = Model.CanAct && !Model.HasPendingMoment && !_picking;
        // Publish needs text or a photo, and a photo needs a description: a photo with a blank
        // description keeps it disabled, as does empty text with no photo.
        _publish.IsEnabled = pending && (!string.IsNullOrWhiteSpace(_text.Text) || _image != null) &&
            (_image == null || !string.IsNullOrWhiteSpace(_description.Text));
        _photo.IsEnabled = pending;
        _removePhoto.IsEnabled = pending;
        _text.IsEnabled = _description.IsEnabled = pending;
        // Retry shows while a post is pending but stays disabled while the model cannot act.
        _retry.IsVisible = Model.HasPendingMoment;
        _retry.IsEnabled = Model.CanAct;
        _more.IsVisible = Model.HasMoreSocialMoments;
        _more.IsEnabled = Model.CanAct;
    }

    private void ClearPreview()
    {
        _preview.Source = null;
        _preview.IsVisible = _description.IsVisible = _removePhoto.IsVisible = false;
        _description.Text = string.Empty;
        // The bytes are zeroed before the reference goes, so the old photo does not linger in
        // memory.
        if (_image != null) Array.Clear(_image);
        _image = null;
        Controls();
    }

    private void ClearDraft()
    {
        _text.Text = string.Empty;
        ClearPreview();
    }

    private async Task PublishAsync()
    {
        // Rechecks the rule Controls applied, in case the call arrives while the button should be
        // off.
        if (!_publish.IsEnabled) return;
        var visit = _visit;
        var actor = Model.Profile?.PlayerId;
        // The feed publishes and a thread replies to _post. ToArray copies the photo so clearing
        // the draft cannot zero bytes the command still holds; the description is sent only with a
        // photo.
        var command = new MomentCommand(Guid.NewGuid(), _post == null ? MomentAction.Publish : MomentAction.Comment,
            _post, null, _text.Text ?? string.Empty, _image?.ToArray(),
            _image == null ? null : _description.Text);
        // The draft is cleared only if the send succeeded and neither visit nor player changed
        // meanwhile, so a late success cannot wipe a newer draft.
        if (await Model.SendMomentAsync(command, false) && visit == _visit && Model.Profile?.PlayerId == actor)
            ClearDraft();
    }

    private async Task PickImageAsync()
    {
        if (_picking || !Model.CanAct) return;
        _picking = true;
        Controls();
        var actor = Model.Profile?.PlayerId;
        try
        {
            var file = await FilePicker.Default.PickAsync(new PickOptions
            {
                PickerTitle = Moments_PickImage,
                FileTypes = FilePickerFileType.Images
            });
            // A cancelled pick, a hidden page or a player switch during the picker ends here
            // without touching the draft.
            if (file == null || !_visible || actor != Model.Profile?.PlayerId) return;
            await using var input = await file.OpenReadAsync();
            using var raw = new MemoryStream();
            var buffer = new byte[16 * 1024];
            int count;
            while ((count = await input.ReadAsync(buffer)) != 0)
            {
                // Reading throws once the total would pass 12,000,000 bytes; for example
                // 11,990,000 read plus a 16,384-byte chunk throws, and the catch below logs it and
                // shows the failure hint.
                if (raw.Length + count > 12_000_000)
                    throw new InvalidDataException();
                raw.Write(buffer, 0, count);
            }
            // Normalization runs off the main thread; page and player are checked again afterwards
            // and the result zeroed if no longer wanted.
            var bytes = await Task.Run(() => SharedPhotoEncoding.Normalize(raw.ToArray()));
            if (!_visible || actor != Model.Profile?.PlayerId)
            {
                Array.Clear(bytes);
                return;
            }
            // Clearing first zeroes any previous photo and empties its description, so each new
            // photo must be described anew.
            ClearPreview();
            _image = bytes;
            // The factory opens a fresh stream over the same array each time the source is read.
            _preview.Source = ImageSource.FromStream(() => new MemoryStream(bytes));
            _description.IsVisible = _removePhoto.IsVisible = _preview.IsVisible = true;
            SemanticProperties.SetDescription(_preview, Moments_Preview);
            _hint.Text = Moments_DescriptionHint;
        }
        catch (Exception ex)
        {
            AppFaultLog.Record("SocialMoment.PickImage", ex);
            if (_visible) _hint.Text = Moments_ImageFailed;
        }
        finally
        {
            // Runs on success, cancel and failure alike, so composing is re-enabled in every case.
            _picking = false;
            Controls();
        }
    }

    protected override void Render()
    {
        var actor = OnlineServices.Current.Player?.PlayerId;
        // A different signed-in player invalidates the draft, all cards and any pending async
        // results.
        if (actor != _draftActor)
        {
            _draftActor = actor;
            ClearDraft();
            _list.Clear();
            _rows.Clear();
            _updates.Clear();
            _visit++;
        }
        Controls();
        switch (_post)
        {
            case null:
                var moments = Model.SocialMoments;
                // Both pages key rows by Sequence; the view factory is only invoked for rows Sync
                // has to create.
                Sync(moments.Select(x => (x.Sequence, (object)x, MomentView(x))));
                // The empty label shows only once data has loaded, not while the list is still
                // unknown.
                _empty.IsVisible = Model.HasData && moments.Count == 0;
                break;
            default:
                var comments = Model.MomentComments;
                Sync(comments.Select(x => (x.Sequence, (object)x, CommentView(x))));
                _empty.IsVisible = Model.HasData && comments.Count == 0;
                break;
        }
    }

    /// <summary>
    /// Removes rows whose key vanished, then walks the new items in order. A changed moment is
    /// first offered to its update callback; if that declines, or the item is a comment, the old
    /// card is removed and the lookup below rebuilds it.
    /// </summary>
    private void Sync(IEnumerable<(long Key, object Value, Func<View> Create)> source)
    {
        var values = source.ToArray();
        var ids = values.Select(x => x.Key).ToHashSet();
        // ToArray snapshots the stale keys so the dictionary can change inside the loop.
        foreach (var id in _rows.Keys.Where(id => !ids.Contains(id)).ToArray())
        {
            _list.Remove(_rows[id].View);
            _rows.Remove(id);
            _updates.Remove(id);
        }
        for (var index = 0; index < values.Length; index++)
        {
            var item = values[index];
            if (_rows.TryGetValue(item.Key, out var current) && !Equals(current.Value, item.Value))
            {
                if (item.Value is SocialMoment moment && _updates.TryGetValue(item.Key, out var update) &&
                    update(moment))
                {
                    // The view is kept but the new value is recorded, so an equal value next time
                    // counts as unchanged.
                    _rows[item.Key] = (item.Value, current.View);
                }
                else
                {
                    _list.Remove(current.View);
                    _rows.Remove(item.Key);
                    _updates.Remove(item.Key);
                }
            }
            if (!_rows.TryGetValue(item.Key, out var row))
            {
                row = (item.Value, item.Create());
                _rows[item.Key] = row;
                // New cards go at their source index, capped at the list's end.
                _list.Insert(Math.Min(index, _list.Count), row.View);
            }
        }
    }

    /// <summary>
    /// Returns a factory so Sync builds the card only when needed. The card keeps a local current
    /// moment that Update replaces, so its buttons and menu act on the latest likes and counts.
    /// </summary>
    private Func<View> MomentView(SocialMoment moment) => () =>
    {
        var current = moment;
        var seq = moment.Sequence;
        var card = new VerticalStackLayout { Spacing = 10 };
        var author = GameStyle.Button(moment.Name, "MomentAuthor" + seq,
            () => Open(new PublicPlayerPage(current.Author, current.Name)));
        card.Add(author);
        // Times use a fixed offset of three hours from UTC, in the current culture's general short
        // date and time pattern.
        var time = moment.At.ToOffset(TimeSpan.FromHours(3)).ToString("g");
        var body = new VerticalStackLayout { Spacing = 10 };
        body.Add(GameStyle.Label(time, 13, GameStyle.Muted));
        if (!string.IsNullOrWhiteSpace(moment.Text)) body.Add(GameStyle.Label(moment.Text, 18));
        if (moment.PendingReview) body.Add(GameStyle.Label(Safety_ImagePending, 15, GameStyle.Muted));
        Image? image = null;
        Button? photo = null;
        if (moment.HasImage)
        {
            // The image starts from a named source until LoadThumbnailAsync swaps in the fetched
            // bytes.
            image = new Image { Source = "photo", HeightRequest = 210, Aspect = Aspect.AspectFit };
            body.Add(image);
            body.Add(GameStyle.Label(moment.ImageDescription, 14, GameStyle.Muted));
            // Sync adds a card to _rows only after building it, so the count is the cards built
            // before: the first four photos load at once, later ones wait for the open-image
            // button or menu action.
            if (_rows.Count < 4) _ = LoadThumbnailAsync(image, moment);
        }
        var open = new Button
        {
            Text = string.Empty,
            AutomationId = "MomentThread" + seq,
            BackgroundColor = Colors.Transparent,
            BorderColor = Colors.Transparent,
            BorderWidth = 0,
            Padding = 0,
            CornerRadius = 12
        };
        open.Clicked += (_, _) => Open(new SocialMomentsPageView(seq));
        // Screen readers skip the body; the transparent button laid over it in the same grid cell
        // carries the combined description and opens the thread.
        AutomationProperties.SetExcludedWithChildren(body, true);
        var row = new Grid();
        row.Add(body);
        row.Add(open);
        card.Add(row);
        if (image != null)
        {
            var shown = image;
            photo = GameStyle.Button(Moments_OpenImage, "OpenMomentImage" + seq, async () =>
                await LoadThumbnailAsync(shown, current));
            card.Add(photo);
        }
        var like = GameStyle.Button(string.Empty, Moments_Like + seq, async () =>
            await ToggleLikeAsync(current));
        var comments = GameStyle.Button(string.Empty, Moments_Comments + seq,
            () => Open(new SocialMomentsPageView(seq)));
        var counters = new FlexLayout { Wrap = FlexWrap.Wrap, JustifyContent = FlexJustify.SpaceAround };
        counters.Children.Add(like);
        counters.Children.Add(comments);
        card.Add(counters);
        var options = GameStyle.Button(Moments_Options, Moments_Options + seq, async () =>
            await ManageMomentAsync(current));
        card.Add(options);
        var quick = new ItemActions(open);
        // When quick actions are supported the separate buttons leave the accessibility tree,
        // since the same actions appear in the card's menu.
        if (ItemActions.Supported)
            foreach (var view in new View?[] { author, photo, like, comments, options })
                if (view != null) AutomationProperties.SetIsInAccessibleTree(view, false);
        Refresh();
        // Registered after the first Refresh so Sync can patch this card later.
        _updates[seq] = Update;
        return GrowthVisual.Card(card, 16);

        // Rebuilds counter texts, the combined screen-reader description and the action menu from
        // current.
        void Refresh()
        {
            var shownMoment = current;
            like.Text = Moments_Likes(shownMoment.Liked ? Moments_Liked : Moments_Like, shownMoment.Likes);
            comments.Text = Moments_CommentsCount(shownMoment.Comments);
            var accessibleText = new List<string> { shownMoment.Name + Common_ListSeparator + time };
            if (!string.IsNullOrWhiteSpace(shownMoment.Text)) accessibleText.Add(shownMoment.Text.Trim());
            // A blank description still announces an image, with trailing spaces and ASCII or
            // full-width colons trimmed off the label.
            if (shownMoment.HasImage) accessibleText.Add(string.IsNullOrWhiteSpace(shownMoment.ImageDescription)
                ? Moments_ImageDescribed(string.Empty).TrimEnd(' ', ':', '：')
                : Moments_ImageDescribed(shownMoment.ImageDescription.Trim()));
            if (shownMoment.PendingReview) accessibleText.Add(Safety_ImagePending);
            accessibleText.Add(like.Text + Common_ListSeparator + comments.Text);
            SemanticProperties.SetDescription(open, string.Join(Environment.NewLine, accessibleText));
            var actions = new List<(string Text, Func<bool> Run)>
            {
                (PersonAction_Profile, Run(() =>
                {
                    Open(new PublicPlayerPage(current.Author, current.Name));
                    return Task.CompletedTask;
                })),
                (shownMoment.Liked ? Moments_Unlike : Moments_Like, Run(() => ToggleLikeAsync(current))),
                (Moments_Comments, Run(() =>
                {
                    Open(new SocialMomentsPageView(seq));
                    return Task.CompletedTask;
                }))
            };
            if (image != null)
            {
                var shownImage = image;
                actions.Add((Moments_OpenImage, Run(() => LoadThumbnailAsync(shownImage, current))));
            }
            // Own moments add delete; others add report and block, each passing its label on as
            // the chosen option.
            foreach (var choice in MomentChoices(shownMoment))
                actions.Add((choice, Run(() => ManageMomentAsync(current, choice))));
            quick.Set(shownMoment.Name, actions, seq);
        }

        // Only likes, comment counts and other unchecked fields change in place; a different
        // author, name, text, image, review state, ownership or time returns false so Sync
        // rebuilds the card.
        bool Update(SocialMoment incoming)
        {
            if (incoming.Name != current.Name || incoming.Text != current.Text ||
                incoming.HasImage != current.HasImage || incoming.ImageDescription != current.ImageDescription ||
                incoming.PendingReview != current.PendingReview || incoming.Own != current.Own ||
                incoming.Author != current.Author || incoming.At != current.At)
                return false;
            current = incoming;
            Refresh();
            return true;
        }
    };

    /// <summary>
    /// Menu handlers must return at once, so the work is posted to the main thread and reported as
    /// handled; its failures are logged instead of escaping.
    /// </summary>
    private static Func<bool> Run(Func<Task> work) => () =>
    {
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            try { await work(); }
            catch (Exception ex) { AppFaultLog.Record("SocialMoment.ActionMenu", ex); }
        });
        return true;
    };

    private async Task ToggleLikeAsync(SocialMoment moment)
    {
        var visit = _visit;
        // The announcement reads the moment captured at the press, so Liked still holds the old
        // state: liking an unliked moment announces the liked text.
        if (await Model.SendMomentAsync(new MomentCommand(Guid.NewGuid(),
                moment.Liked ? MomentAction.Unlike : MomentAction.Like, moment.Sequence, null, null, null, null), false) &&
            _visible && visit == _visit)
            SemanticScreenReader.Default.Announce(moment.Liked ? Moments_Unliked : Moments_Liked);
    }

    private async Task LoadThumbnailAsync(Image image, SocialMoment moment)
    {
        var visit = _visit;
        var bytes = await Model.MomentImageAsync(moment.Sequence);
        // Null means no image came back, and the card keeps its current source.
        if (bytes == null) return;
        // Bytes arriving after the page hid or the visit changed are zeroed rather than shown.
        if (!_visible || visit != _visit)
        {
            Array.Clear(bytes);
            return;
        }
        image.Source = ImageSource.FromStream(() => new MemoryStream(bytes));
    }

    private Func<View> CommentView(MomentComment comment) => () =>
    {
        var card = new VerticalStackLayout { Spacing = 8 };
        card.Add(GameStyle.Button(comment.Name, "CommentAuthor" + comment.Sequence,
            () => Open(new PublicPlayerPage(comment.Author, comment.Name))));
        card.Add(GameStyle.Label(comment.Text, 17));
        card.Add(GameStyle.Label(comment.At.ToOffset(TimeSpan.FromHours(3)).ToString("g"),
            13, GameStyle.Muted));
        // Report and block are offered only on comments by other players.
        if (comment.Author != Model.Profile?.PlayerId)
        {
            card.Add(GameStyle.Button(PersonAction_Report, "CommentReport" + comment.Sequence, async () =>
                await _safety.ReportAsync(comment.Author, comment.Name, "comment",
                    null, comment.Sequence, _post)));
            card.Add(GameStyle.Button(PersonAction_Block, "CommentBlock" + comment.Sequence, async () =>
            {
                // A successful block reloads the model data.
                if (await _safety.BlockAsync(comment.Author, comment.Name))
                    await Model.RefreshAsync();
            }, false, false, true));
        }
        if (comment.CanDelete)
            card.Add(GameStyle.Button(Moments_DeleteComment, "DeleteComment" + comment.Sequence, async () =>
            {
                var mine = Model.Profile?.PlayerId;
                // The player is rechecked after the dialog so a delete is not sent for someone who
                // signed in meanwhile.
                if (await DisplayAlertAsync(Moments_DeleteComment, Moments_DeleteCommentQuestion,
                        Moments_Delete, Moments_Back) && mine == Model.Profile?.PlayerId)
                    await Model.SendMomentAsync(new MomentCommand(Guid.NewGuid(), MomentAction.DeleteComment,
                        _post, comment.Sequence, null, null, null), false);
            }));
        return GrowthVisual.Card(card, 16);
    };

    private static string[] MomentChoices(SocialMoment moment)
        => moment.Own
            ? [Moments_DeleteMoment]
            : [Moments_ReportMoment, Moments_BlockPlayer];

    /// <summary>
    /// A choice passed from the quick-actions menu skips the action sheet. Answers after the page
    /// hid, the visit changed or the player switched are ignored, and each action is confirmed and
    /// rechecked against the player before sending.
    /// </summary>
    private async Task ManageMomentAsync(SocialMoment moment, string? choice = null)
    {
        var mine = Model.Profile?.PlayerId;
        var visit = _visit;
        // Labels are read up front and matched against the chosen text, so a cancelled sheet
        // matches none and does nothing.
        var delete = Moments_DeleteMoment;
        var report = Moments_ReportMoment;
        var block = Moments_BlockPlayer;
        choice ??= await DisplayActionSheetAsync(Moments_Options, Moments_Back, null,
            MomentChoices(moment));
        if (!_visible || visit != _visit || mine != Model.Profile?.PlayerId) return;
        if (choice == delete)
        {
            if (await DisplayAlertAsync(Moments_DeleteMoment, Moments_DeleteMomentQuestion,
                    Moments_Delete, Moments_Back) && mine == Model.Profile?.PlayerId)
                await Model.SendMomentAsync(new MomentCommand(Guid.NewGuid(), MomentAction.Delete,
                    moment.Sequence, null, null, null, null), false);
        }
        else if (choice == block)
        {
            if (await DisplayAlertAsync(Moments_BlockPlayer, Moments_BlockQuestion,
                    Moments_Block, Moments_Back) && mine == Model.Profile?.PlayerId)
                await Model.BlockMomentAuthorAsync(moment.Author);
        }
        else if (choice == report)
        {
            var reason = await DisplayPromptAsync(Moments_ReportMoment, Moments_ReportReason,
                Moments_SendReport, Moments_Back, maxLength: 500, initialValue: string.Empty);
            // A blank reason, from a cleared prompt or cancel, sends nothing; the prompt caps
            // reasons at 500 characters.
            if (!string.IsNullOrWhiteSpace(reason) && mine == Model.Profile?.PlayerId)
                await Model.SendMomentAsync(new MomentCommand(Guid.NewGuid(), MomentAction.Report,
                    moment.Sequence, null, reason, null, null), false);
        }
    }

    protected override void OnAppearing()
    {
        _visible = true;
        _visit++;
        base.OnAppearing();
    }

    protected override void OnDisappearing()
    {
        // Leaving cancels pending safety actions and drops all cards; Render rebuilds them on
        // return.
        _safety.Cancel();
        _visible = false;
        _visit++;
        _list.Clear();
        _rows.Clear();
        _updates.Clear();
        // A running pick keeps its state; PickImageAsync sees the page hidden and discards its own
        // result.
        if (!_picking) ClearPreview();
        base.OnDisappearing();
    }

    private bool IsShown() => _visible;

    private void Announce(string message)
    {
        _hint.Text = message;
        SemanticScreenReader.Default.Announce(message);
    }

    private void OpenRocketMoments() => Open(new RocketMomentsPageView());

    private async void PickPhoto() => await PickImageAsync();

    private async void Publish() => await PublishAsync();

    private async void Retry()
    {
        // The draft is cleared only when the retried post succeeds.
        if (await Model.RetryMomentAsync()) ClearDraft();
    }

    private async void LoadMore() => await Model.MoreSocialMomentsAsync();

    /// <summary>
    /// Both text fields recompute the publish rule on every change.
    /// </summary>
    private void OnTextChanged(object? sender, TextChangedEventArgs e) => Controls();

    private void OnDescriptionChanged(object? sender, TextChangedEventArgs e) => Controls();
}
