/*
 * Gives a domino button one screen-reader action per distinct pip value, each labelled with the
 * spoken number and calling read with that value; disposal passes to the wrapped helper.
 */
using Alsatix.Presentation.Services;
using Alsatix.Localization;
using Microsoft.Maui.Controls;

namespace Alsatix.AccessibilityLab.Controls;

internal sealed class DominoAccessibilityActions : IDisposable
{
    private readonly PieceAccessibilityActions _actions;

    public DominoAccessibilityActions(Button button, int left, int right, Func<int, bool> read)
    {
        // A double such as 3|3 gets a single action instead of two identical ones.
        var values = left == right ? [left] : new[] { left, right };
        _actions = new(button, values.Select(value => (
            L.DominoChain_ReadNumber(GameNumberSpeech.Domino(value)),
            (Func<bool>)(() => read(value)))).ToArray());
    }

    public void Dispose() => _actions.Dispose();
}
