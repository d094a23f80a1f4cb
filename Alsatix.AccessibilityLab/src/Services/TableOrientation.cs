/*
 * Enter and Leave are hooks that currently do nothing.
 */
namespace Alsatix.AccessibilityLab.Services;

internal static class TableOrientation
{
    public static void Enter() { }
    public static void Leave() { }
}
