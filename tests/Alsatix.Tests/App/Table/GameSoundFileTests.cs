using Alsatix.Presentation.Services;

namespace Alsatix.Tests.App.Table;

public class GameSoundFileTests
{
    // An effect's package file is its name followed by its extension, which carries the one dot;
    // a sound whose whole name is a naming prefix (Capture, Win) is named like every other sound.
    [Theory]
    [InlineData(GameSound.Capture, false, "audio_capture.wav")]
    [InlineData(GameSound.Win, true, "audio_win.m4a")]
    [InlineData(GameSound.ChatMessage, false, "chat_message.caf")]
    public void EffectFileNameHasOneDot(GameSound sound, bool android, string file)
        => Assert.Equal(file, GameSoundAssets.Name(sound) + GameSoundAssets.Extension(sound, android));
}
