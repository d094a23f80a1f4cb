/*
 * Builds a tappable card from arbitrary content: the content is wrapped in a rounded surface, and
 * a transparent button is layered on top to take every tap and keyboard focus. Prepare makes the
 * content subtree input-transparent and drops labels and images from the accessibility tree, so
 * the button, described through Describe, is the one element a screen reader announces.
 */
using Microsoft.Maui.Controls.Shapes;
using Alsatix.AccessibilityLab.Pages;
using Alsatix.AccessibilityLab.Services;
namespace Alsatix.AccessibilityLab.Controls;
public sealed class CardButton : Grid
{
    private readonly Microsoft.Maui.Controls.Border _surface;
    private readonly Button _button;
    public CardButton(View content,string id,Action action,double padding=12)
    {
        Prepare(content);
        _surface=GameStyle.Surface(content,padding:padding);
        _surface.StrokeShape=new RoundRectangle{CornerRadius=16};
        Add(_surface);
        // Empty text keeps the visible content on the surface; added after the surface, the button
        // covers it in the grid.
        _button=GameStyle.Button(string.Empty,id,action);
        _button.SetAppThemeColor(VisualElement.BackgroundColorProperty,Colors.Transparent,Colors.Transparent);
        _button.SetAppThemeColor(Button.BorderColorProperty,Colors.Transparent,Colors.Transparent);
        // The 2-wide border stays transparent until focus, when the Focused handler turns it gold.
        _button.BorderWidth=2;_button.Padding=0;_button.CornerRadius=16;
        _button.MinimumHeightRequest=48;
        _button.Focused+=(_,_)=>_button.BorderColor=GameStyle.Gold;
        _button.Unfocused+=(_,_)=>_button.BorderColor=Colors.Transparent;
        Add(_button);
    }
    public void Describe(string text)=>SemanticProperties.SetDescription(_button,text);
    public void SetEnabled(bool enabled){_button.IsEnabled=enabled;_surface.Opacity=enabled?1:.6;}
    public void SetHighlighted(bool highlighted){if(highlighted){ _surface.Stroke=new SolidColorBrush(GameStyle.Gold);_surface.StrokeThickness=2;}else{_surface.StrokeThickness=1;GameStyle.BindBrush(_surface,Microsoft.Maui.Controls.Border.StrokeProperty,GameStyle.Line);}}
    /// <summary>
    /// Recurses through visual children, so nested labels, images and controls inside the content
    /// are all made inert.
    /// </summary>
    internal static void Prepare(Element element)
    {
        if(element is Label or Image)AutomationProperties.SetIsInAccessibleTree(element,false);
        if(element is VisualElement visual)visual.InputTransparent=true;
        foreach(Element child in ((IVisualTreeElement)element).GetVisualChildren().OfType<Element>())Prepare(child);
    }
}
