/*
 * Updates the UI to the current language without recreating pages. Bindings set through
 * SetLocalizedBinding get a ResourceConverter wrapper, which passes string values through
 * UiText.Relocalize. Each of these bindings is also recorded per element and property. Refresh
 * first tells DirectionSource listeners that the direction may have changed. It then walks every
 * window's visual tree, Shell structure, navigation stacks and modal stacks, calling
 * RefreshElement once per element. RefreshElement re-sets the recorded bindings and relocalizes
 * the plain string values of known text properties.
 */
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using Alsatix.Localization;

namespace Alsatix.AccessibilityLab.Services
{
    /// <summary>
    /// Re-resolves localized strings when the UI language changes, instead of once at initialization.
    /// </summary>
    internal static class LiveLanguage
    {
        /// <summary>
        /// The table is keyed weakly on the target, so an entry does not keep its element alive and
        /// goes away once that element is collected.
        /// </summary>
        private static readonly ConditionalWeakTable<BindableObject, Dictionary<BindableProperty, Binding>> Bindings = new();

        /// <summary>
        /// The binding reads Value from the shared Direction instance, so one NotifyChanged call
        /// updates every element bound this way.
        /// </summary>
        internal static void BindFlowDirection(this VisualElement element) => element.SetBinding(VisualElement.FlowDirectionProperty, new Binding(nameof(DirectionSource.Value), source: LiveLanguage.Direction));

        internal static void SetLocalizedBinding(this BindableObject target, BindableProperty property, string path) => SetLocalizedBinding(target, property, new Binding(path));

        internal static void SetLocalizedBinding(this BindableObject target, BindableProperty property, Binding binding)
        {
            // Any converter already on the binding is kept as the inner step of the wrapper rather
            // than being replaced.
            binding.Converter = new ResourceConverter(binding.Converter);
            // The indexer overwrites any earlier binding recorded for the same property, so only
            // the latest one is re-applied on refresh.
            LiveLanguage.Bindings.GetOrCreateValue(target)[property] = binding;
            target.SetBinding(property, binding);
        }

        internal static readonly DirectionSource Direction = new();

        internal static void Refresh()
        {
            // Direction listeners are notified before the tree walk, so flow direction updates
            // even for elements the walk cannot reach.
            Direction.NotifyChanged();

            // Reference equality makes identity decide membership. Without the set, a page
            // reachable from both a ShellSection and its navigation stack would be refreshed
            // twice.
            var visited = new HashSet<Element>(ReferenceEqualityComparer.Instance);
            foreach (var window in Application.Current?.Windows ?? [])
            {
                Walk(window);
            }

            // Walks the visual and logical trees, rebinding every reachable element exactly once.
            void Walk(Element? element)
            {
                if (element is null || !visited.Add(element)) return;
                RefreshElement(element);

                if (element is IVisualTreeElement treeElement)
                {
                    // Children are copied to an array first, so changes made during refreshing
                    // cannot disturb the enumeration.
                    foreach (var child in treeElement.GetVisualChildren().OfType<Element>().ToArray())
                    {
                        Walk(child);
                    }
                }

                if (element is Shell shell)
                {
                    foreach (var item in shell.Items.ToArray())
                    {
                        Walk(item);
                    }
                }

                if (element is ShellItem shellItem)
                {
                    foreach (var section in shellItem.Items.ToArray())
                    {
                        Walk(section);
                    }
                }

                if (element is ShellSection shellSection)
                {
                    foreach (var content in shellSection.Items.ToArray())
                    {
                        Walk(content);
                    }

                    foreach (var page in shellSection.Navigation.NavigationStack.ToArray())
                    {
                        Walk(page);
                    }
                }

                switch (element)
                {
                    // ShellContent is only followed when its Content is already a Page instance.
                    case ShellContent shellContent when shellContent.Content is Page contentPage:
                        Walk(contentPage);
                        break;
                    case Page page:
                        foreach (var modal in page.Navigation.ModalStack.ToArray())
                        {
                            Walk(modal);
                        }

                        foreach (var pushed in page.Navigation.NavigationStack.ToArray())
                        {
                            Walk(pushed);
                        }

                        // Toolbar items are not walked as children, so they are refreshed directly
                        // here and their own children are not visited.
                        foreach (var toolbarItem in page.ToolbarItems.ToArray())
                        {
                            RefreshElement(toolbarItem);
                        }

                        break;
                }
            }
        }

        /// <summary>Notifies watching UI that the culture direction may have changed.</summary>
        internal sealed class DirectionSource : INotifyPropertyChanged
        {
            /// <summary>
            /// The getter reads LanguageSettings.Direction on each access, so the binding gets the
            /// current value once PropertyChanged fires.
            /// </summary>
            public FlowDirection Value { get => LanguageSettings.Direction; }

            public event PropertyChangedEventHandler? PropertyChanged;

            internal void NotifyChanged() => PropertyChanged?.Invoke(this, new(nameof(Value)));
        }

        /// <summary>Applies UiText.Relocalize to resource keys, forwarding to any original converter.</summary>
        private sealed class ResourceConverter(IValueConverter? inner) : IValueConverter
        {
            public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
            {
                // The inner converter runs first, and its output is relocalized only if it is a
                // string. Non-string results pass through unchanged.
                if (inner is not null) value = inner.Convert(value, targetType, parameter, culture);
                return value is string key ? UiText.Relocalize(key) : value;
            }

            public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
                => inner?.ConvertBack(value, targetType, parameter, culture) ?? value;
        }

        /// <summary>Reapplies the tracked bindings of <paramref name="element"/> and relocalizes its unbound text.</summary>
        private static void RefreshElement(BindableObject element)
        {
            // If the element has no recorded bindings, bindings stays null and only the unbound
            // properties below are handled.
            Bindings.TryGetValue(element, out var bindings);
            if (bindings is not null)
            {
                foreach (var (property, binding) in bindings)
                {
                    // Setting the same Binding object again makes it re-evaluate, so
                    // ResourceConverter runs under the new language.
                    element.SetBinding(property, binding);
                }
            }

            // The semantic description and hint are checked on every element, whatever its type.
            Relocalize(SemanticProperties.DescriptionProperty);
            Relocalize(SemanticProperties.HintProperty);

            switch (element)
            {
                case Label label:
                    Relocalize(Label.TextProperty);
                    if (label.FormattedText is { } formatted)
                    {
                        foreach (var span in formatted.Spans)
                        {
                            // Spans of formatted text are not reached by the tree walk, so each
                            // one is refreshed recursively here.
                            RefreshElement(span);
                        }
                    }

                    break;
                case Span _:
                    Relocalize(Span.TextProperty);
                    break;
                case Button _:
                    Relocalize(Button.TextProperty);
                    break;
                case Entry _:
                    Relocalize(Entry.PlaceholderProperty);
                    break;
                case Editor _:
                    Relocalize(Editor.PlaceholderProperty);
                    break;
                case SearchBar _:
                    Relocalize(SearchBar.PlaceholderProperty);
                    break;
                case Picker picker:
                    Relocalize(Picker.TitleProperty);
                    // A picker with this AutomationId keeps its title refreshed but its
                    // ItemDisplayBinding is left as it is.
                    if (picker.AutomationId == KnownStrings.TaiwanVoiceMatchmaking.LanguageID) break;
                    switch (picker.ItemDisplayBinding)
                    {
                        case null:
                            picker.ItemDisplayBinding = new Binding(".", converter: new ResourceConverter(null));
                            break;
                        // A binding with a converter other than ResourceConverter is rebuilt with
                        // that converter wrapped as the inner step.
                        case Binding { Converter: not ResourceConverter } display:
                            picker.ItemDisplayBinding = new Binding(display.Path, converter: new ResourceConverter(display.Converter));
                            break;
                        // When ResourceConverter is already present, a fresh Binding with the same
                        // path and converter is assigned, so it is not wrapped again.
                        case Binding display:
                            picker.ItemDisplayBinding = new Binding(display.Path, converter: display.Converter);
                            break;
                    }

                    break;
                case Page _:
                    Relocalize(Page.TitleProperty);
                    break;
                case BaseShellItem _:
                    Relocalize(BaseShellItem.TitleProperty);
                    break;
                case MenuItem _:
                    Relocalize(MenuItem.TextProperty);
                    break;
            }

            // Replaces the current value of the property with its relocalization unless the property is bound.
            void Relocalize(BindableProperty property)
            {
                string? current = null;
                // Properties with a recorded binding are skipped, since re-applying the binding
                // above already relocalized them.
                if (bindings?.ContainsKey(property) is not true)
                    current = element.GetValue(property) as string;
                // Non-string and null values leave the property untouched.
                if (current is not { })
                    return;

                string relocalized;
                relocalized = UiText.Relocalize(current);
                // SetValue is called only when Relocalize returns a different string instance.
                // Getting the same instance back causes no write.
                if (!ReferenceEquals(current, relocalized)) element.SetValue(property, relocalized);
            }
        }
    }
}
