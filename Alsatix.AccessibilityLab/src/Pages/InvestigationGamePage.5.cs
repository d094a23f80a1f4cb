/*
 * Declares immutable picker data for the page: each Choice pairs a shown label with an integer
 * value and optional spoken text, and each Pick groups a titled read-only list of Choices with its
 * preselection and layout flag.
 */
using System.Collections.Generic;
namespace Alsatix.AccessibilityLab.Pages;

public sealed partial class InvestigationGamePage : ClubPage
{
 /// <summary>
 /// One option of a picker: what it shows, the value it stands for, and what a screen reader says instead.
 /// </summary>
 private sealed partial record Choice
 {
  /// <summary>
  /// Each property is init-only over its own field, so a Choice can only be set when it is created.
  /// </summary>
  public string Label
  {
   get => ijs;
   init => ijs = value;
  }

  public int Value
  {
   get => ijt;
   init => ijt = value;
  }

  /// <summary>
  /// Null when no separate spoken text is given.
  /// </summary>
  public string? Spoken
  {
   get => iju;
   init => iju = value;
  }
 }

 /// <summary>
 /// One row of a picker dialog: its title, its options, the preselected value (none by default) and whether it is laid out wide.
 /// </summary>
 private sealed record Pick(string Title, IReadOnlyList<Choice> Choices, int Selected = int.MinValue, bool Wide = false);
}
