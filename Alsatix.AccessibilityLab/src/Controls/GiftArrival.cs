namespace Alsatix.AccessibilityLab.Controls;

/// <summary>One gift the room has seen arrive.</summary>
sealed record GiftArrival(string Key, string Sender, string? Avatar, string Gift, string Recipient, string? Art,
    long Quantity, int Tier);
