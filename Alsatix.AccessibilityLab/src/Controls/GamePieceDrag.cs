using Alsatix.AccessibilityLab.Services;

namespace Alsatix.AccessibilityLab.Controls;

/// Attaches MAUI drag and drop to board cells. Pieces are plain strings,
/// resolved back to figures by the receiving game itself, since only it
/// knows what the string means.
internal sealed class GamePieceDrag
{
    private readonly string _key = "alsatix.piece." + Guid.NewGuid().ToString("N");

    // Set while a drop is being handled; no new drag or drop starts meanwhile.
    private bool _dropping;

    /// Marks this cell draggable. A drag starts only when begin returns true
    /// and no drop is in progress.
    internal void MakeDraggable(View cell, string piece, Func<bool> begin,
        Func<ImageSource?>? image = null)
    {
        var recognizer = new DragGestureRecognizer();
        recognizer.DragStarting += (_, e) =>
        {
            if (_dropping || !begin())
            {
                e.Cancel = true;
                return;
            }

            e.Data.Properties[_key] = piece;
            if (image?.Invoke() is { } preview)
            {
                e.Data.Image = preview;
            }
        };
        cell.GestureRecognizers.Add(recognizer);
    }

    /// Makes this cell a drop target for a piece string accepted by
    /// legal. A drop onto an illegal cell is ignored rather than
    /// surfacing the user's own mistake as an error.
    internal void MakeDropTarget(View cell, Func<string, bool> legal,
        Func<string, Task> drop)
    {
        var recognizer = new DropGestureRecognizer();
        recognizer.DragOver += (_, e) =>
            e.AcceptedOperation = !_dropping && e.Data.Properties.TryGetValue(_key, out var value)
                && value is string piece && legal(piece)
                    ? DataPackageOperation.Copy : DataPackageOperation.None;
        recognizer.Drop += async (_, e) =>
        {
            e.Handled = true;
            if (_dropping || !e.Data.Properties.TryGetValue(_key, out var value)
                || value is not string piece || !legal(piece))
            {
                return;
            }

            _dropping = true;
            try
            {
                await drop(piece);
            }
            catch (Exception failure)
            {
                AppFaultLog.Record(Alsatix.Localization.L.TabAccessibilityLab, failure);
            }
            finally
            {
                _dropping = false;
            }
        };
        cell.GestureRecognizers.Add(recognizer);
    }
}
