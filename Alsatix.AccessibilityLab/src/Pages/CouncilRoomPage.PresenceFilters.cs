using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Alsatix.AccessibilityLab.Pages;

public sealed partial class CouncilRoomPage
{
    bool NewMember(Alsatix.Contracts.CouncilSnapshot a, Dictionary<Guid, string> before, Alsatix.Contracts.CouncilMember c) => c.PlayerId != a.ViewerId && !before.ContainsKey(c.PlayerId) && !_blockedPeers.Contains(c.PlayerId);

    bool NewPresence(Alsatix.Contracts.CouncilSnapshot a, KeyValuePair<Guid, string> d) => d.Key != a.ViewerId && !_presenceBefore.ContainsKey(d.Key) && !_blockedPeers.Contains(d.Key);
}
