// Inert stand-in for the missing hidden-string holder LibService.Enums.enu: it decodes nothing; every member returns its own holder-qualified name as a placeholder, so no two hidden keys
// or handles share one and none is empty.
namespace LibService.Enums;

public static class enu
{
    public static string nbe => "LibService.Enums.enu.nbe";
    public static string giy => "LibService.Enums.enu.giy";
    public static string gix => "LibService.Enums.enu.gix";
}
