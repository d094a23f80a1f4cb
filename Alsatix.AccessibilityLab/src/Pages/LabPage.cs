namespace Alsatix.AccessibilityLab.Pages;

using System;
using Microsoft.Maui.Controls;
using Alsatix.AccessibilityLab.Controls;
using Alsatix.AccessibilityLab.Services;
using Alsatix.Localization;

/// <summary>
/// Base page for the developer "How to check this" lab screens.
/// </summary>
public abstract class LabPage : ContentPage
{
    private readonly List<Label> _labels = [];
    private readonly List<Button> _buttons = [];
    private readonly Label _lastAnnouncement;
    private readonly Label _eventCounts;

    /// <summary>The event stream this page reports into.</summary>
    protected LabAnnouncements Announcements { get; } = new();

    /// <summary>The scrolling content column; subclasses add their panels here.</summary>
    protected VerticalStackLayout Body { get; } = new() { Spacing = 16, Padding = 16 };

    /// <summary>Whether larger text is currently shown.</summary>
    protected bool LargeText { get; private set; }

    /// <summary>Creates a page with a <paramref name="title"/> and an instructional
    /// <paramref name="description"/>.</summary>
    protected LabPage(string title, string description)
    {
        this.Title = title;
        LiveLanguage.BindFlowDirection(this);
        Shell.SetNavBarIsVisible(this, false);

        this.Body.Add(this.Heading(title));
        this.Body.Add(this.Text(description));
        this.Body.Add(this.ActionButton(L.Lab_LargeText, UiAutomationIds.LabLargeText, this.OnLargeText));

        this._lastAnnouncement = this.Text(this.Announcements.LastText, UiAutomationIds.LabLastAnnouncement);
        this._eventCounts = this.Text(L.Lab_NoEvents, UiAutomationIds.LabEventCounts);

        this.Content = new ScrollView { Content = this.Body, Orientation = ScrollOrientation.Vertical };
    }

    /// <summary>
    /// Adds the last-announcement readout, the repeat button and the event
    /// counter, and keeps them up to date as events arrive.
    /// </summary>
    protected void AddAnnouncementPanel()
    {
        this.Body.Add(this.Heading(L.Lab_LastAnnouncement));
        this.Body.Add(this._lastAnnouncement);
        this.Body.Add(this.ActionButton(L.Lab_Repeat, UiAutomationIds.LabRepeat, (_, _) => this.Announcements.Repeat()));
        this.Body.Add(this._eventCounts);
        this.Announcements.Changed += this.OnAnnouncementsChanged;
    }

    /// <summary>Creates a tracked text label.</summary>
    protected Label Text(string text, string? id = null)
    {
        Label label = new()
        {
            Text = text,
            LineBreakMode = LineBreakMode.WordWrap,
            AutomationId = id
        };

        this._labels.Add(label);
        return label;
    }

    /// <summary>Creates a tracked heading label.</summary>
    protected Label Heading(string text)
    {
        Label label = this.Text(text);
        label.FontFamily = GameStyle.Fonts.Bold;
        SemanticProperties.SetHeadingLevel(label, SemanticHeadingLevel.Level1);
        return label;
    }

    /// <summary>Creates a tracked action button carrying its automation id.</summary>
    protected Button ActionButton(string text, string id, EventHandler clicked)
    {
        Button button = new()
        {
            Text = text,
            AutomationId = id,
            LineBreakMode = LineBreakMode.WordWrap
        };

        button.Clicked += clicked;
        this._buttons.Add(button);
        return button;
    }

    /// <summary>Publishes an instructional announcement.</summary>
    protected void Say(string message)
        => this.Announcements.Publish(LabEvent.New(LabEventKind.Instruction, message));

    private void OnLargeText(object? sender, EventArgs e)
    {
        this.LargeText = !this.LargeText;
        foreach (Label label in this._labels)
        {
            label.FontSize = this.LargeText ? 24 : 18;
        }

        foreach (Button button in this._buttons)
        {
            button.FontSize = this.LargeText ? 24 : 18;
        }

        ((Button)sender!).Text = this.LargeText ? L.Lab_NormalText : L.Lab_LargeText;
        this.ApplyTextSize();
    }

    /// <summary>Lets a page react to the text-size change.</summary>
    protected virtual void ApplyTextSize()
    {
    }

    private void OnAnnouncementsChanged()
    {
        this._lastAnnouncement.Text = this.Announcements.LastText;
        this._eventCounts.Text = L.Lab_Events(
            this.Announcements.AcceptedEventCount,
            this.Announcements.IgnoredDuplicateCount);
    }
}
