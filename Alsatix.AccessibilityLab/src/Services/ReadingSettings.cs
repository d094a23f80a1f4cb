/*
 * Stores reading options in device preferences and mirrors them into static flags on TableSpeech
 * and GameNumberSpeech, which the getters read back. Load copies the stored values into those
 * flags, defaulting each to false, and points the TableVoicePreferences listen delegates at the
 * preference store. Each setter writes the preference first and then the flag, so both agree once
 * Load has run. Before Load, getters report whatever the flags already held.
 */
using Microsoft.Maui.Storage;
using Alsatix.Presentation.Services;
using Alsatix.Presentation.ViewModels;

namespace Alsatix.AccessibilityLab.Services;

public static class ReadingSettings
{
    private const string _dominoKey = "speech.domino.persian"; private const string _diceKey = "speech.dice.persian";
    private const string _playerColoursKey = "speech.players.colours";
    private const string _tableVoiceKey = "table.voice.listen";
    private const string _botMessagesKey = "speech.bot.messages";

    public static bool PlayerColours
    {
        get => TableSpeech.PreferPlayerColours;
        set
        {
            Preferences.Default.Set(_playerColoursKey, value);
            TableSpeech.PreferPlayerColours = value;
        }
    }
    public static bool PersianDomino
    {
        get => GameNumberSpeech.PersianDomino;
        set { Preferences.Default.Set(_dominoKey, value);
            GameNumberSpeech.PersianDomino = value; }
    }

    /// <summary>Read die faces in Persian even though the boards
    /// stay printed in Latin digits.</summary>
    public static bool PersianDice
    {
        get => GameNumberSpeech.PersianDice;
        set { Preferences.Default.Set(_diceKey, value);
            GameNumberSpeech.PersianDice = value; }
    }

    /// <summary>The bot-messages switch of Settings.</summary>
    public static bool BotMessages
    {
        // No mirrored flag here: every read goes straight to preferences, and it yields true until
        // the switch is first set.
        get => Preferences.Default.Get(_botMessagesKey, true);
        set => Preferences.Default.Set(_botMessagesKey, value);
    }

    public static void Load()
    {
        TableSpeech.PreferPlayerColours = Preferences.Default.Get(_playerColoursKey, false);
        GameNumberSpeech.PersianDomino = Preferences.Default.Get(_dominoKey, false);
        GameNumberSpeech.PersianDice = Preferences.Default.Get(_diceKey, false);
        // Delegates rather than a copied value, so each read or write of the listen option hits
        // preferences directly, defaulting to true.
        TableVoicePreferences.ReadListen = () =>
            Preferences.Default.Get(_tableVoiceKey, true);
        TableVoicePreferences.WriteListen = value =>
            Preferences.Default.Set(_tableVoiceKey, value);
    }
}
