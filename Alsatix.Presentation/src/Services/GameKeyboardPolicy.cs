/*
 * Maps key codes and modifier flags to app commands, and separately reads Alt+digit message picks
 * and typed chess squares. Resolve is one ordered chain of checks in which the first match
 * returns, so a key's meaning depends on where its check sits. Global keys come first, then keys
 * that apply only outside a text field, then those that apply only at a game table. Both Resolve
 * and MessageNumber give nothing while blocked.
 */
namespace Alsatix.Presentation.Services;

public static class GameKeyboardPolicy
{
    public static GameKeyboardCommand Resolve(
        int key, GameKeyModifiers modifiers, bool editing, bool blocked, bool table, bool tableLetters = false)
    {
        // Checked before everything else, so even Escape yields nothing while blocked or while the
        // Windows or ScreenReader flag is set in any combination.
        if (blocked || (modifiers & (GameKeyModifiers.Windows | GameKeyModifiers.ScreenReader)) != 0)
        {
            return GameKeyboardCommand.None;
        }

        // Alt+Left goes back, as it does in a browser, unless a field is
        // being edited.
        if (!editing && key is 37 && modifiers == GameKeyModifiers.Alt)
        {
            return GameKeyboardCommand.Back;
        }

        // Every other Alt combination, including the Alt+digit picks read by MessageNumber, yields
        // None here, so the two methods never claim the same key.
        if ((modifiers & GameKeyModifiers.Alt) is not 0)
        {
            return GameKeyboardCommand.None;
        }

        if (modifiers is GameKeyModifiers.None && key is 27)
        {
            return GameKeyboardCommand.Cancel;
        }

        if (modifiers is GameKeyModifiers.None && key is 112)
        {
            return GameKeyboardCommand.Help;
        }

        if (modifiers is GameKeyModifiers.None && key is 113)
        {
            return GameKeyboardCommand.Ping;
        }

        // F6 and Shift+F6 move between regions.
        if (key is 117 && modifiers is GameKeyModifiers.None or GameKeyModifiers.Shift)
        {
            return modifiers is GameKeyModifiers.Shift
                ? GameKeyboardCommand.PreviousRegion
                : GameKeyboardCommand.NextRegion;
        }
        if (key is 9 && modifiers is GameKeyModifiers.Control or GameKeyModifiers.ControlShift)
        {
            return modifiers is GameKeyModifiers.ControlShift
                ? GameKeyboardCommand.PreviousTab
                : GameKeyboardCommand.NextTab;
        }

        // Ctrl+1 to Ctrl+4 pick the four main tabs, Ctrl+F gives Search and Ctrl+M gives
        // Microphone, and all of these work even while editing. The match is on Control alone, so
        // Ctrl+Shift+1 falls through. Other Ctrl keys also fall through, which leaves Ctrl+Home,
        // Ctrl+End and Ctrl+G to later checks.
        if (modifiers is GameKeyModifiers.Control)
        {
            GameKeyboardCommand tabCommand = key switch
            {
                0x31 => GameKeyboardCommand.GamesTab,
                0x32 => GameKeyboardCommand.FriendsTab,
                0x33 => GameKeyboardCommand.CouncilsTab,
                0x34 => GameKeyboardCommand.ProfileTab,
                0x46 => GameKeyboardCommand.Search,
                0x4D => GameKeyboardCommand.Microphone,
                _ => GameKeyboardCommand.None,
            };

            if (tabCommand is not GameKeyboardCommand.None)
            {
                return tabCommand;
            }
        }

        // The rest are not handled while a text box is being edited.
        if (editing)
        {
            return GameKeyboardCommand.None;
        }

        if (key is 0x45 && modifiers is GameKeyModifiers.None)
        {
            return GameKeyboardCommand.Writing;
        }

    if (key is 0x0D && modifiers is GameKeyModifiers.Shift)
        {
            return GameKeyboardCommand.Actions;
        }

        // Ctrl+Home and Ctrl+End move to the page start and end, while plain Home and End below
        // pick the first and last item. 0x24 and 0x23 are the same codes as 36 and 35.
        if (modifiers is GameKeyModifiers.Control && key is 35 or 36)
        {
            return key is 36 ? GameKeyboardCommand.PageStart : GameKeyboardCommand.PageEnd;
        }

        if (modifiers is GameKeyModifiers.None && key is 33 or 34)
        {
            return key is 33 ? GameKeyboardCommand.PageUp : GameKeyboardCommand.PageDown;
        }

        if (modifiers is GameKeyModifiers.None)
        {
            GameKeyboardCommand jumpCommand = key switch
            {
                0x24 => GameKeyboardCommand.FirstItem,
                0x23 => GameKeyboardCommand.LastItem,
                _ => GameKeyboardCommand.None,
            };

            if (jumpCommand is not GameKeyboardCommand.None)
            {
                return jumpCommand;
            }
        }

        // Everything past here needs a game table. Ctrl+F was already taken as Search, so at a
        // table Ctrl+G is the only Ctrl key left.
        if (!table)
        {
            return GameKeyboardCommand.None;
        }

        if (modifiers is GameKeyModifiers.Control)
        {
            return key is 0x47 ? GameKeyboardCommand.GoToSquare : GameKeyboardCommand.None;
        }

        if (modifiers is not GameKeyModifiers.None)
        {
            return GameKeyboardCommand.None;
        }

        // A and S work at any table. D, F and J need tableLetters, and without it they return
        // None.
        return key switch
        {
            0x41 => GameKeyboardCommand.Turn,
            0x53 => GameKeyboardCommand.Summary,
            0x44 when tableLetters => GameKeyboardCommand.TurnAction,
            0x46 when tableLetters => GameKeyboardCommand.Players,
            0x4A when tableLetters => GameKeyboardCommand.PlayingArea,
            _ => GameKeyboardCommand.None,
        };
    }

    // Alt+1..Alt+9 pick messages one to nine and Alt+0 the tenth. Zero when
    // nothing was picked.
    public static int MessageNumber(int key, GameKeyModifiers modifiers, bool blocked) =>
        blocked || modifiers is not GameKeyModifiers.Alt
            ? 0
            : key switch
            {
                >= 0x31 and <= 0x39 => key - 0x30,
                0x30 => 10,
                _ => 0,
            };

    // A square the player typed: a..h and 1..8.
    public static string? ChessCoordinate(string? text)
    {
        // Trimming lets " e4 " through and lowering lets "E4" through. A null text leaves value
        // null, which fails the length test before value[0] is read.
        string? value = text?.Trim().ToLowerInvariant();

        if (value?.Length is not 2 || value[0] is < 'a' or > 'h')
        {
            return null;
        }

        // The rank may be typed with Western, Arabic-Indic or Persian digits.
        char rank = value[1] is >= '\u06F1' and <= '\u06F8'
            ? (char)('1' + value[1] - '\u06F1')
            : value[1] is >= '\u0661' and <= '\u0668'
                ? (char)('1' + value[1] - '\u0661')
                : value[1];

        // The rank has already been turned into a Western digit, so a result is always a letter
        // a..h followed by 1..8. For example, "e" with Arabic-Indic four (U+0664) gives '1' + 3,
        // which is "e4". Zero in either script is not mapped and fails here.
        return rank is < '1' or > '8' ? null : string.Concat(value[0], rank);
    }
}
