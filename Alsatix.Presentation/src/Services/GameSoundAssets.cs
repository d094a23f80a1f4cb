/*
 * Maps each GameSound value to an asset file name and extension. Three sounds have fixed names.
 * Every other name is rewritten by its prefix into lower-case, underscore-separated form.
 */
namespace Alsatix.Presentation.Services;

public static class GameSoundAssets
{
    private static readonly string[] Prefixes = ["Capture", "Play", "Draw", "Pass", "Attack", "Touch", "Start", "End", "Win", "Flip", "Reveal", "Tick", "Statue"];

    public static string Name(GameSound sound)
    {
        if (sound == GameSound.RocketLaunch)
        {
            return "rocket_launch";
        }
        if (sound == GameSound.RocketBurst)
        {
            return "rocket_burst";
        }
        if (sound == GameSound.ChatMessage)
        {
            return "chat_message";
        }
        var name = sound.ToString();
        if (name.StartsWith("NinetyNine", StringComparison.Ordinal))
        {
            return "ninety_nine_" + name[10..].ToLowerInvariant();
        }
        foreach (var prefix in new[] { "MilleBornes", "TwentyFifty" })
        {
            if (name.StartsWith(prefix, StringComparison.Ordinal))
            {
                // Each capital after the prefix gains an underscore, so a name MilleBornesCardPlay
                // would give millebornes_card_play.
                return prefix.ToLowerInvariant() + string.Concat(name[prefix.Length..].Select(c => char.IsUpper(c) ? "_" + char.ToLowerInvariant(c) : c.ToString()));
            }
        }
        // The first listed prefix that the name strictly starts with wins, so a bare Play falls
        // through to audio_play, while PlayCard gives play_card.
        var match = Prefixes.FirstOrDefault(p => name.StartsWith(p, StringComparison.Ordinal) && name.Length > p.Length);
        return match is null ? "audio_" + name.ToLowerInvariant() : match.ToLowerInvariant() + "_" + name[match.Length..].ToLowerInvariant();
    }

    public static string Extension(GameSound sound, bool android) =>
        sound == GameSound.ChatMessage ? ".caf" : android ? ".m4a" : ".wav";
}
