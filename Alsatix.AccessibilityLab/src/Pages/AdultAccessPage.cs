/*
 * Gates the app behind a self-declared birth date. When the page appears, it reads a stored value
 * from SecureStorage. If BirthDateInput.TryRestore accepts that value, the window's page is
 * replaced with LabShell; otherwise the user picks day, month and year from three wheels. Every
 * wheel change goes through ValidateAndSync, which feeds the pick into the shared
 * BirthDateSelection, resizes the day list to its DayCount and reselects the day. Continue runs
 * AttemptAsync, which reads the selection, writes it under BirthKey and switches to LabShell,
 * while _busy and UpdateState keep the storage calls from overlapping.
 */
using Alsatix.AccessibilityLab.Controls;
using Alsatix.AccessibilityLab.Services;
using Alsatix.AccessibilityLab.Resources;
using Alsatix.Localization;
using Alsatix.Presentation.Services;
using L = Alsatix.Localization.L;

namespace Alsatix.AccessibilityLab.Pages;

// Shown before any content: asks for a voluntary, self-declared birth date
// and opens the shell once a valid date has been stored.
public sealed class AdultAccessPage : ContentPage
{
    /// <summary>
    /// Used for both the read in OnAppearing and the write in AttemptAsync, so changing it means
    /// dates stored under the old key are no longer found.
    /// </summary>
    public const string BirthKey = "ryvo.age-declaration.v1";
    readonly BirthDateWheel _day, _month, _year;
    readonly BirthDateSelection _selection = new();
    /// <summary>
    /// Numeric years at the same indices as the year wheel's display strings, so ValidateAndSync
    /// can map a selected index back to a year.
    /// </summary>
    readonly int[] _years;
    /// <summary>
    /// Set while ValidateAndSync changes the day wheel's ItemsSource and SelectedIndex; the
    /// SelectedIndexChanged events this raises re-enter ValidateAndSync and return at once.
    /// </summary>
    bool _updating;
    readonly Label _status = GameStyle.Label(strings.BirthDateHelper, 15, GameStyle.Muted);
    readonly Button _continue;
    /// <summary>
    /// True while a SecureStorage read or write is pending; OnAppearing and AttemptAsync return
    /// early while it is set.
    /// </summary>
    bool _busy;

    /// <summary>
    /// Taken from UTC, so near midnight it can differ by one day from the device's local date.
    /// </summary>
    static DateOnly Today => DateOnly.FromDateTime(DateTime.UtcNow);

    protected override bool OnBackButtonPressed()
        => GameExitSession.Request(this);

    public AdultAccessPage()
    {
        Title = L.Onboarding_Title;
        FlowDirection = LanguageSettings.Direction;
        _status.IsVisible = false;
        _continue = GameStyle.Button(L.Common_Continue, strings.Continue, OnContinueClicked);
        // Day/Month/Year in any language (as normal date entry).
        _day = new BirthDateWheel(L.Onboarding_BirthDate_Day, strings.BirthDay);
        _month = new BirthDateWheel(L.Onboarding_BirthDate_Month, strings.BirthMonth);
        _year = new BirthDateWheel(L.Onboarding_BirthDate_Year, strings.BirthYear);
        // Starts at 31 entries; after each change, ValidateAndSync rebuilds the list whenever its
        // count differs from the selection's DayCount.
        _day.ItemsSource = Days(31);
        _month.ItemsSource = BirthDateSelection.MonthNames(UiText.Culture);
        _years = BirthDateSelection.Years(Today);
        // These are formatted with strings.YearFormat for display only, while _years keeps the
        // numeric values.
        _year.ItemsSource = _years.Select(year => year.ToString(strings.YearFormat, UiText.Culture)).ToArray();
        _day.SelectedIndexChanged += (_, _) => ValidateAndSync(_day);
        _month.SelectedIndexChanged += (_, _) => ValidateAndSync(_month);
        _year.SelectedIndexChanged += (_, _) => ValidateAndSync(_year);

        // Fixed-width columns are too rigid for large text or narrow portrait
        // screens; restack the same selectors vertically.
        var fields = new Grid
        {
            ColumnSpacing = 6,
            ColumnDefinitions =
            {
                new ColumnDefinition(new GridLength(0.85, GridUnitType.Star)),
                new ColumnDefinition(new GridLength(1.4, GridUnitType.Star)),
                new ColumnDefinition(GridLength.Star)
            }
        };
        // Null until the first event with a positive width, so that event always lays out. Later
        // events relayout only when crossing 260: widths 300 then 280 lay out columns once, and a
        // drop to 250 restacks.
        bool? stacked = null;
        fields.Add(Field(L.Onboarding_BirthDate_Day, _day), 0, 0);
        fields.Add(Field(L.Onboarding_BirthDate_Month, _month), 1, 0);
        fields.Add(Field(L.Onboarding_BirthDate_Year, _year), 2, 0);
        fields.SizeChanged += (_, _) =>
        {
            // A zero or negative width is skipped, since it carries no usable size to decide a
            // layout from.
            if (fields.Width <= 0)
                return;
            bool narrow = fields.Width < 260;
            if (stacked == narrow)
                return;
            stacked = narrow;
            fields.ColumnDefinitions.Clear();
            fields.RowDefinitions.Clear();
            if (narrow)
            {
                fields.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
                for (int row = 0; row < 3; row++)
                    fields.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
            }
            else
            {
                fields.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(0.85, GridUnitType.Star)));
                fields.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(1.4, GridUnitType.Star)));
                fields.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
                fields.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
            }
            fields.RowSpacing = narrow ? 12 : 0;
            // Children were added as day, month, year, so index i puts each in column i, or in row
            // i when stacked.
            for (int i = 0; i < fields.Children.Count; i++)
            {
                fields.SetColumn(fields.Children[i], narrow ? 0 : i);
                fields.SetRow(fields.Children[i], narrow ? i : 0);
            }
        };

        var form = new VerticalStackLayout { Spacing = 16 };
        form.Add(GameStyle.SectionTitle(L.Onboarding_BirthDate_Title));
        form.Add(GameStyle.Label(L.Onboarding_BirthDate_WheelInstruction, 15, GameStyle.Muted));
        form.Add(fields);
        form.Add(_status);
        form.Add(_continue);

        Content = new ScrollView
        {
            Content = new VerticalStackLayout
            {
                Padding = 16,
                Spacing = 24,
                MaximumWidthRequest = 560,
                HorizontalOptions = LayoutOptions.Fill,
                Children =
                {
                    GameStyle.Title(L.Onboarding_Welcome),
                    GameStyle.Label(L.Onboarding_Introduction),
                    GameStyle.Surface(form),
                    GameStyle.Label(L.Onboarding_Declaration, 15, GameStyle.Muted),
                    GameStyle.Label(L.Onboarding_StorageNotice, 15, GameStyle.Muted),
                    GameStyle.Button(
                        L.Onboarding_Privacy,
                        strings.Privacy,
                        async () => await Browser.Default.OpenAsync(Endpoints.PrivacyUrl),
                        secondary: true)
                }
            }
        };
    }

    // A valid stored birth date skips this screen; otherwise focus moves to
    // the first selector.
    protected override async void OnAppearing()
    {
        base.OnAppearing();
        if (_busy)
            return;
        // Locks the wheels and button during the read so AttemptAsync cannot write at the same
        // time.
        UpdateState(true);
        string? stored;
        try
        {
            stored = await SecureStorage.Default.GetAsync(BirthKey);
        }
        catch
        {
            // The read failure is shown, and the finally block still re-enables the controls, so
            // the user can enter a date by hand.
            ShowError(L.Onboarding_ReadFailed);
            return;
        }
        finally
        {
            UpdateState(false);
        }
        // The page may have been replaced while the read was awaited, so the swap happens only if
        // this page is still current.
        if (BirthDateInput.TryRestore(stored, Today, out _) && Window is { } window && window.Page == this)
        {
            window.Page = new LabShell();
            return;
        }
        if (Window?.Page == this)
            ScreenReaderFocus.EnsureFocus(_day, 350);
    }

    /// <summary>
    /// Async void event handler; AttemptAsync catches storage failures itself and shows them
    /// through ShowError.
    /// </summary>
    async void OnContinueClicked()
        => await AttemptAsync();

    async Task AttemptAsync()
    {
        // One attempt at a time: rapid taps must never start two concurrent
        // secure-storage writes. A tap while busy is ignored (the continue
        // button itself is also disabled by UpdateState) — not an error.
        if (_busy || Window is not { } window || window.Page != this)
            return;
        // The error text from TryRead is displayed exactly as returned.
        if (!_selection.TryRead(Today, out var result, out string error))
        {
            ShowError(error);
            return;
        }

        // Busy across the write too: a second tap while it is still in flight
        // must not start another write.
        UpdateState(true);
        try
        {
            // Age checks are self-declaration, not a server/legal age-verification
            // system.
            await SecureStorage.Default.SetAsync(BirthKey, BirthDateInput.Store(result));
        }
        catch
        {
            ShowError(L.Onboarding_SaveFailed);
            return;
        }
        finally
        {
            UpdateState(false);
        }
        // Checked again because the window's page may have changed while the write was awaited.
        if (window.Page == this)
            window.Page = new LabShell();
    }

    void UpdateState(bool busy)
    {
        _busy = busy;
        _continue.IsEnabled = !busy;
        // The chained assignment enables or disables all three wheels together.
        _month.IsEnabled = _day.IsEnabled = _year.IsEnabled = !busy;
    }

    void ShowError(string text)
    {
        // No text is set or announced once another page has replaced this one.
        if (Window?.Page != this)
            return;
        _status.Text = text;
        _status.IsVisible = true;
        // Explicit: setting a visible Label's text sometimes not verbalized.
        SemanticScreenReader.Default.Announce(text);
    }

    /// <summary>
    /// Wheel index i stands for day i + 1; for example, Days(28) yields the strings for 1 through
    /// 28.
    /// </summary>
    static string[] Days(int days) => Enumerable.Range(1, days).Select(day => day.ToString(UiText.Culture)).ToArray();

    void ValidateAndSync(BirthDateWheel? firstChanged)
    {
        if (_updating)
            return;
        _updating = true;
        bool reset = false;
        try
        {
            _status.Text = strings.BirthDateHelper;
            _status.IsVisible = false;
            // Index -1 means nothing is selected and is passed on as null; other indices become
            // 1-based day and month numbers.
            if (firstChanged == _day) _selection.SelectDay(_day.SelectedIndex >= 0 ? _day.SelectedIndex + 1 : null);
            else if (firstChanged == _month) reset = _selection.SelectMonth(_month.SelectedIndex >= 0 ? _month.SelectedIndex + 1 : null);
            else reset = _selection.SelectYear(_year.SelectedIndex >= 0 ? _years[_year.SelectedIndex] : null);
            // Because the day list may be rebuilt, the selection is reapplied on the next line. A
            // null Day gives 0 - 1 = -1, which clears the wheel.
            if (_day.Items.Count != _selection.DayCount)
                _day.ItemsSource = Days(_selection.DayCount);
            _day.SelectedIndex = _selection.Day.GetValueOrDefault() - 1;
        }
        finally
        {
            _updating = false;
        }
        // Shown after _updating is released; the reset flag comes from SelectMonth or SelectYear,
        // never from SelectDay.
        if (reset)
            ShowError(L.Onboarding_BirthDate_DayReset);
    }

    static View Field(string label, BirthDateWheel wheel)
    {
        var caption = GameStyle.Label(label, 15, bold: true);
        caption.HorizontalTextAlignment = TextAlignment.Center;
        // The same label string is also passed to the wheel's constructor, and this visible
        // caption is left out of the accessibility tree.
        AutomationProperties.SetIsInAccessibleTree(caption, false);
        return new VerticalStackLayout
        {
            Spacing = 6,
            Children = { caption, wheel }
        };
    }
}
