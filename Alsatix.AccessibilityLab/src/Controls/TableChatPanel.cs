/*
 * Builds a chat panel bound to a TableCommunicationViewModel: a toggle, a message list, a draft
 * entry, and send and retry buttons, all driven by the model's commands and bound properties. The
 * surface holding everything except the toggle is shown only while ShowChat is true. The panel
 * also registers Windows keyboard regions, including a message log of the ten newest entries.
 * CloseChat and the static TryClose let callers close the panel from anywhere in the visual tree
 * and move focus back to the toggle.
 */
using Alsatix.AccessibilityLab.Services;
using Alsatix.Localization;
using Alsatix.Presentation.ViewModels;

namespace Alsatix.AccessibilityLab.Controls;

/// <summary>Collapsible chat panel for a game table.</summary>
public sealed class TableChatPanel : VerticalStackLayout
{
    private readonly TableCommunicationViewModel _model;
    private readonly Entry _input;
    private readonly Button _toggle;

    public TableChatPanel(TableCommunicationViewModel model)
    {
        _model = model;
        WindowsKeyboardRegions.RegisterCommands(this, L.Table_Chat_Title);
        BindingContext = model;
        Spacing = 8;
        LiveLanguage.BindFlowDirection(this);

        // The click action passed here is empty; taps are handled by the Command assigned next.
        var toggle = GameStyle.Button(L.Table_Chat_Title, "gameChatToggle", () => { }, true);
        _toggle = toggle;
        toggle.Command = model.ToggleChatCommand;
        toggle.SetBinding(VisualElement.IsVisibleProperty, nameof(TableCommunicationViewModel.ChatAvailable));
        Add(toggle);

        var content = new VerticalStackLayout { Spacing = 8 };
        var messages = new VerticalStackLayout { Spacing = 10 };
        BindableLayout.SetItemsSource(messages, model.ChatMessages);
        BindableLayout.SetItemTemplate(messages, new DataTemplate(() =>
        {
            // L.Unavailable is only the starting text; the binding below replaces it with the
            // entry's SpokenText.
            var text = GameStyle.Label(L.Unavailable, 16);
            LiveLanguage.SetLocalizedBinding(text, Label.TextProperty, nameof(TableChatEntry.SpokenText));
            text.LineBreakMode = LineBreakMode.WordWrap;
            return text;
        }));
        BindableLayout.SetEmptyView(messages, GameStyle.Label(L.Table_Chat_Empty, 15, GameStyle.Muted));
        WindowsKeyboardRegions.RegisterMessageLog(this, () =>
        {
            // The snapshot is taken once per call, so the newest-first list and the later index
            // lookups refer to the same messages.
            TableChatEntry[] all = model.ChatMessages.ToArray();
            return Enumerable.Reverse(all)
                .Take(10)
                .Select(entry => new WindowsKeyboardRegions.LoggedMessage(entry.SpokenText, () =>
                {
                    // The lookup uses the chronological snapshot, whose positions match the child
                    // order in messages. For example, with 15 messages the log lists indices 14
                    // down to 5. If the list has shrunk since the snapshot and the index is out of
                    // range, null is returned.
                    int index = Array.IndexOf(all, entry);
                    return index < 0 || index >= messages.Count ? null : messages[index] as View;
                }))
                .ToArray();
        });
        content.Add(new ScrollView { Content = messages, MaximumHeightRequest = 210, AutomationId = "gameChatScroll" });

        // Pressing Return runs the same SendChatCommand as the send button.
        _input = new Entry
        {
            Placeholder = L.Table_Chat_Placeholder,
            MaxLength = 400,
            ReturnType = ReturnType.Send,
            ReturnCommand = model.SendChatCommand,
            MinimumHeightRequest = 52,
            AutomationId = "gameChatInput",
        };
        WindowsKeyboardRegions.RegisterWriting(_input);
        SemanticProperties.SetDescription(_input, L.Table_Chat_Description);
        // Two-way, so typed text reaches ChatDraft and changes made by the model show up in the
        // entry.
        _input.SetBinding(Entry.TextProperty, nameof(TableCommunicationViewModel.ChatDraft), BindingMode.TwoWay);
        _input.SetBinding(VisualElement.IsEnabledProperty, nameof(TableCommunicationViewModel.CanWriteChat));
        content.Add(_input);

        var send = GameStyle.Button(L.Table_Chat_Send, "gameChatSend", () => { });
        send.Command = model.SendChatCommand;
        content.Add(send);

        var retry = GameStyle.Button(L.Table_Chat_Check, "gameChatRetry", () => { }, true);
        retry.Command = model.RetryChatCommand;
        retry.SetBinding(VisualElement.IsVisibleProperty, nameof(TableCommunicationViewModel.ShowChatRetry));
        content.Add(retry);

        var requirement = GameStyle.Label(L.Unavailable, 14, GameStyle.Muted);
        LiveLanguage.SetLocalizedBinding(requirement, Label.TextProperty, nameof(TableCommunicationViewModel.ChatStatus));
        content.Add(requirement);

        var border = GameStyle.Surface(content);
        // Hides everything except the toggle while the chat is closed.
        border.SetBinding(VisualElement.IsVisibleProperty, nameof(TableCommunicationViewModel.ShowChat));
        Add(border);
    }

    /// <summary>Closes the chat and moves focus to its toggle. False when it is already closed.</summary>
    public bool CloseChat()
    {
        // Returning false lets TryClose keep searching the rest of the tree.
        if (!_model.ShowChat)
        {
            return false;
        }
        _model.CloseChat();
        // Focus leaves the entry before moving to the toggle, so it does not stay on a control
        // inside the surface that is about to be hidden.
        _input.Unfocus();
        _toggle.Focus();
        return true;
    }

    /// <summary>Finds a chat panel in the visual tree and closes it.</summary>
    public static bool TryClose(IVisualTreeElement root)
    {
        // Depth-first search that does not descend into a panel. A panel that is already closed
        // returns false, and the search continues with its siblings; the first panel that actually
        // closes ends the walk.
        if (root is TableChatPanel panel)
        {
            return panel.CloseChat();
        }
        foreach (IVisualTreeElement child in root.GetVisualChildren())
        {
            if (TryClose(child))
            {
                return true;
            }
        }
        return false;
    }
}
