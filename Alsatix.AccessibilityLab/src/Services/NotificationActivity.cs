/*
 * Tracks whether the window is in the foreground and which match page is on screen, so a
 * notification for that match can be suppressed. Attach ties window lifecycle events to the
 * foreground flag. Pages report themselves through Visible and Leave. Suppressed reads both values
 * under the same lock.
 */
using System;

namespace Alsatix.AccessibilityLab.Services;

internal static class NotificationActivity
{
    private static readonly object Gate = new();
    private static (object Page, Guid OpponentId, string Game, Guid MatchId)? _visible;
    private static bool _foreground;

    internal static void Attach(Microsoft.Maui.Controls.Window window)
    {
        window.Activated += (_, _) => Foreground(true);
        window.Resumed += (_, _) => Foreground(true);
        window.Deactivated += (_, _) => Foreground(false);
        window.Stopped += (_, _) => Foreground(false);
        window.Destroying += (_, _) =>
        {
            lock (Gate)
            {
                _foreground = false;
                _visible = null;
            }
        };
    }

    private static void Foreground(bool foreground)
    {
        lock (Gate)
            _foreground = foreground;
    }

    internal static void Visible(object page, Guid opponent, string game, Guid matchId)
    {
        lock (Gate)
            _visible = (page, opponent, game, matchId);
    }

    internal static void Leave(object page)
    {
        lock (Gate)
        {
            // Clears the entry only if this same page instance is still the visible one, so a late
            // Leave from an older page keeps the newer entry.
            if (_visible?.Page == page)
                _visible = null;
        }
    }

    internal static bool Suppressed(Guid senderId, string game, Guid matchId)
    {
        lock (Gate)
        {
            // Opponent, game and match must all match: a message from the same opponent in another
            // match still notifies, and nothing is suppressed while in the background.
            return _foreground && _visible is (_, var opponent, var visibleGame, var visibleMatch)
                && opponent == senderId && visibleGame == game && visibleMatch == matchId;
        }
    }

    internal static void Mark(Guid senderId, string game, Guid matchId, long sequence)
    {
    }
}
