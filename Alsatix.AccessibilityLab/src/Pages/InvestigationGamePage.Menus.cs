/*
 * Drives the deduction game's spoken menus: each command reads the model's current view, offers a
 * list through Choose, and then either says the picked entry or passes it to a model action such
 * as a proof, method, motive or confrontation. RunGuarded and AskQuestion share the _asking flag
 * so only one prompt runs at a time, and both refocus the page and update the layout afterwards.
 * Window stop and resume leave and re-enter the model and switch communication off and on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Maui.Accessibility;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Controls;
using Alsatix.AccessibilityLab.Services;
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.Presentation.Services;

namespace Alsatix.AccessibilityLab.Pages;

public sealed partial class InvestigationGamePage : ClubPage
{
    private async Task ShowFile()
    {
        var v = _model.View;
        if (v is null) return;
        var file = new List<(string Text,InvestigationFact Fact)>();
        // Private file cards and notes are listed only for a seated player; spectators see public
        // facts and announcements alone.
        if (!_model.IsSpectator && _model.ViewerSeat >= 0)
        {
            // Cards are numbered from one by the pre-increment, and the bait card gets the bait
            // label appended.
            var i=0;foreach(var x in v.File)file.Add((L.Investigation_FileItem(++i,_model.CardText(x)+(x.Id==v.BaitCard?" ("+L.Investigation_ToolBait+")":"")),x.Fact));
            foreach(var n in v.Notes)file.Add((_model.NoteText(n),n.Fact));
        }
        foreach(var c in v.PublicFacts)file.Add((L.Investigation_CardPublic(_model.FactText(c.Fact)),c.Fact));
        foreach(var a in v.Announcements)file.Add((_model.FactText(a),a));
        if(file.Count==0){Speak(L.Investigation_FileEmpty);return;}
        var r=await ChooseAsync(L.Investigation_MyFile,file.Select(x=>x.Text),true,null);
        if(r>=0)Speak(file[r].Text+" – "+_model.RelatedText(file[r].Fact));
    }
    private async Task ShowTestimonies()
    {
        var v=_model.View;if(v is null)return;var s=v.Scenario;
        string Person(int p)=>InvestigationText.Suspect(s,p);
        var t=await ChooseAsync(L.Investigation_Testimonies,Enumerable.Range(0,4).Select(Person),true,null);
        var suspect=t;if(suspect<0)return;
        var phrases=new List<(string Text,Func<Task>Run)>();
        // The suspect is never offered as a mark on itself: for suspect 1 the phrases cover 2 and
        // 0, and for suspect 3 they cover 1, 2 and 0.
        foreach(var p in new[]{1,2,0}.Where(x=>x!=suspect))
        {
            var phrase=p;
            phrases.Add((InvestigationAssist.SuspectMark(s,suspect,phrase),()=>{_model.SetSuspect(suspect,phrase);return Task.CompletedTask;}));
        }
        if(_model.CanConfront&&!v.Proved.Contains(suspect))
            phrases.Add((L.Investigation_Confront,()=>{Confront(suspect);return Task.CompletedTask;}));
        var r=await ChooseAsync(Person(suspect),phrases.Select(x=>x.Text),true,null);
        if(r>=0)await phrases[r].Run();
    }
    private async Task RunGuarded(Func<Task> body)
    {
        // Returns at once while another prompt is open, so overlapping commands cannot stack
        // menus.
        if(_asking)return;_asking=true;
        try{await body();}catch(Exception e){AppFaultLog.Record("Investigation",e);}
        finally{_asking=false;}
        if(_visible)Focus();
        QueueRender();
    }
    private async Task AskQuestion()
    {
        _askQueued=false;
        if(!MayAsk||_model.View is not {} view){QueueRender();return;}
        var context=view.Signature();
        // A context that was already asked, or one the player dismissed, is not asked again until
        // the signature changes.
        if(context==_askedContext||context==_dismissedContext){QueueRender();return;}
        _asking=true;_askedContext=context;
        try{
            var answer=await OfferTurnAsync(view);
            // False marks the context as dismissed; null clears the asked context so the same
            // state can be asked again.
            if(answer is false)_dismissedContext=context;
            else if(answer is null)_askedContext="";
        }
        catch(Exception e){AppFaultLog.Record("InvestigationQuestion",e);}
        finally{_asking=false;}
        if(_visible)Focus();
        QueueRender();
    }
    private async Task ChooseClue(bool methods)
    {
        var v=_model.View;if(v is null)return;var s=v.Scenario;
        var r=await ChooseAsync(methods?L.Investigation_Methods:L.Investigation_Motives,Enumerable.Range(0,methods?4:4).Select(i=>methods?InvestigationText.Method(s,i):InvestigationText.Motive(s,i)),true,null);
        if(r>=0){if(methods)_model.ToggleMethod(r);else _model.ToggleMotive(r);}
    }
    private async void HostResumed(object? sender, EventArgs e)
    {
        _windowStopped=false;
        if(_visible){_bed?.Start();_model.Enter();}
        // Waits for any pending communication stop, then checks visibility and the stop flag
        // again, because the window may have stopped during the wait.
        await _communicationStop;
        if(_visible&&!_windowStopped&&_model.IsCurrentSession)_communication?.Activate();
    }
}
internal static class InvestigationViewSignature
{
    /// <summary>
    /// Changes when the match, the status, any seat's total or the count of named players changes;
    /// a score moving from 3 to 5 gives a new signature and so a new question.
    /// </summary>
    public static string Signature(this Alsatix.Contracts.InvestigationView v)=>
        v.MatchId + "\n" + v.Status + "\n" + string.Join(",", v.Scores.Select(x=>x.Seat+":"+x.Total)) + "\n" +
        v.Players.Count(x=>x!.DisplayName!=null);
}
