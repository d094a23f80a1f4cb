/*
 * Defines the Farkle action and move kinds and the player-facing Farkle rulebook text. It also
 * declares the Mille Bornes action and card enums. None of these enums set explicit values, so
 * each member's number is its position, and reordering them changes those numbers.
 */
namespace Alsatix.Contracts;

public enum FarkleActionKind { Ready, Decline, Play, Resign }
public enum FarkleMoveKind { Roll, Select, Bank }

/// <summary>Public rulebook with the complete published Table EX combination list.</summary>
public static class FarkleGuide
{
    /// <summary>
    /// The scoring here is a worked table. A single 1 scores 10 and a single 5 scores 5. Three 1s
    /// score 75, and other triples score face × 10, so three 4s score 40. The first bank needs 50
    /// in one turn and later banks need 30. The target is 1000, 1500 or 2000, and only banked
    /// points count toward it. The text says the server sets when dice are revealed for all
    /// players.
    /// </summary>
    public const string Text =
        "فاركل · ست قطع نرد، واختيار بين تثبيت النقاط والمخاطرة.\n"
        + "ارمِ النرد فتظهر الأرقام تدريجيًا: الآحاد والخمسات أولًا، ثم الثلاث المتشابهة، ثم الأربع والخمس والتسلسل الصغير، وأخيرًا مجموعات القطع الست. تظهر كل مجموعة مسجّلة زرًا باسمها ونقاطها لحظة ظهورها، ويعلنها الناطق. اختيارك الأول يوقف الإظهار ويكشف بقية الرمية؛ إذا اخترت رقمًا صغيرًا بسرعة قد تفقد مجموعة أكبر لم تظهر بعد. بعد الاختيار تستطيع أخذ مجموعة أخرى ظهرت قبله، أو إعادة رمي القطع المتبقية، أو تثبيت نقاط الدور عندما تبلغ الحد المطلوب. النقاط المؤقتة لا تضاف إلى رصيدك إلا بالتثبيت.\n"
        + "إذا لم تعطِ الرمية كلها أي مجموعة مسجّلة، تحصل فاركل: تخسر نقاط ذلك الدور وحدها وينتقل اللعب إلى التالي. لا تُخصم النقاط المثبّتة سابقًا. لا تجمع قطعًا من رميات مختلفة لتكوين مجموعة.\n"
        + "القطعة 1 = 10، والقطعة 5 = 5. ثلاث قطع متشابهة: 1 = 75؛ وبقية الوجوه = الوجه × 10.\n"
        + "أربع متشابهة، من الوجه 1 إلى 6: 110، 120، 130، 140، 150، 160.\n"
        + "خمس متشابهة: 320، 340، 360، 380، 400، 420.\n"
        + "ست متشابهة: 625، 650، 675، 700، 725، 750.\n"
        + "خمسة أرقام متتالية = 100؛ ستة متتالية = 200؛ ثلاثة أزواج مختلفة = 150؛ أربع متشابهة وزوج آخر = 250؛ مجموعتان مختلفتان من ثلاث قطع = 250.\n"
        + "أول تثبيت يحتاج 50 نقطة في دور واحد؛ بعد الدخول يكفي 30. إن لم تبلغ الحد، احتفظ بمجموعة ثم واصل الرمي. عند استخدام القطع الست كلها تستطيع إعادة رمي الست مع حفظ نقاط الدور، أو تثبيتها إن بلغت الحد: هذه Hot Dice.\n"
        + "الهدف المحدد قبل البداية 1000 أو 1500 أو 2000. يفوز أول من يثبت رصيدًا يساوي الهدف أو يتجاوزه؛ لا تكفي نقاط الدور غير المثبّتة.\n"
        + "الإيماءات كما في بقية الألعاب؛ الأسهم للتنقل داخل النرد والمجموعات وTab للخروج. يحدد الخادم توقيت الظهور لجميع اللاعبين. تعتمد النسخة جدول TableEx المنشور؛ تفصيل قيم الأربع والخمس والست تطبيق متدرج للنطاقات المنشورة. المباريات السابقة تكمل بالعرض الكامل.";
}
/// <summary>
/// CoupFourre and PassReaction match the 15-second protection-reaction window described in
/// MilleBornesGuide.Text.
/// </summary>
public enum MilleBornesActionKind { Ready, Decline, Draw, Play, Discard, CoupFourre, PassReaction, Resign }

/// <summary>
/// Five distance cards, five attacks, five remedies and four safeties, 19 members in total,
/// numbered 0 to 18 in the order written.
/// </summary>
public enum MilleBornesCardKind
{
    Distance25, Distance50, Distance75, Distance100, Distance200,
    Stop, SpeedLimit, OutOfFuel, FlatTire, Accident,
    Roll, EndOfLimit, Fuel, SpareTire, Repairs,
    RightOfWay, ExtraTank, PunctureProof, DrivingAce
}
