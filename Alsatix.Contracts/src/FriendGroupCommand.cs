/*
 * A friend-group request: action with optional text, target, through value.
 */
namespace Alsatix.Contracts;

public sealed record FriendGroupCommand(
    Guid RequestId,
    Guid GroupId,
    FriendGroupAction Action,
    string Text = "",
    Guid? Target = null,
    long Through = 0);
