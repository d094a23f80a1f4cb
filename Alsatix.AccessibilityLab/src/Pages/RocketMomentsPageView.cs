/*
 * Shows the page model's rocket launches as cards, with an empty-state label and a button that
 * asks the model for older moments. Render reconciles the persistent row views with Model.Moments
 * by id. It drops rows whose ids have vanished, rebuilds rows whose moment no longer equals the
 * one last drawn, creates any missing rows and moves each row to its model index.
 */
using Alsatix.AccessibilityLab.Controls;
using Alsatix.Localization;

namespace Alsatix.AccessibilityLab.Pages;

/// <summary>One launch per row; rows persist so screen readers keep focus when new moments arrive.</summary>
public sealed class RocketMomentsPageView : GrowthPage
{
    private readonly VerticalStackLayout _list = [];
    private readonly Label _empty = GameStyle.Label(L.RocketMoments_Empty);
    private readonly Button _more;
    /// <summary>
    /// Maps a moment id to its card view, and _rendered keeps the moment that card was built from,
    /// so Render can tell when the data behind an existing row has changed.
    /// </summary>
    private readonly Dictionary<Guid, View> _rows = [];
    private readonly Dictionary<Guid, Contracts.RocketMoment> _rendered = [];

    public RocketMomentsPageView() : base(L.RocketMoments_Title)
    {
        _more = GameStyle.Button(L.RocketMoments_Older, "RocketMomentsOlder", Load, true);
        Body.Add(GrowthVisual.Header(L.RocketMoments_Heading, L.RocketMoments_Explanation, null));
        Body.Add(GameStyle.Button(L.RocketMoments_Social, "RocketMomentsSocial", () => Open(new SocialMomentsPageView()), true));
        Body.Add(_empty);
        Body.Add(_list);
        Body.Add(_more);
    }

    protected override void Render()
    {
        var ids = Model.Moments.Select(moment => moment.Id).ToHashSet();
        // The ids are copied to an array first, because removing entries from _rows while
        // enumerating its Keys would throw.
        foreach (var id in _rows.Keys.Where(id => !ids.Contains(id)).ToArray())
        {
            _list.Remove(_rows[id]);
            _rows.Remove(id);
            _rendered.Remove(id);
        }
        for (var index = 0; index < Model.Moments.Count; index++)
        {
            var moment = Model.Moments[index];
            // A row built from a moment that now compares unequal is taken out here so the block
            // below rebuilds it; its _rendered entry is then overwritten when the new row is
            // stored.
            if (_rendered.TryGetValue(moment.Id, out var rendered) && rendered != moment)
            {
                _list.Remove(_rows[moment.Id]);
                _rows.Remove(moment.Id);
            }
            if (!_rows.TryGetValue(moment.Id, out var row))
            {
                var rocket = new VerticalStackLayout { Spacing = 10 };
                rocket.Add(GameStyle.Title(L.RocketMoments_Launched(moment.Name), 21));
                rocket.Add(GameStyle.Label(moment.CouncilName + UiText.Bullet +
                                           moment.At.ToLocalTime().ToString("g", UiText.Culture), 15, GameStyle.Muted, false));
                rocket.Add(GameStyle.Button(L.RocketMoments_Profile(moment.Name), "rocket-profile-" + moment.Id,
                    () => Open(new PublicPlayerPage(moment.Launcher, moment.Name)), true, false, false));
                row = GrowthVisual.Card(rocket, 16);
                _rows.Add(moment.Id, row);
                _rendered[moment.Id] = moment;
                _list.Add(row);
            }
            // Brings the list order in line with the model: with the list holding [A, B] and
            // Model.Moments [B, A], index 0 finds B at 1, removes it and inserts it at 0.
            if (_list.IndexOf(row) != index)
            {
                _list.Remove(row);
                _list.Insert(index, row);
            }
        }
        // The HasData check keeps the empty message hidden until the model has data, so it does
        // not flash before the first load.
        _empty.IsVisible = Model.HasData && Model.Moments.Count == 0;
        _more.IsVisible = Model.HasMoreMoments;
        // Disabling the button while the model is busy keeps a second load from starting before
        // the first finishes.
        _more.IsEnabled = !Model.IsBusy;
    }

    private async void Load() => await Model.LoadMoreMomentsAsync();
}
