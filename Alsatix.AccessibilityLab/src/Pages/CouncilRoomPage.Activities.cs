using Microsoft.Maui.Controls.Shapes;
using Alsatix.AccessibilityLab.Controls;
using Alsatix.AccessibilityLab.Services;
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.Presentation;
using Alsatix.Presentation.Services;

namespace Alsatix.AccessibilityLab.Pages;

/// <summary>
/// The screen-share panel of the council room and the faces of its top supporters.
/// </summary>
public sealed partial class CouncilRoomPage
{
    /// <summary>
    /// The share panel: start, stop, stop another player's share and mute, with a state
    /// line and a note that the surface's arrangement keeps up to date.
    /// </summary>
    private Task ShowSharePanelAsync()
    {
        if (_model.Snapshot?.Activities is null || !ShareOffered)
        {
            return Task.CompletedTask;
        }
        VerticalStackLayout stack = new() { Spacing = 14 };
        List<Action<CouncilActivitiesSnapshot>> rearrange = [];
        SharePanel? panel = null;
        stack.Add(GameStyle.Label(L.LoungeShare_Intro, 15, GameStyle.Muted));
        Label state = GameStyle.Label("", 17, bold: true);
        stack.Add(state);
        Button start = CouncilVisual.Button(L.LoungeShare_Start, "CouncilShareStart", () => StartShareAsync(), true, false);
        stack.Add(start);
        Button stop = CouncilVisual.Button(L.LoungeShare_Stop, "CouncilShareStop", () => StopShareAsync(true), true, false);
        stack.Add(stop);
        Button stopOther = CouncilVisual.Button("", "CouncilShareStopOther", () => ClearShareAsync(), true, false);
        stack.Add(stopOther);
        Button mute = CouncilVisual.Button(L.LoungeShare_Mute, "CouncilShareMute", () => panel!.ToggleMuteAsync(), true, false);
        stack.Add(mute);
        Label note = GameStyle.Label("", 15, GameStyle.Muted);
        stack.Add(note);
        panel = new SharePanel { page = this, state = state, start = start, stop = stop, stopOther = stopOther, mute = mute, note = note };
        rearrange.Add(panel.Refresh);
        ShowActivityPanel(L.LoungeShare_Title, stack, rearrange, null);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Passes one captured share frame, base64-encoded, to the main thread.
    /// </summary>
    private void OnShareFrame(byte[] pcm, int length)
    {
        string text = System.Convert.ToBase64String(pcm, 0, length);
        MainThread.BeginInvokeOnMainThread(() => _voice?.PostShareFrame(text));
    }

    private void QueueActivityRefresh()
    {
        MainThread.BeginInvokeOnMainThread(RefreshActivities);
    }

    /// <summary>
    /// Checks that the viewer's own share is really sending audio. A share that is no
    /// longer the viewer's is stopped; a start that did not take is retried once, and a
    /// second failure stops the share on the server and is announced.
    /// </summary>
    private void VerifyShareAudio()
    {
        CouncilSnapshot? snapshot = _model.Snapshot;
        if (_shareSource is null || _shareStarting)
        {
            return;
        }
        CouncilShare? share = snapshot?.Activities?.Share;
        if (share is null || share.Sharer.PlayerId != snapshot!.ViewerId || _voice is null)
        {
            _ = StopShareAsync(false);
            return;
        }
        CouncilVoiceService? voice = _voice;
        if (voice is not null && voice.Joined && !voice.Sharing && !_shareStarting)
        {
            if (_shareRetried)
            {
                _ = StopShareAsync(true);
                _announcements.Enqueue(L.LoungeShare_Failed);
                return;
            }
            _shareRetried = true;
            _shareStarting = true;
            MainThread.BeginInvokeOnMainThread(RestartShareAudio);
        }
    }

    /// <summary>
    /// Up to three overlapping round avatars, framed in the medal colours.
    /// </summary>
    private View BuildSupporterFaces()
    {
        HorizontalStackLayout row = new()
        {
            Spacing = 0,
            VerticalOptions = LayoutOptions.Center,
        };
        TapGestureRecognizer tap;
        for (int i = 0; i < 3; i++)
        {
            Image image = new()
            {
                WidthRequest = 26,
                HeightRequest = 26,
                Aspect = Aspect.AspectFill,
                InputTransparent = true,
                Clip = new EllipseGeometry { Center = new Point(13, 13), RadiusX = 13, RadiusY = 13 },
            };
            Border border = new()
            {
                Content = image,
                WidthRequest = 30,
                HeightRequest = 30,
                Padding = new Thickness(0),
                StrokeThickness = 2,
                Stroke = Medals[i],
                StrokeShape = new Ellipse(),
                BackgroundColor = Color.FromArgb("#000000"),
                InputTransparent = true,
                IsVisible = false,
                ZIndex = 3 - i,
                Margin = new Thickness(i == 0 ? 0 : -8, 0, 0, 0),
            };
            _supporterFaces[i] = (border, image);
            row.Add(border);
        }
        tap = new TapGestureRecognizer();
        tap.Tapped += (_, _) => _ = ShowRanking();
        row.GestureRecognizers.Add(tap);
        AutomationProperties.SetIsInAccessibleTree(row, false);
        AutomationProperties.SetExcludedWithChildren(row, true);
        return row;
    }

    /// <summary>
    /// Shows the avatar of each ranked supporter and hides the faces beyond the ranking.
    /// </summary>
    private void UpdateSupporterFaces(CouncilSnapshot s)
    {
        int i = 0;
        while (i < _supporterFaces.Length)
        {
            (Border border, Image image) = _supporterFaces[i];
            if (i >= s.Ranking.Length)
            {
                border.IsVisible = false;
            }
            else
            {
                CouncilMember? member = s.Members.FirstOrDefault(m => m.PlayerId == s.Ranking[i].PlayerId);
                string file = GrowthVisual.AvatarArt(member?.Avatar ?? string.Empty);
                if (file != this._supporterFiles[i])
                {
                    this._supporterFiles[i] = file;
                    image.Source = file;
                }
                border.IsVisible = true;
            }
            i++;
        }
    }
}
