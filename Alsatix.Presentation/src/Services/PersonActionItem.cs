/*
 * Immutable pairing of an action with its display label; Group defaults to Main and Quick to true.
 */
namespace Alsatix.Presentation.Services;

public sealed record PersonActionItem(
    PersonAction Action,
    string Label,
    PersonActionGroup Group = PersonActionGroup.Main,
    bool Quick = true);
