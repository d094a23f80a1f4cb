/*
 * Holds the Mille Bornes rulebook text shown to players, along with a reference to the printed
 * rules it follows.
 */
namespace Alsatix.Contracts;

public static class MilleBornesGuide
{
    /// <summary>
    /// Points to the printed classic rules that the Text constant is based on.
    /// </summary>
    public const string Source = "https://www.jeuxdujardin.fr/files/regles/rdj-mb-classique-poche-et-pegbo---ok.pdf";
    /// <summary>
    /// The rules in the text give several fixed numbers. The race ends at exactly 1000, and a car
    /// may play at most two 200 cards. Under a speed limit only 25 or 50 may be played. After each
    /// attack there is a 15-second window for a safety reply. When the stock and all hands are
    /// empty, the highest distance wins and a tie is a shared draw. In team play a resignation
    /// loses the game for the whole team, while in singles the other players continue.
    /// </summary>
    public const string Text =
        "ألف ميل: سباق واحد إلى ١٠٠٠ بالضبط. لاعبان إلى أربعة أفراد، أو أربعة بفريقين متقابلين؛ لكل لاعب يد خاصة، وللفريق سيارة وحالة ومسافة مشتركة.\n"
        + "تبدأ بست بطاقات. في دورك اسحب بطاقة فتصبح سبعًا، ثم العب بطاقة أو استبعد بطاقة. الاستبعاد من إجراءات البطاقة والضغط المطول. عند نفاد المخزون تستمر الأدوار بالبطاقات المتبقية دون سحب أو إعادة خلط.\n"
        + "ابدأ بإشارة انطلاق أو حماية أولوية المرور. المسافات ٢٥ و٥٠ و٧٥ و١٠٠ و٢٠٠، وبطاقتا ٢٠٠ كحد أقصى لكل سيارة. لا تتجاوز ١٠٠٠، وتحديد السرعة يسمح فقط بـ٢٥ أو٥٠.\n"
        + "الهجمات: توقف، نفاد وقود، ثقب إطار، حادث، وتحديد سرعة. الهجمات الأربع الأولى تتطلب سيارة منافسة سائرة بلا عطل آخر؛ تحديد السرعة مستقل ويمكن جمعه مع عطل واحد. العلاج الموافق يكفي لاستئناف السير، ولا تحتاج إلى إشارة انطلاق ثانية بعد الوقود أو الإطار أو الإصلاح.\n"
        + "الحمايات الدائمة: أولوية المرور ضد التوقف وتحديد السرعة، خزان إضافي ضد نفاد الوقود، إطارات محمية ضد الثقب، وسائق محترف ضد الحادث. لعب الحماية يزيل العطل الموافق ويمنح دورًا إضافيًا مع سحب.\n"
        + "رد الحماية: بعد كل هجوم توجد فرصة عامة مدتها١٥ ثانية. يجوز للمستهدف، أو زميله في الفرق، لعب الحماية الموافقة خارج الدور أو اختيار تمرير الرد. الرد يلغي الهجوم، ويسحب بطاقة تعويض إن بقي مخزون، ثم يبدأ دور صاحب الرد مع سحب جديد. بعده ينتقل الدور إلى اللاعب التالي له. انتهاء المهلة يقبل الهجوم، ولا تُكشف بطاقات المنافسين أو الزميل.\n"
        + "أول سيارة تبلغ١٠٠٠ تفوز. سياسة ريفو عند نفاد المخزون وجميع الأيدي: تفوز أعلى مسافة، والتساوي تعادل مشترك. لا توجد نقاط جولات أو تمديد٧٠٠ أو مكافأة مسافة لرد الحماية. الانسحاب في الفردي يخرج اللاعب وتستمر بقية الطاولة؛ في الفرق يخسر فريق المنسحب.\n"
        + "بإصبعين: من اليسار إلى اليمين لمعرفة الدور، وبالعكس لملخص الطريق. ضغط بطاقة غير صالحة يعلن السبب وينبه مؤقتًا كل مرة، مع بقاء التركيز عليها. لا يكشف المشاهد أيدي اللاعبين.";
}
