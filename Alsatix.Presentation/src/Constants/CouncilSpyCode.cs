namespace Alsatix.Presentation.ViewModels;

/// <summary>The key under which council requests to one server are sent one at a time.</summary>
public static class CouncilSpyCode
{
    public static string Room(Uri server) => server.AbsoluteUri;
}
