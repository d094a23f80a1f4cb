/*
 * Shows a rewarded-advertisement button and a status line, both driven by a lazily created
 * GrowthViewModel. The host calls Activate when the table opens and Deactivate when it closes.
 * These share the _open flag with Update, which runs after every model property change. If an ad
 * is still playing at Deactivate, leaving the model is put off, and Update calls Leave once
 * watching has ended.
 */
using System.ComponentModel;
using Alsatix.AccessibilityLab.Services;
using Alsatix.Localization;
using Alsatix.Presentation.ViewModels;
using Alsatix.Presentation.Services;

namespace Alsatix.AccessibilityLab.Controls;

/// <summary>A voluntary rewarded advertisement offered at the table.</summary>
public sealed class TableAdOffer : VerticalStackLayout
{
    /// <summary>
    /// Checked only when the button is pressed. When it returns false, WatchAsync announces that
    /// the player must wait their turn and does not start the ad.
    /// </summary>
    private readonly Func<bool> _allowed;
    private readonly Label _summary = GameStyle.Label(L.Common_UnavailableValue, 14, GameStyle.Muted);
    private readonly Button _watch;
    private GrowthViewModel? _model;
    private bool _open;

    public TableAdOffer(Func<bool> allowed)
    {
        _allowed = allowed;
        Spacing = 4;
        IsVisible = false;
        _watch = GameStyle.Button(L.Table_Ad_Reward(GrowthAmountText.AdReward), "tableAdWatch", async () => await WatchAsync(), true);
        // Hidden from screen readers because Update already adds the ad summary to the button's
        // description.
        AutomationProperties.SetIsInAccessibleTree(_summary, false);
        Add(_watch);
        Add(_summary);
    }

    public async void Activate()
    {
        _open = true;
        if (_model is null)
        {
            _model = GrowthServices.CreateViewModel();
            // Only the ad state is used here, so the other sections are switched off before the
            // first EnterAsync.
            _model.IncludeCatalog = _model.IncludeInventory = _model.IncludeHistory = _model.IncludeLedger = false;
            _model.PropertyChanged += Changed;
            _model.AnnouncementRequested += text => SemanticScreenReader.Default.Announce(text);
        }
        try
        {
            await _model.EnterAsync();
        }
        catch (Exception exception)
        {
            // The failure is logged instead of rethrown, because an async void method has no
            // caller to observe it. Update still runs with whatever state the model holds.
            AppFaultLog.Record("table-ad", exception);
        }
        Update();
    }

    public void Deactivate()
    {
        _open = false;
        // While an ad is playing the model stays entered; Update calls Leave once IsWatchingAd
        // becomes false.
        if (_model?.IsWatchingAd != true)
        {
            _model?.Leave();
        }
    }

    private async Task WatchAsync()
    {
        if (_model is not { CanWatchAd: true })
        {
            return;
        }
        if (!_allowed())
        {
            SemanticScreenReader.Default.Announce(L.Table_Ad_WaitTurn);
            return;
        }
        await _model.WatchAdAsync();
    }

    private void Changed(object? _, PropertyChangedEventArgs __) => Update();

    private void Update()
    {
        GrowthViewModel? model = _model;
        if (model is null)
        {
            return;
        }
        if (!_open && !model.IsWatchingAd)
        {
            // Navigation deferred its cleanup until the advertisement finished; it has now.
            model.Leave();
            return;
        }
        IsVisible = model.AdOffered;
        _watch.IsEnabled = model.CanWatchAd;
        // A non-empty AdMessage takes priority over AdSummary.
        _summary.Text = model.AdMessage.Length > 0 ? model.AdMessage : model.AdSummary;
        SemanticProperties.SetDescription(_watch, model.AdSummary.Length > 0 ? L.Accessibility_Detail(_watch.Text!, model.AdSummary) : _watch.Text!);
    }
}
