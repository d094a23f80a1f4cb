using Alsatix.Client;
using Alsatix.Contracts;

namespace Alsatix.Presentation.Services;
/// <summary>An action offered for one specific friend in the Friends tab's "اعمال" menu.</summary>
public sealed record FriendShortcut(PersonAction Action, string Label, string Spoken);
