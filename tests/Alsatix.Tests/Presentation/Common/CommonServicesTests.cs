using Alsatix.Localization;
using Alsatix.Presentation.Services;

namespace Alsatix.Tests.Presentation.Common;

// The shared rules the game pages lean on: keyboard shortcuts, spoken lists, the announcement queue and sound banks.
public class CommonServicesTests
{
    [Theory]
    [InlineData(9, GameKeyModifiers.Control, false, false, GameKeyboardCommand.NextTab)]
    [InlineData(9, GameKeyModifiers.ControlShift, false, false, GameKeyboardCommand.PreviousTab)]
    [InlineData(37, GameKeyModifiers.Alt, false, false, GameKeyboardCommand.Back)]
    [InlineData(37, GameKeyModifiers.Alt, true, false, GameKeyboardCommand.None)]
    [InlineData(0x45, GameKeyModifiers.None, true, false, GameKeyboardCommand.None)]
    [InlineData(0x41, GameKeyModifiers.None, false, true, GameKeyboardCommand.Turn)]
    [InlineData(0x41, GameKeyModifiers.None, false, false, GameKeyboardCommand.None)]
    [InlineData(0x41, GameKeyModifiers.ScreenReader, false, true, GameKeyboardCommand.None)]
    public void Shortcuts_resolve_by_modifiers_editing_and_table(int key, GameKeyModifiers modifiers, bool editing, bool table, GameKeyboardCommand expected)
        => Assert.Equal(expected, GameKeyboardPolicy.Resolve(key, modifiers, editing, false, table));

    [Fact]
    public void Alt_zero_picks_the_tenth_message_and_squares_accept_arabic_digits()
    {
        Assert.Equal(10, GameKeyboardPolicy.MessageNumber(0x30, GameKeyModifiers.Alt, false));
        Assert.Equal("e4", GameKeyboardPolicy.ChessCoordinate(" E\u0664 "));
        Assert.Null(GameKeyboardPolicy.ChessCoordinate("i4"));
    }

    [Fact]
    public void Spoken_list_drops_blanks_and_joins_the_last_name_with_and()
    {
        Assert.Equal("", SpokenList.Join(["", " "]));
        Assert.Equal("Sara", SpokenList.Join(["", "Sara"]));
        Assert.Equal(L.Jackaroo_And("Sara" + L.Common_ListSeparator + "Omar", "Laila"), SpokenList.Join(["Sara", " ", "Omar", "Laila"]));
    }

    [Fact]
    public void Announcements_read_priority_first_then_in_order_and_clear_drops_the_rest()
    {
        var spoken = new List<string>();
        var settle = new TaskCompletionSource();
        var first = true;
        var queue = new LiveAnnouncementQueue(spoken.Add, (_, _) =>
        {
            if (!first) return Task.CompletedTask;
            first = false;
            return settle.Task;
        }, TimeSpan.FromSeconds(1));
        queue.Enqueue("one");
        queue.Enqueue("two");
        queue.Enqueue("urgent", priority: true);
        settle.SetResult();
        SpinWait.SpinUntil(() => spoken.Count == 3, TimeSpan.FromSeconds(5));
        Assert.Equal(new[] { "urgent", "one", "two" }, spoken);

        var held = new TaskCompletionSource();
        var later = new LiveAnnouncementQueue(spoken.Add, (_, token) => held.Task.WaitAsync(token), TimeSpan.FromSeconds(1));
        later.Enqueue("stale");
        later.Clear();
        held.SetResult();
        Assert.Equal(3, spoken.Count);
    }

    [Fact]
    public void Extra_game_bank_holds_the_farkle_splendor_and_ninety_nine_cues_the_plans_play()
    {
        Assert.Contains(GameSound.FarkleBust, AdditionalGameSoundPlan.Bank);
        Assert.Contains(GameSound.NinetyNineLoseTwo, AdditionalGameSoundPlan.Bank);
        Assert.Contains(GameSound.SplendorGem3, AdditionalGameSoundPlan.Bank);
    }

    [Fact]
    public void Chess_rules_are_named_chess()
    {
        Assert.Equal(L.Games_Chess, GameDisplayName.ForRules(Alsatix.Contracts.OnlineChessRules.Version));
        Assert.Equal("chess", GameDisplayName.KeyForRules(Alsatix.Contracts.OnlineChessRules.Version));
    }

    [Theory]
    [InlineData(GameSound.NinetyNineReverse, "ninety_nine_reverse")]
    [InlineData(GameSound.MilleBornesDrive25A, "millebornes_drive25_a")]
    [InlineData(GameSound.ChatMessage, "chat_message")]
    [InlineData(GameSound.Dice, "audio_dice")]
    public void Sound_asset_names_follow_the_sound_id(GameSound sound, string expected)
        => Assert.Equal(expected, GameSoundAssets.Name(sound));
}
