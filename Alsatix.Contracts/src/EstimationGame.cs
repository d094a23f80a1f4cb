/*
 * Declares Estimation table actions, the move kinds used in bidding and play, and the rulebook
 * text.
 */
namespace Alsatix.Contracts;

public enum EstimationActionKind { Ready, Decline, Play, Resign, NextRound }
public enum EstimationMoveKind { Pass, Call, Estimate, Card }
public static class EstimationGuide
{
    /// <summary>
    /// Per the text, bids are at least four tricks, and the last estimator may not make the
    /// estimates total 13. A player who takes exactly the 3 tricks they estimated scores 10+3 = 13,
    /// while the bidder scores 20 plus their tricks. A match is four rounds.
    /// </summary>
    public const string Text = "أربعة لاعبين، كلٌّ لنفسه، و52 ورقة: ثلاث عشرة لكل لاعب. الآس أعلى ورقة.\n\n"
        + "الطلب: بالدور، يطلب اللاعب عدد لمّات (أربع على الأقل) مع نوع الحكم، أو يقول «باس». الطلب الأعلى يغلب: لمّات أكثر، أو النوع الأعلى عند التساوي. ترتيب الأنواع من الأدنى: سباتي، ديناري، كبة، بستوني، ثم بدون حكم. من يبقى طلبه هو صاحب الطلب، وإن مرّ الثلاثة فعلى الموزّع أن يطلب.\n\n"
        + "التقدير: كل لاعب آخر يقول كم لمّة سيأخذ، من صفر حتى عدد صاحب الطلب. وآخر من يقدّر لا يجعل المجموع ثلاث عشرة.\n\n"
        + "اللعب: يبدأ صاحب الطلب. يجب اللعب من نوع الورقة الأولى إن وُجد عندك. يأخذ اللمّة أعلى حكم، وإن لم يُلعب حكم فأعلى ورقة من النوع الأول. ومن يأخذ اللمّة يبدأ التالية.\n\n"
        + "النقاط: من أخذ ما قدّره تمامًا يكسب عشرًا وعدد لمّاته، وصاحب الطلب عشرين وعدد لمّاته. ومن أخطأ يخسر الفرق، وصاحب الطلب يخسر عشرًا فوقه. الوحيد الذي أصاب يزيد عشرًا، والوحيد الذي أخطأ ينقص عشرًا.\n\n"
        + "المباراة أربع جولات، والفائز صاحب أعلى مجموع. من ينسحب يكمل مقعده اللعب وحده ولا يفوز.";
}
