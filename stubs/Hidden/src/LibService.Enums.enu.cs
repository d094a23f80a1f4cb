// Inert stand-in for the missing hidden-string holder LibService.Enums.enu: it decodes nothing and every member returns "".
namespace LibService.Enums;

public static class enu
{
    public static string nbe => "";
    public static string giy => "";
    public static string gix => "";
}
