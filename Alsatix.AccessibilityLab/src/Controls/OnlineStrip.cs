/*
 * Shows a horizontally scrolling row of friend chips, each an avatar ring with a name and status,
 * and keeps them in step with the list passed to Update. Chips are cached per id in _views. Each
 * update removes chips for departed people, creates chips only for new ids, reorders existing ones
 * and refreshes their image, text and status colour. Tapping a chip calls the open callback with
 * that person's id.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Alsatix.Presentation.Services;

namespace Alsatix.AccessibilityLab.Controls;

public sealed class OnlineStrip : ContentView
{
    readonly HorizontalStackLayout _items = new() { Spacing = 12 };
    /// <summary>
    /// Maps each person id to its chip and the child views that Update rewrites on every call.
    /// </summary>
    readonly Dictionary<Guid, (View View, Image Avatar, Label Name, Label State)> _views = [];

    readonly Func<Guid, Task> _open;

    public OnlineStrip(Func<Guid, Task> open)
    {
        _open = open;

        Content = new ScrollView {
            Orientation = ScrollOrientation.Horizontal,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Never,
            Content = _items
        };

        // Hides the whole strip and its chips from assistive technology.
        AutomationProperties.SetExcludedWithChildren(this, true);
    }

    public void Update(IReadOnlyList<(Guid Id, string Name, string Avatar, string State, FriendTone Tone)> people)
    {
        // An empty list hides the strip but still runs the removal below, which drops every cached
        // chip.
        IsVisible = people.Count > 0;

        var keys = people.Select(p => p.Id).ToHashSet();

        // ToArray snapshots the stale keys so that removing them from _views does not disturb the
        // enumeration.
        foreach (var key in _views.Keys.Where(existing => !keys.Contains(existing)).ToArray()) {
            _items.Remove(_views[key].View);
            _views.Remove(key);
        }

        for (var index = 0; index < people.Count; index++) {
            var person = people[index];

            if (!_views.TryGetValue(person.Id, out var item)) {
                var avatar = Pages.GrowthVisual.Art(person.Avatar, 52);

                var ring = new Border {
                    Content = avatar,
                    Padding = 3,
                    WidthRequest = 64,
                    HeightRequest = 64,
                    StrokeThickness = 2.5,
                    HorizontalOptions = LayoutOptions.Center,
                    StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle { CornerRadius = 32 },
                    BackgroundColor = Colors.Transparent
                };

                GameStyle.BindBrush(ring, Border.StrokeProperty, GameStyle.Teal);

                var name = GameStyle.Label(person.Name, 13, GameStyle.Ink, true);
                var state = GameStyle.Label(person.State, 13, GameStyle.Muted);

                foreach (var label in new[] { name, state }) {
                    label.HorizontalTextAlignment = TextAlignment.Center;
                    label.MaxLines = 1;
                    label.LineBreakMode = LineBreakMode.TailTruncation;
                }

                var chip = new VerticalStackLayout {
                    Spacing = 2,
                    WidthRequest = 84,
                    Children = { ring, name, state }
                };

                var id = person.Id;
                var tap = new TapGestureRecognizer();
                tap.Tapped += async (_, _) => await _open(id);
                chip.GestureRecognizers.Add(tap);

                _views[person.Id] = item = (chip, avatar, name, state);
            }

            // Moves a chip only when its slot differs from its place in the list. Min keeps the
            // insert index within the current child count.
            if (_items.Children.IndexOf(item.View) != index) {
                _items.Remove(item.View);
                _items.Insert(Math.Min(index, _items.Count), item.View);
            }

            item.Avatar.Source = (ImageSource)person.Avatar;
            item.Name.Text = person.Name;
            item.State.Text = person.State;

            // A playing status uses the accent colour in the light theme and gold in the dark
            // theme. Every other tone binds to teal.
            if (person.Tone == FriendTone.Playing)
                item.State.SetAppThemeColor(Label.TextColorProperty, Color.FromArgb(GameTheme.AccentHex), GameStyle.Gold);
            else
                GameStyle.BindColor(item.State, Label.TextColorProperty, GameStyle.Teal);
        }
    }
}
