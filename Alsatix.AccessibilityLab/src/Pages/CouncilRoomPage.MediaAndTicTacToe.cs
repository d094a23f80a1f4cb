/*
 * Picks a local audio or picture file, reads it under a per-kind size cap and uploads it, and
 * submits a tic-tac-toe move only when the viewer may play that cell. Both paths read
 * `_model.Snapshot` and `_model.CanAct`. The upload captures the snapshot first and compares
 * `ViewerId` again after each await, abandoning the work if the viewer changed. A helper animates
 * a mark by scaling it up and back.
 */
using Microsoft.Maui;
using Microsoft.Maui.Accessibility;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Storage;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Alsatix.AccessibilityLab.Services;
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.Presentation.Services;
using Alsatix.Presentation.ViewModels;

namespace Alsatix.AccessibilityLab.Pages;

public sealed partial class CouncilRoomPage
{
    async Task AddMediaAsync(string kind)
    {
        var snapshot = _model.Snapshot;
        if (snapshot is null || !_model.CanAct)
            return;
        try
        {
            var file = await FilePicker.Default.PickAsync(new PickOptions
            {
                PickerTitle = kind == "audio" ? L.LoungeMedia_AudioPicker : L.LoungeMedia_PicturePicker,
                FileTypes = new FilePickerFileType(new Dictionary<DevicePlatform, IEnumerable<string>>
                {
                    [DevicePlatform.Android] = kind == "audio" ? ["audio/mpeg", "audio/mp3", "audio/wav", "audio/x-wav", "audio/wave", "audio/flac", "audio/x-flac", "audio/ogg", "audio/aac", "audio/mp4", "audio/x-m4a", "audio/webm"] : ["image/jpeg", "image/png"],
                    [DevicePlatform.WinUI] = kind == "audio" ? new[] { ".mp3", ".wav", ".flac" } : new[] { ".jpg", ".jpeg", ".png" },
                    [DevicePlatform.iOS] = kind == "audio" ? ["public.mp3", "com.microsoft.waveform-audio", "public.audio"] : ["public.jpeg", "public.png"],
                    [DevicePlatform.MacCatalyst] = kind == "audio" ? ["public.mp3", "com.microsoft.waveform-audio", "public.audio"] : ["public.jpeg", "public.png"]
                })
            });
            // The picker can stay open a long time, so the file is dropped if the viewer changed
            // or acting is no longer allowed meanwhile.
            if (file is null || _model.Snapshot?.ViewerId != snapshot.ViewerId || !_model.CanAct)
                return;
            await using var source = await file.OpenReadAsync();
            using var blob = new MemoryStream();
            var buffer = new byte[64 * 1024];
            var limit = CouncilMediaLimits.BytesFor(kind);
            // Each read asks for at most `limit + 1` minus the bytes already held, so reading
            // stops one byte past the cap. With a 10-byte limit and 10 bytes held, only 1 more
            // byte is requested, and if it arrives the length becomes 11 and the check below
            // rejects the file without reading the rest.
            while (await source.ReadAsync(buffer.AsMemory(0, Math.Min(buffer.Length, limit + 1 - (int)blob.Length))) is > 0 and var read)
            {
                blob.Write(buffer, 0, read);
                if (blob.Length > limit)
                {
                    // Integer division shows the cap in whole mebibytes, rounded down.
                    await DisplayAlertAsync(L.LoungeMedia_FileSize, L.LoungeMedia_SizeLimit(limit / 1024 / 1024), L.Common_Ok);
                    return;
                }
            }
            // Control characters are removed, at most 80 characters are kept, and the result is
            // trimmed; an empty title falls back to a per-kind default.
            var title = new string(Path.GetFileNameWithoutExtension(file.FileName).Where(static character => !char.IsControl(character)).Take(80).ToArray()).Trim();
            if (title.Length == 0)
                title = kind == "audio" ? L.LoungeMedia_UnnamedTrack : L.LoungeRoom_Picture;
            if (_model.Snapshot?.ViewerId != snapshot.ViewerId || !_model.CanAct)
                return;
            await _model.UploadMediaAsync(snapshot.ViewerId, kind, title, blob.ToArray());
            if (_model.Snapshot?.ViewerId == snapshot.ViewerId)
            {
                RefreshMusicPanel();
                // A non-empty model status replaces the generic saved message.
                await DisplayAlertAsync(L.LoungeMedia_Title, _model.Status.Length > 0 ? _model.Status : L.LoungeMedia_Saved, L.Common_Ok);
            }
        }
        catch (Exception error)
        {
            AppFaultLog.Record("loungeMediaUpload", error);
            if (_model.Snapshot?.ViewerId == snapshot.ViewerId)
                await DisplayAlertAsync(L.LoungeMedia_OpenFailed, L.LoungeMedia_TryLocalFile, L.Common_Ok);
        }
    }
    async Task PlayTicTacToeCellAsync(int cell)
    {
        var ticTacToe = _model.Snapshot?.Activities?.TicTacToe;
        if (ticTacToe is null)
            return;
        var activities = _model.Snapshot!.Activities!;
        // A move is rejected when the viewer can't act, the game isn't playing, the player at
        // index `Turn` isn't the viewer, the turn deadline has passed by the estimated server
        // clock, or the cell is nonzero (occupied).
        if (!_model.CanAct || ticTacToe.Phase != "Playing" ||
            ticTacToe.Players[ticTacToe.Turn]?.PlayerId != _model.Snapshot.ViewerId ||
            ticTacToe.TurnEndsAt is { } turnEnds && turnEnds <= EstimatedServerNow(activities) ||
            ticTacToe.Board[cell] is not 0)
        {
            // A rejected tap still gives screen-reader feedback: the cell's text, then the game
            // status for this viewer.
            SemanticScreenReader.Default.Announce(CouncilTicTacToeText.Cell(ticTacToe, cell) + ", " + CouncilTicTacToeText.Status(ticTacToe, _model.Snapshot.ViewerId));
            return;
        }
        // The game id and revision go with the cell index.
        await ApplyActivityEditAsync(new CouncilActivityEdit("MoveTicTacToe", "TicTacToe", ticTacToe.Id, ticTacToe.Revision, null, null, null, 180, false, 0, cell));
    }
    async Task PopMarkAsync(VisualElement mark)
    {
        try
        {
            mark.Scale = .4;
            await mark.ScaleToAsync(1.15, 130, Easing.CubicOut);
            await mark.ScaleToAsync(1, 90, Easing.CubicIn);
        }
        finally
        {
            // Resetting here leaves the mark at full size even if an animation step throws.
            mark.Scale = 1;
        }
    }
}
