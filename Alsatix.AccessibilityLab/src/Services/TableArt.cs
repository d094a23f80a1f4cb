/*
 * Loads the backgammon board, checker and dice sheet images from app package files in the
 * background, then publishes them on the main thread. Load and LoadDice each start their work once
 * and return that same task on later calls. LoadBitmap buffers each file in memory and decodes it
 * on a worker thread. Dice loading first installs the rest sheet and registers DicePhoto with
 * DiceArt, raising Loaded, and then fills in the six throw sheets one at a time. Errors are
 * written to the fault log, and images that did not load stay null.
 */
using Alsatix.AccessibilityLab.Controls;
using IImage = Microsoft.Maui.Graphics.IImage;

namespace Alsatix.AccessibilityLab.Services;

internal static class TableArt
{
    private static readonly IImage[] DiceThrows = new IImage[6];
    private static Task? _backgammon, _dice;
    private static IImage? _diceRest;

    public static IImage? BackgammonBoard { get; private set; }
    public static IImage? BackgammonBoardTall { get; private set; }
    public static IImage? WhiteChecker { get; private set; }
    public static IImage? BlackChecker { get; private set; }

    public static event Action? Loaded;

    /// <summary>
    /// Once the task exists it is never replaced, so a failed load is not retried by later calls.
    /// </summary>
    public static Task Load() => _backgammon ??= LoadBackgammon();
    public static Task LoadDice() => _dice ??= LoadDiceReel();

    private static async Task LoadDiceReel()
    {
        try
        {
            var rest = await LoadBitmap(AnimationNames.DiceReelRest, ImageFormat.Png);
            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                _diceRest = rest;
                DiceArt.Photographs = DicePhoto;
                Loaded?.Invoke();
            });

            for (var i = 0; i < 6; i++)
            {
                // The per-iteration copy gives each main-thread lambda its own index instead of
                // the shared loop variable.
                var index = i;
                var sheet = await LoadBitmap(AnimationNames.DiceReelThrow(index + 1), ImageFormat.Png);
                await MainThread.InvokeOnMainThreadAsync(() => DiceThrows[index] = sheet);
            }
        }
        catch (Exception ex) { AppFaultLog.Record("image.art", ex); }
    }

    /// <summary>
    /// Value must be 1 to 6 because it indexes DiceThrows. Step 13 gives 1 and 2 on the 6-by-4
    /// throw sheet. The rest sheet is used for a negative step or a throw sheet that is not loaded
    /// yet. Value 5 there gives 0 and 1 on the 4-by-2 sheet.
    /// </summary>
    private static DicePhotograph? DicePhoto(int value, int step)
    {
        if (step >= 0 && DiceThrows[value - 1] is { } sheet)
            return new DicePhotograph(sheet, step % 6, step / 6, 6, 4);
        return _diceRest is { } rest ? new DicePhotograph(rest, (value - 1) % 4, (value - 1) / 4, 4, 2) : null;
    }

    private static async Task LoadBackgammon()
    {
        try
        {
            var board = await LoadBitmap(AnimationNames.BackgammonBoard, ImageFormat.Jpeg);
            var tall = await LoadBitmap(AnimationNames.BackgammonBoardTall, ImageFormat.Jpeg);
            var white = await LoadBitmap(AnimationNames.WhiteChecker, ImageFormat.Png);
            var black = await LoadBitmap(AnimationNames.BlackChecker, ImageFormat.Png);
            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                BackgammonBoard = board;
                BackgammonBoardTall = tall;
                WhiteChecker = white;
                BlackChecker = black;
                Loaded?.Invoke();
            });
        }
        catch (Exception ex) { AppFaultLog.Record("image.art", ex); }
    }

    private static async Task<IImage> LoadBitmap(string path, ImageFormat format)
    {
        await using var stream = await FileSystem.OpenAppPackageFileAsync(path);
        var buffer = new MemoryStream();
        await stream.CopyToAsync(buffer);
        // CopyToAsync leaves the position at the end, so it is rewound before decoding.
        buffer.Position = 0;
        return await Task.Run(() => Microsoft.Maui.Graphics.Platform.PlatformImage.FromStream(buffer, format));
    }
}
