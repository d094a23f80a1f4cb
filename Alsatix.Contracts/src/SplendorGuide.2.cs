/*
 * Holds the Splendor base-game rulebook text shown to players.
 */
namespace Alsatix.Contracts;

/// <summary>Official rulebook text in the compact style shared by Ludo, Farkle and 99.</summary>
public static class SplendorGuide
{
    /// <summary>
    /// The limits stated in the text are ten tokens in hand, with any excess returned after the
    /// action, and three reserved cards. Reaching 15 points at the end of a turn finishes the
    /// current round. A tie goes to the player with fewer purchased cards, and if that is also tied
    /// the win is shared. A pass is allowed only when no legal action exists.
    /// </summary>
    public const string Text = "سبلندر · اللعبة الأساسية من لاعبين إلى أربعة.\n"
        + "اجمع الجواهر واشتر بطاقات تمنح خصومات دائمة ونقاط هيبة. كل بطاقة مشتراة تمنح خصمًا واحدًا من لونها، ولا تُستهلك عند استعماله.\n"
        + "في دورك تختار فعلًا واحدًا: أخذ ثلاث جواهر مختلفة (أقل فقط عند نقص الألوان)، أو قطعتين من لون واحد يتوفر منه أربع قطع على الأقل، أو حجز بطاقة وأخذ ذهب إن توفر، أو شراء بطاقة مكشوفة أو محجوزة لديك.\n"
        + "الذهب بديل لأي لون، ويجوز صرفه بدل لون تملكه. الحد ثلاث بطاقات محجوزة، ولا يمكن رميها. الحجز من الرزمة سري.\n"
        + "بعد الفعل، أعد ما زاد على عشر قطع، ثم اختر نبيلًا إن استحققت أكثر من واحد. شروط النبيل تعتمد على بطاقاتك المشتراة لا قطعك، ويُكتسب واحد فقط في الدور دون دفع.\n"
        + "عند بلوغ 15 نقطة في نهاية الدور تُستكمل الجولة. يفوز الأعلى نقاطًا، ثم الأقل بطاقات مشتراة عند التعادل، ثم يتشارك المتعادلون الفوز.\n"
        + "في تيبل يُختار البادئ عشوائيًا. المنسحب لا يفوز وتعود قطعه للبنك وتُستبعد محجوزاته سرًا. لا تمرير إلا إذا لم يوجد فعل قانوني.\n"
        + "استخدم الأسهم للتنقل بين البطاقات والجواهر، وراجع تفاصيل العملية قبل التأكيد. الألوان مصحوبة بأشكال وأسماء؛ يمكن قراءة حالة الطاولة دون تغيير الاختيار.";
}
