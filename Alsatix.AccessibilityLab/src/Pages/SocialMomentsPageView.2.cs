/*
 * Shows either the social moment feed or, when given a post sequence, that moment's comments,
 * above a composer for text plus an optional photo that needs a description. Render turns the
 * model's current list into row factories and Sync reconciles them against the rows already shown,
 * keyed by sequence. Update recomputes which composer and paging controls are enabled from the
 * model state and the local photo and picking flags. Each await that can outlive the page captures
 * _visit and the player id, and drops its result if either has changed, zeroing any image bytes it
 * holds. All posting, liking, deleting and reporting goes through Model.SendMomentAsync with a
 * fresh Guid per command.
 */
using System.Runtime.ExceptionServices;
using Alsatix.AccessibilityLab.Controls;
using Alsatix.AccessibilityLab.Services;
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.Presentation.ViewModels;

namespace Alsatix.AccessibilityLab.Pages;

public sealed class SocialMomentsPageView : GrowthPage
{
    /// <summary>
    /// Null means the page lists the feed; otherwise it is the sequence of the moment whose
    /// comments are listed, and it is passed as the target of comment, delete and report commands.
    /// </summary>
    private readonly long? _post;
    private readonly PlayerSafetyActions _safety;
    private readonly Editor _text;
    private readonly Entry _description;
    private readonly Image _preview;
    private readonly Label _empty, _hint;
    private readonly VerticalStackLayout _list;
    private readonly Button _publish, _photo, _removePhoto, _retry, _more;
    /// <summary>
    /// Rows currently in _list, keyed by sequence, with the data each view was built from so Sync
    /// rebuilds only rows whose data changed.
    /// </summary>
    private readonly Dictionary<long, (object Data, View View)> _rows = [];
    /// <summary>
    /// Normalized bytes of the picked photo; the array is zeroed with Array.Clear before the
    /// reference is dropped.
    /// </summary>
    private byte[]? _image;
    /// <summary>
    /// Player the composer draft belongs to; when the signed-in player differs, Render discards the
    /// draft and every row.
    /// </summary>
    private Guid? _draftActor;
    /// <summary>
    /// Generation counter bumped on appear, disappear and player change; async work compares it
    /// with the value it captured and discards its result on mismatch.
    /// </summary>
    private int _visit;
    private bool _visible;
    /// <summary>
    /// True while the picker or encoder runs; it disables the composer and blocks a second pick.
    /// </summary>
    private bool _picking;
    public SocialMomentsPageView() : this(null) { }
    public SocialMomentsPageView(long? post)
    {
        _post = post;
        Title = post is null ? L.Tile_Moments : L.Moments_Comments;
        _safety = new(this);
        _text = (Editor)Register(new Editor { Placeholder = L.Create_Title, AutomationId = "SocialText" }, L.Create_Title);
        _text.TextChanged += (_, _) => Update();
        _description = (Entry)Register(new Entry { Placeholder = L.Moments_DescriptionHint, AutomationId = "SocialImageDescription", IsVisible = false }, L.Moments_ImageDescription);
        _description.TextChanged += (_, _) => Update();
        _preview = new Image { Aspect = Aspect.AspectFit, HeightRequest = 210, IsVisible = false, AutomationId = "SocialImagePreview" };
        // Publish starts disabled and is enabled only by Update.
        _publish = (Button)GameStyle.Button(post is null ? L.Create_Publish : L.Moments_SendComment, "SocialPublish", async () => await AddAsync(), false);
        _photo = (Button)GameStyle.Button(L.Moments_AddPhoto, "SocialPhoto", async () => await PickAsync());
        _removePhoto = (Button)GameStyle.Button(L.Moments_RemovePhoto, "SocialRemovePhoto", Clear, isVisible: false);
        // Retry resends the pending moment and clears the draft only when the retry succeeds.
        _retry = (Button)GameStyle.Button(L.Moments_RetrySend, "SocialRetrySend", async () => { if (await Model.RetryMomentAsync()) Reset(); });
        _more = (Button)GameStyle.Button(L.Moments_More, "SocialMore", async () => await Model.MoreSocialMomentsAsync());
        _empty = GameStyle.Label(post is null ? L.Moments_Empty : L.Moments_NoComments, 18);
        _hint = GameStyle.Label("", 14, GameStyle.Muted, false);
        _hint.AutomationId = "SocialPictureHint";
        _list = new VerticalStackLayout { Spacing = 12, AutomationId = "SocialMomentList" };
        DecisionState(
            post is null ? L.Moments_Empty : L.Moments_NotFoundTitle,
            post is null ? L.Moments_EmptyDetails : L.Moments_Body,
            Model.AnyFailed, false, Refresh);
        Content = GameStyle.Vertical(16,
        GameStyle.Label(Title, 29), _status,
        GameStyle.LabeledPair(_text,L.Create_Title,10), GameStyle.LabeledPair(_description,L.Moments_ImageDescription,10),
        GameStyle.Row((_photo,.45), (_removePhoto,.35), (_publish,.45)), _retry, _preview, _hint, _empty,
        GameStyle.Button(L.Tile_GameWeb_RocketChat, "SocialWebChat", () => Open(new RocketMomentsPageView())), _list, _more);
    }
    private void Update()
    {
        // Publishing needs text or a photo, and a photo always needs a non-blank description: a
        // photo with text but an empty description keeps the button disabled.
        _publish.IsEnabled = Model.CanAct && !Model.HasPendingMoment && !_picking &&
            (!string.IsNullOrWhiteSpace(_text.Text) || _image is not null) &&
            (_image is null || !string.IsNullOrWhiteSpace(_description.Text));
        _photo.IsEnabled = _removePhoto.IsEnabled = Model.CanAct && !Model.HasPendingMoment && !_picking;
        _text.IsEnabled = _description.IsEnabled = Model.CanAct && !Model.HasPendingMoment && !_picking;
        _retry.IsVisible = Model.HasPendingMoment;
        _retry.IsEnabled = Model.CanAct;
        _more.IsVisible = Model.HasMoreSocialMoments;
        _more.IsEnabled = Model.CanAct;
    }
    private void Clear()
    {
        _preview.Source = null;
        _preview.IsVisible = _removePhoto.IsVisible = _description.IsVisible = false;
        _description.Text = "";
        // Zero the photo bytes so they do not stay in the dropped array.
        if (_image is not null) Array.Clear(_image);
        _image = null;
        Update();
    }
    private void Reset()
    {
        _text.Text = "";
        Clear();
    }
    private async Task PickAsync()
    {
        // Ignore a second tap while a pick is running or while the model does not allow actions.
        if (_picking || !Model.CanAct) return;
        _picking = true; Update();
        // Captured so that a pick finishing after a player switch is thrown away.
        var actor = Model.Profile?.PlayerId;
        try
        {
            var source = await FilePicker.Default.PickAsync(new PickOptions { PickerTitle = L.Moments_PickImage, FileTypes = FilePickerFileType.Images });
            // A cancelled pick, a hidden page or a different player abandons the result; finally
            // still clears _picking.
            if (source is null || !_visible || actor != Model.Profile?.PlayerId) return;
            await using var input = await source.OpenReadAsync();
            using var raw = new MemoryStream();
            var buffer = new byte[16 * 1024];
            // Encoding is proportional to the arbitrary source length: bound
            // both copied input and the later background recoder allocation.
            const int copyLimit = 12_000_000;
            // Reads until ReadAsync returns zero; the pattern binds the count and tests it in one
            // expression.
            while (await input.ReadAsync(buffer) is { } read and > 0)
            {
                // Example: with 11,990,000 bytes copied, another 16,384-byte read would exceed
                // 12,000,000 and throw; the catch logs it and shows the failure hint.
                if (raw.Length + read > copyLimit) throw new InvalidDataException();
                raw.Write(buffer, 0, read);
            }
            // Normalization runs off the UI thread on a copy of the copied bytes.
            var bytes = await Task.Run(() => SharedPhotoEncoding.Normalize(raw.ToArray()));
            if (!_visible || actor != Model.Profile?.PlayerId) { Array.Clear(bytes); return; }
            // Clear first zeroes and drops any earlier photo, then the new array is installed; the
            // preview stream reads from this same array.
            Clear(); _image = bytes;
            _preview.Source = ImageSource.FromStream(() => new MemoryStream(bytes));
            _preview.IsVisible = _removePhoto.IsVisible = _description.IsVisible = true;
            SemanticProperties.SetDescription(_preview, L.Moments_Preview);
            _hint.Text = L.Moments_DescriptionHint;
        }
        catch (Exception exception) { AppFaultLog.Write("PickSocialMomentImage", exception); if (_visible) _hint.Text = L.Moments_ImageFailed; }
        finally
        {
            // Runs on every exit, early returns included, so the composer is re-enabled.
            _picking = false; Update();
        }
    }
    protected override void Render()
    {
        var actor = OnlineServices.Current.Player?.PlayerId;
        // A player change discards the draft and every row so rows are rebuilt for the new player,
        // and bumps _visit so pending image loads and dialogs are ignored.
        if (_draftActor != actor) { _draftActor = actor; Reset(); _list.Clear(); _rows.Clear(); _visit++; }
        Update();
        if (_post is null)
        {
            var moments = Model.SocialMoments;
            // Each row is keyed by its sequence and carries a factory, so views are built only for
            // new or changed rows.
            Sync(moments.Select(moment => ((long)moment.Sequence, (object)moment, Create(moment))));
            // The empty label appears only once data has loaded, so a feed that has not loaded is
            // not shown as empty.
            _empty.IsVisible = Model.HasData && moments.Count == 0;
            return;
        }
        var comments = Model.MomentComments;
        Sync(comments.Select(comment => ((long)comment.Sequence, (object)comment, Create(comment))));
        _empty.IsVisible = Model.HasData && comments.Count == 0;
    }
    private void Sync(System.Collections.Generic.IEnumerable<(long Sequence, object Data, Func<View> Create)> source)
    {
        // Materialized once because the items are read both for the id set and for the loop.
        var items = source.ToArray();
        var ids = items.Select(item => item.Sequence).ToHashSet();
        // Rows whose sequence is gone are removed first; the keys are snapshotted because _rows is
        // changed inside the loop.
        foreach (long key in _rows.Keys.Where(key => !ids.Contains(key)).ToArray())
        { _list.Remove(_rows[key].View); _rows.Remove(key); }
        for (int i = 0; i < items.Length; i++)
        {
            var item = items[i];
            // A row whose stored data no longer equals the new data is removed so the next step
            // rebuilds it.
            if (_rows.TryGetValue(item.Sequence, out var existing) && !Equals(existing.Data, item.Data)) { _list.Remove(existing.View); _rows.Remove(item.Sequence); }
            // New rows go in at position i, clamped to the list length; with rows A and C shown
            // and items A, B, C, B is inserted at index 1, giving A, B, C.
            if (!_rows.TryGetValue(item.Sequence, out _)) { _rows[item.Sequence] = (item.Data, item.Create()); _list.Insert(Math.Min(i, _list.Count), _rows[item.Sequence].View); }
        }
    }
    private Func<View> Create(SocialMoment moment) => () =>
    {
        var stack = new VerticalStackLayout { Spacing = 10 };
        // Automation ids append the sequence so each row's controls are distinct.
        stack.Add(GameStyle.Button(moment.Name, L.PersonAction_OpenProfile + moment.Sequence, () => Open(new PublicPlayerPage(moment.Author,moment.Name)), isInsideCollection:true));
        stack.Add(GameStyle.Label(moment.At.ToOffset(TimeSpan.FromHours(3)).ToString(L.Battle_DateFormat), 13, GameStyle.Muted));
        if (!string.IsNullOrWhiteSpace(moment.Text)) stack.Add(GameStyle.Label(moment.Text, 18));
        if (moment.PendingReview) stack.Add(GameStyle.Label(L.Safety_ImagePending, 15, GameStyle.Muted));
        if (moment.HasImage)
        {
            // A placeholder is shown until OpenImage replaces the source.
            var image = new Image { Source = ImageSource.FromFile("image_unavailable.png"), HeightRequest = 210, Aspect = Aspect.AspectFit };
            SemanticProperties.SetDescription(image, moment.ImageDescription);
            stack.Add(image); stack.Add(GameStyle.Label(moment.ImageDescription, 14, GameStyle.Muted));
            stack.Add(GameStyle.Button(L.Moments_OpenImage, "OpenMomentImage" + moment.Sequence, async () => await OpenImage(image, moment), isInsideCollection: true));
            // Rows built while fewer than four rows are stored load their image at once, without
            // awaiting; the rest wait for the open-image button.
            if (_rows.Count < 4) _ = OpenImage(image, moment);
        }
        var actions = new FlexLayout { Wrap = Microsoft.Maui.Layouts.FlexWrap.Wrap, JustifyContent = Microsoft.Maui.Layouts.FlexJustify.SpaceAround };
        // Sends Unlike when the moment is already liked and Like otherwise.
        actions.Children.Add(GameStyle.Button(L.Moments_Likes(moment.Liked ? L.Moments_Liked : L.Moments_Like, moment.Likes), "MomentLike" + moment.Sequence, async () => { await Model.SendMomentAsync(new MomentCommand(Guid.NewGuid(),moment.Liked ? MomentAction.Unlike : MomentAction.Like,moment.Sequence), false); }, isInsideCollection:true));
        actions.Children.Add(GameStyle.Button(L.Moments_CommentsCount(moment.Comments), "MomentComments" + moment.Sequence, () => Open(new SocialMomentsPageView(moment.Sequence)), isInsideCollection:true));
        stack.Add(actions);
        stack.Add(GameStyle.Button(L.Moments_Options, "MomentOptions" + moment.Sequence, async () => await MomentActions(moment), isInsideCollection:true));
        return GrowthVisual.Panel(stack, 16);
    };
    private Func<View> Create(MomentComment comment) => () =>
    {
        var stack = new VerticalStackLayout { Spacing = 8 };
        stack.Add(GameStyle.Button(comment.Name, L.PersonAction_OpenProfile + comment.Sequence, () => Open(new PublicPlayerPage(comment.Author,comment.Name)), isInsideCollection:true));
        stack.Add(GameStyle.Label(comment.Text, 17));
        stack.Add(GameStyle.Label(comment.At.ToOffset(TimeSpan.FromHours(3)).ToString(L.Battle_DateFormat), 13, GameStyle.Muted));
        // Report and block are offered only on other players' comments.
        if (comment.Author != Model.Profile?.PlayerId)
        {
            stack.Add(GameStyle.Button(L.PersonAction_Report, "CommentReport" + comment.Sequence, async () =>
            {
                await _safety.ReportAsync(comment.Author, comment.Name, L.Moments_Comments, null, comment.Sequence, _post);
            }, isInsideCollection:true));
            stack.Add(GameStyle.Button(L.PersonAction_Block, "CommentBlock" + comment.Sequence, async () =>
            {
                if (await _safety.BlockAsync(comment.Author, comment.Name)) await Model.RefreshAsync();
            }, true, false, true));
        }
        if (comment.CanDelete)
            stack.Add(GameStyle.Button(L.Moments_DeleteComment, "DeleteComment" + comment.Sequence,
                async () =>
                {
                    var actor = Model.Profile?.PlayerId;
                    if (!await DisplayAlertAsync(L.Moments_DeleteComment, L.Moments_DeleteCommentQuestion,
                        L.Moments_Delete, L.Moments_Back)) return;
                    // The player is checked again after the dialog, so a switch during the prompt
                    // cancels the delete.
                    if (actor != Model.Profile?.PlayerId) return;
                    await Model.SendMomentAsync(new MomentCommand(Guid.NewGuid(), MomentAction.DeleteComment,
                        _post, comment.Sequence), false);
                }, isInsideCollection:true));
        return GrowthVisual.Panel(stack, 16);
    };
    private async Task OpenImage(Image image, SocialMoment moment)
    {
        var token = _visit;
        var value = await Model.MomentImageAsync(moment.Sequence);
        if (value is null) return;
        // The bytes are zeroed and dropped if the page was hidden or a new visit began while
        // loading.
        if (!_visible || token != _visit) { Array.Clear(value); return; }
        image.Source = ImageSource.FromStream(() => new MemoryStream(value));
    }
    protected override void OnAppearing()
    {
        _visible = true;
        // A new visit invalidates work started during the previous one.
        _visit++;
        base.OnAppearing();
    }
    protected override void OnDisappearing()
    {
        _safety.Cancel();
        _visible = false;
        _visit++;
        // Rows are dropped while hidden and rebuilt by the next Render.
        _list.Clear();
        _rows.Clear();
        // During a pick, PickAsync discards its own result after its await because _visible is now
        // false.
        if (!_picking) Clear();
        base.OnDisappearing();
    }
    private async Task AddAsync()
    {
        // The enabled rules from Update are checked again, since the handler can run while the
        // button is disabled.
        if (!_publish.IsEnabled) return;
        var token = _visit; var actor = Model.Profile?.PlayerId;
        // The image is sent as a copy, so zeroing _image in Reset does not touch the submitted
        // array; the draft is reset only if the visit and player are unchanged.
        if (await Model.SendMomentAsync(new MomentCommand(Guid.NewGuid(), _post is null ? MomentAction.Create : MomentAction.Comment,
            _post, Text: _text.Text ?? "", Image: _image?.ToArray(), ImageDescription: _image is null ? null : _description.Text),
            false) &&
            token == _visit && Model.Profile?.PlayerId == actor)
            Reset();
    }
    private async Task MomentActions(SocialMoment moment)
    {
        var actor = Model.Profile?.PlayerId; var token = _visit;
        string delete = L.Moments_DeleteMoment, report = L.Moments_ReportMoment, block = L.Moments_BlockPlayer;
        // Own moments offer delete and others offer report and block; Back or dismissal matches
        // none of the branches below.
        var action = await DisplayActionSheetAsync(L.Moments_Options, L.Moments_Back, null, moment.Own
            ? new[] { delete }
            : new[] { report, block });
        // Anything chosen after the page was hidden, revisited or the player switched is ignored.
        if (!_visible || token != _visit || actor != Model.Profile?.PlayerId) return;
        if (action == delete)
        {
            if (await DisplayAlertAsync(L.Moments_DeleteMoment, L.Moments_DeleteMomentQuestion,
                L.Moments_Delete, L.Moments_Back) && actor == Model.Profile?.PlayerId)
                await Model.SendMomentAsync(new MomentCommand(Guid.NewGuid(), MomentAction.Delete, moment.Sequence), false);
        }
        else if (action == block)
        {
            if (await DisplayAlertAsync(L.Moments_BlockPlayer, L.Moments_BlockQuestion,
                L.Moments_Block, L.Moments_Back) && actor == Model.Profile?.PlayerId)
                await Model.BlockMomentAuthorAsync(moment.Author);
        }
        else if (action == report)
        {
            // The reason is limited to 500 characters; a blank or cancelled prompt sends nothing.
            var reason = await DisplayPromptAsync(L.Moments_ReportMoment, L.Moments_ReportReason,
                L.Moments_SendReport, L.Moments_Back, null, 500, null, "");
            if (!string.IsNullOrWhiteSpace(reason) && actor == Model.Profile?.PlayerId)
                await Model.SendMomentAsync(new MomentCommand(Guid.NewGuid(), MomentAction.Report,
                    moment.Sequence, Text: reason), false);
        }
    }
}
