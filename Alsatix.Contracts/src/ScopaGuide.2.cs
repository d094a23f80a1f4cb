/*
 * Holds two Scopa rule texts, a sum-to-fifteen variant and the standard capture variant. Both
 * append the same private Rest text on end-of-round scoring and winning.
 */
namespace Alsatix.Contracts;

public static class ScopaGuide
{
    /// <summary>
    /// The capture rule is a sum of 15 that includes the played card. A 7 therefore takes an 8, or
    /// a 5 and a 3 together.
    /// </summary>
    public const string Fifteen =
        "40 ورقة من الآس إلى 10. ثلاث أوراق في يد كل لاعب، وأربع مكشوفة على الطاولة. في دورك العب ورقة وخذ معها من الطاولة ورقة أو أكثر يكون مجموعها مع ورقتك 15: السبعة تأخذ ثمانية، أو خمسة وثلاثة. الأخذ واجب متى أمكن، وإن تعددت الخيارات تختار منها، وإن لم تأخذ شيئًا بقيت ورقتك على الطاولة. عند نفاد الأيدي توزَّع ثلاث أوراق جديدة حتى تنتهي الرزمة.\n\n"
        + Rest;
    /// <summary>
    /// Fifteen and Text are declared above this constant yet still use it, because constant strings
    /// are joined at compile time and member order does not matter. Both variants read this text,
    /// so editing it changes both.
    /// </summary>
    private const string Rest =
        "إفراغ الطاولة كنسة تعطي نقطة فورًا، إلا في آخر لعبة من الجولة. وما بقي على الطاولة في نهاية الجولة يذهب إلى آخر من أخذ.\n\n"
        + "ثم تُحسب أربع نقاط: الأكثر أوراقًا، والأكثر ديناري، والأكثر سبعات، وسبعة الديناري. التعادل بلا نقطة.\n\n"
        + "يفوز من يبلغ 11 نقطة متقدمًا بنقطتين على الأقل، ويُفحص ذلك بعد كل جولة. الأربعة فريقان متقابلان، أوراقهما ونقاطهما مشتركة، وانسحاب أحدهما يخسر الفريق. وعند ثلاثة لاعبين يخرج المنسحب ويكمل الباقيان.";
    /// <summary>
    /// In the standard variant a card of equal value is taken first. Only when there is none are
    /// cards whose sum equals the played card taken.
    /// </summary>
    public const string Text =
        "40 ورقة من الآس إلى 10. ثلاث أوراق في يد كل لاعب، وأربع مكشوفة على الطاولة. في دورك العب ورقة: إن كانت على الطاولة ورقة بقيمتها تأخذ واحدة منها، وإلا تأخذ أوراقًا مجموعها يساوي قيمة ورقتك. الأخذ واجب متى أمكن، وإن تعددت الخيارات تختار منها، وإن لم تأخذ شيئًا بقيت ورقتك على الطاولة. عند نفاد الأيدي توزَّع ثلاث أوراق جديدة حتى تنتهي الرزمة.\n\n"
        + Rest;
}
/// <summary>
/// NextRound sits alongside the table actions because the text checks for a winner after each
/// round.
/// </summary>
public enum ScopaActionKind { Ready, Decline, Play, Resign, NextRound }
