namespace Alsatix.AccessibilityLab.Services
{
    /// <summary>Binds the flow direction of the attached element to <see cref="LiveLanguage.Direction"/>.</summary>
    internal sealed class LanguageDirectionBehavior : Behavior<VisualElement>
    {
        protected override void OnAttachedTo(VisualElement element)
        {
            base.OnAttachedTo(element);
            element.BindFlowDirection();
        }
    }
}
