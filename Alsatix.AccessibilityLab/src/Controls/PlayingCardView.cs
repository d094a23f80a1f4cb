/*
 * Renders one Ninety-Nine card as a fixed-ratio tappable tile. A white Button takes the tap and
 * shows the border, an SVG face image sits over it in the same grid row without taking input, and
 * a status label sits in a second row unless the card is compact. SetCardWidth rescales the tile
 * and SetSelected restyles it.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;
using Alsatix.Contracts;

namespace Alsatix.AccessibilityLab.Controls;

public sealed class PlayingCardView : Grid
{
    private readonly Label _selection;
    private readonly bool _compact;
    public Button Button { get; }

    public PlayingCardView(NinetyNineCardView card,Action select,string idPrefix="ninety-nine-card-",bool compact=false)
    {
        _compact=compact;
        WidthRequest=108;
        RowDefinitions.Add(new RowDefinition(GridLength.Auto));
        RowDefinitions.Add(new RowDefinition(GridLength.Auto));
        FlowDirection=FlowDirection.LeftToRight;
        Button=GameStyle.Button("",idPrefix+card.Id,select,true);
        Button.HeightRequest=156;Button.Padding=0;Button.CornerRadius=10;
        // Compact cards clear the button's minimum size so SetCardWidth can shrink them below it.
        if(compact)Button.MinimumHeightRequest=Button.MinimumWidthRequest=0;
        // The background is white in both light and dark theme, so the card face never follows the
        // theme.
        Button.SetAppThemeColor(VisualElement.BackgroundColorProperty,Colors.White,Colors.White);
        Add(Button);
        // The face path is built from the lowercased suit and the rank; the image ignores input so
        // taps reach the Button underneath.
        var image=new Image{Source=$"{GameAssets.CardBackBase(GameKind.NinetyNine)}/{card.Suit.ToLowerInvariant()}/rank-{card.Rank}.svg",Aspect=Aspect.AspectFit,Margin=6,HeightRequest=144,InputTransparent=true};
        Microsoft.Maui.Controls.AutomationProperties.SetIsInAccessibleTree(image,false);
        Add(image);
        _selection=GameStyle.Label(Alsatix.Localization.L.PlayingCard_NotSelected,14,GameStyle.OnFelt,true);
        _selection.HorizontalTextAlignment=TextAlignment.Center;_selection.MinimumHeightRequest=24;_selection.InputTransparent=true;
        Microsoft.Maui.Controls.AutomationProperties.SetIsInAccessibleTree(_selection,false);
        // Compact cards never add the label to the grid, yet SetSelected still updates its text.
        if(compact){_selection.IsVisible=false;return;}
        this.Add(_selection,0,1);
    }

    public void SetCardWidth(double width, double minimum = 72, double maximum = 108)
    {
        // Widths are clamped first, and changes of less than half a unit are then skipped.
        width = Math.Clamp(width, minimum, maximum);
        if (Math.Abs(WidthRequest - width) < 0.5)
            return;
        WidthRequest = width;
        // Heights keep the 108-wide design ratio: a width of 72 gives a button of 104 and an image
        // of 96.
        Button.HeightRequest = width * 156 / 108;
        if (Children.OfType<Image>().FirstOrDefault() is { } image)
        {
            image.HeightRequest = width * 144 / 108;
            // In compact mode the image margin scales too, so width 72 gives 4, but it never drops
            // below 2.
            if (_compact)
                image.Margin = Math.Max(2, width / 18);
        }
    }

    public void SetSelected(bool selected)
    {
        // Selection thickens the border from 1 to 3 with a darker color and lifts the card 3
        // units.
        Button.BorderWidth=selected?3:1;Button.BorderColor=selected?Color.FromArgb("#7B1C2E"):Color.FromArgb("#777777");
        _selection.Text=selected?Alsatix.Localization.L.PlayingCard_Selected:Alsatix.Localization.L.PlayingCard_NotSelected;
        TranslationY=selected?-3:0;
    }
}
