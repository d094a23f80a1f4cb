/*
 * Maps tournament and fixture status codes to Arabic display labels; any unrecognized code,
 * including one that differs only in letter case, comes back unchanged.
 */
namespace Alsatix.Contracts;

public static class TournamentText
{
    public static string Status(string status) => status switch
    {
        "draft" => "مسودة",
        "upcoming" => "قادمة",
        "running" => "جارية",
        "paused" => "معلقة",
        "review" => "بانتظار اعتماد النتائج",
        "completed" => "منتهية",
        "cancelled" => "ملغاة",
        _ => status,
    };

    /// <summary>
    /// The codes "completed" and "review" get different labels here than in Status, so call the
    /// method that matches the entity.
    /// </summary>
    public static string Fixture(string status) => status switch
    {
        "queued" => "بانتظار الدفعة",
        "waiting" => "بانتظار الحضور",
        "playing" => "جارية",
        "completed" => "منتهية",
        "review" => "تحتاج مراجعة",
        _ => status,
    };
}
