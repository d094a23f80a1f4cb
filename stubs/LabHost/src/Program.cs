// Stand-in for the MAUI platform host (Windows/Android), which cannot run here: the console entry point.
namespace Alsatix.LabHost;

public static class Program
{
    public static void Main() => ConsoleHost.Run(Console.In, Console.Out);
}
