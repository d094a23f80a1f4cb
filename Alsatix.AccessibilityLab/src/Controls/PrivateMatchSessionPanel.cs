/*
 * Shows pause, approve, resume, reclaim, lobby and retry controls for the private table tied to
 * the current game, driven by a PrivateTableViewModel. Each model property change calls Refresh,
 * which recomputes visibility and enablement from the model's flags. On Loaded the panel
 * subscribes to the match communication state and enters the private table unless the match is
 * public or spectated; on Unloaded it unsubscribes and leaves. Dialogs and lobby navigation use
 * whichever Page currently contains the panel.
 */
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Alsatix.Presentation.ViewModels;
using Alsatix.Presentation.Services;
using System.ComponentModel;
using Alsatix.AccessibilityLab.Services;
using Alsatix.Localization;

namespace Alsatix.AccessibilityLab.Controls;

// Private-table session controls for game pages.
public sealed class PrivateMatchSessionPanel:ContentView
{
    private readonly PrivateTableViewModel _model;
    private readonly VerticalStackLayout _body;
    private readonly Label _state,_policy;
    private readonly Button _pause,_approve,_resume,_reclaim,_lobby,_retry;
    /// <summary>
    /// _loaded guards against a repeated Loaded; _public latches once the match is seen as public
    /// and is never cleared.
    /// </summary>
    private bool _loaded,_public;

    public PrivateMatchSessionPanel(TableCommunicationViewModel communication)
    {
        _body=new VerticalStackLayout{Spacing=10};
        _state=GameStyle.Label("",16,GameStyle.Ink,true);
        _policy=GameStyle.Label("",14,GameStyle.Muted);
        // The page is found by walking parents at each use, since the panel has no parent while it
        // is being constructed.
        Page? OwningPage()
        {
            Element? element = this;
            while (element is not null && element is not Page)
                element = element.Parent;
            return element as Page;
        }
        var dialogs=new PanelDialogs(OwningPage);
        // Model callbacks are marshalled onto the main thread, the session is polled every five
        // seconds, and the match id prefers GameMatchId over the binding's MatchId.
        _model=new PrivateTableViewModel(OnlineServices.Current,dialogs,null,null,dispatch:action=>MainThread.BeginInvokeOnMainThread(action),pollInterval:TimeSpan.FromSeconds(5),matchId:communication.GameMatchId??communication.Binding.MatchId);
        _model.AnnouncementRequested+=announcement=>communication.AnnounceSession(announcement);
        _body.Add(GameStyle.SectionTitle(L.Table_Session_Title,17));
        _body.Add(_state);_body.Add(_policy);
        _pause=Action(L.Table_Session_Pause,"private-table-session-pause",()=>_model.SessionActionAsync("Pause"));
        _approve=Action(L.Table_Session_Approve,"private-table-session-approve",()=>_model.SessionActionAsync("ApprovePause"));
        _resume=Action(L.Table_Session_Resume,"private-table-session-resume",()=>_model.SessionActionAsync("Resume"));
        _reclaim=Action(L.Table_Session_Reclaim,"private-table-session-reclaim",()=>_model.SessionActionAsync("Reclaim"));
        // Does nothing without a loaded table or an owning page; the voice handoff is prepared
        // before the lobby page is pushed.
        _lobby=Action(L.Table_Session_Open,"private-table-session-open",async()=>{if(_model.Table is not {} table||OwningPage() is not {} page)return;TableVoiceService.PrepareHandoff(table.TableId);await page.Navigation.PushAsync(new Pages.PrivateTablePage(table.TableId));});
        _retry=Action(L.Table_Session_Check,"private-table-session-retry",_model.RetrySessionAsync);
        // The body stays hidden until Refresh finds ShowSession true.
        _body.IsVisible=false;Content=_body;
        _model.PropertyChanged+=(_,_)=>Refresh();
        void PublicMatchChanged(object? sender,PropertyChangedEventArgs args)
        {
            if(_public)return;
            // A spectator, or a confirmed binding with no private table id, marks the match as
            // public: the panel leaves and hides for good.
            if(communication.Binding.IsSpectator||(communication.BindingConfirmed&&communication.Binding.PrivateTableId is null))
            {
                _public=true;_model.Leave();_body.IsVisible=false;
            }
        }
        Loaded+=async(_,_)=>
        {
            if(_loaded)return;
            _loaded=true;
            communication.PropertyChanged+=PublicMatchChanged;
            // Checked once at load so a match already known to be public never enters the lobby.
            PublicMatchChanged(null,new PropertyChangedEventArgs(null));
            // A public spectator must not enter an unrelated private lobby.
            if(!_public)await _model.EnterAsync();
        };
        Unloaded+=(_,_)=>
        {
            _loaded=false;
            communication.PropertyChanged-=PublicMatchChanged;
            // Because _public survives unload, a panel re-added after turning public does not
            // enter again.
            _model.Leave();
        };
    }

    private sealed class PanelDialogs(Func<Page?> page):IUserDialogs
    {
        /// <summary>
        /// With no owning page, confirm answers false, choose answers null and alert simply
        /// completes.
        /// </summary>
        public Task<bool> ConfirmAsync(string title,string message,string accept,string cancel)=>page()?.DisplayAlertAsync(title,message,accept,cancel)??Task.FromResult(false);
        public async Task<string?> ChooseAsync(string title,string cancel,params string[] choices)
        {
            var owner=page();
            return owner is null?null:await owner.DisplayActionSheetAsync(title,cancel,null,choices);
        }

        public Task AlertAsync(string title,string message,string close) => page()?.DisplayAlertAsync(title, message, close) ?? Task.CompletedTask;
    }

    private void Refresh()
    {
        _body.IsVisible=_model.ShowSession;
        // The state label hides when its text is empty.
        _state.Text=_model.SessionState;_state.IsVisible=_state.Text.Length>0;
        _policy.Text=_model.SessionPolicy;
        _pause.IsVisible=_model.CanPause;_approve.IsVisible=_model.CanApprovePause;
        _resume.IsVisible=_model.CanResume;_reclaim.IsVisible=_model.CanReclaim;_retry.IsVisible=_model.HasPendingSession;
        // Refresh never changes the lobby button's visibility; every button takes its enablement
        // from the model's CanAct.
        foreach(var item in new[]{_pause,_approve,_resume,_reclaim,_lobby,_retry})item.IsEnabled=_model.CanAct;
    }

    /// <summary>
    /// Buttons are appended to _body in creation order, below the title, state and policy labels.
    /// </summary>
    private Button Action(string text,string id,Func<Task> action)
    {
        var button=GameStyle.Button(text,id,async()=>await action());
        _body.Add(button);return button;
    }
}
