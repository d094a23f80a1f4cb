namespace Alsatix.Contracts;

/// <summary>When a sender may still delete a private message for both sides.</summary>
public static class PrivateMessageDeletion
{
    public static readonly TimeSpan Window = TimeSpan.FromHours(1);

    public static bool CanDeleteForEveryone(PrivateMessage message, Guid actor, DateTimeOffset now)
        => message.Sender == actor && !message.Deleted && now - message.SentAt <= Window;
}
