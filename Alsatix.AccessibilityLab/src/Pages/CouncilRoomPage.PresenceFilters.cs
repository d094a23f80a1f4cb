using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Alsatix.AccessibilityLab.Pages;

public sealed partial class CouncilRoomPage
{
    bool NewMember(Alsatix.Contracts.CouncilSnapshot snapshot, Dictionary<Guid, string> before, Alsatix.Contracts.CouncilMember member) => member.PlayerId != snapshot.ViewerId && !before.ContainsKey(member.PlayerId) && !_blockedPeers.Contains(member.PlayerId);

    bool NewPresence(Alsatix.Contracts.CouncilSnapshot snapshot, KeyValuePair<Guid, string> entry) => entry.Key != snapshot.ViewerId && !_presenceBefore.ContainsKey(entry.Key) && !_blockedPeers.Contains(entry.Key);
}
