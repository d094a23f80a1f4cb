using System.Collections.Generic;

namespace Alsatix.Contracts;

// One category's switch, as a user sets it.
public sealed record NotificationPreference(string Category, bool Enabled);

// A user's switches by category, and whether message previews are shown. A
// category with no entry counts as enabled.
public sealed record NotificationPreferences(
    Dictionary<string, bool> Categories,
    bool MessagePreview = false)
{
    public bool Enabled(string category)
        => !Categories.TryGetValue(category, out var on) || on;
}

public sealed record NotificationGroupPreference(Guid GroupId, bool Enabled);
