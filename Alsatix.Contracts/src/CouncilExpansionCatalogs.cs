/*
 * Holds static catalogues for council gifts and a guess-word vocabulary. It also maps a gift to a
 * required level and a category id to a display label. The gift list and its helpers share string
 * ids such as "club" and "rocket". AcceptedAliases widens a saved set of Arabic answers with the
 * matching English aliases from the vocabulary.
 */
namespace Alsatix.Contracts;

public sealed record CouncilGuessWord(string ArabicAliases, string EnglishAliases);

public static class CouncilGiftExpansion
{
    /// <summary>
    /// The sixth value is 100 times the fifth for diamond entries and equal to it for gold entries.
    /// Only the two rocket-category entries have zero prices and a false final flag.
    /// </summary>
    public static readonly CouncilGift[] Gifts =
    [
        new("balloon", "بالون", "council_balloon", "gold", 1000, 1000, "classic", true),
        new("peace", "الحب والسلام", "council_peace", "diamonds", 29, 2900, "classic", true),
        new("warrior", "رقصة المحارب", "council_warrior", "diamonds", 2999, 299900, "classic", true),
        new("tea", "شاي بعد الظهر", "council_tea", "diamonds", 5999, 599900, "classic", true),
        new("sunset", "حب عند الغروب", "council_sunset", "diamonds", 2999, 299900, "classic", true),
        new("fireworks", "ألعاب نارية", "council_fireworks", "diamonds", 1299, 129900, "classic", true),
        new("tambourine", "طار", "council_tambourine", "diamonds", 9, 900, "classic", true),
        new("speedboat", "اندفاع المحيط", "council_speedboat", "diamonds", 5999, 599900, "classic", true),
        new("nice", "ممتاز", "council_nice", "diamonds", 9, 900, "club", true),
        new("light", "زجاجة الضوء", "council_light", "diamonds", 19, 1900, "club", true),
        new("flame", "قلب ناري", "council_flame", "diamonds", 29, 2900, "club", true),
        new("fruit", "سلة الفواكه", "council_fruit", "diamonds", 399, 39900, "club", true),
        new("falcon_pendant", "قلادة الصقر", "council_falcon_pendant", "diamonds", 699, 69900, "club", true),
        new("eagle", "نسر", "council_eagle", "diamonds", 2999, 299900, "club", true),
        new("phoenix", "طائر النار", "council_phoenix", "diamonds", 4999, 499900, "club", true),
        new("train", "قطار", "council_train", "diamonds", 5999, 599900, "club", true),
        new("lantern", "فانوس الود", "council_lantern", "gold", 300, 300, "classic", true),
        new("orchid", "زهرة الأوركيد", "council_orchid", "diamonds", 39, 3900, "classic", true),
        new("perfume", "عطر فاخر", "council_perfume", "diamonds", 99, 9900, "classic", true),
        new("oud", "أنغام العود", "council_oud", "diamonds", 199, 19900, "classic", true),
        new("lion", "الأسد الملكي", "council_lion", "diamonds", 999, 99900, "classic", true),
        new("palace", "قصر الأحلام", "council_palace", "diamonds", 3999, 399900, "classic", true),
        new("galaxy", "مجرة النجوم", "council_galaxy", "diamonds", 1999, 199900, "classic", true),
        new("yacht", "يخت اللؤلؤ", "council_yacht", "diamonds", 2999, 299900, "classic", true),
        new("rocket_horse", "دمية الحصان", "council_rocket_horse", "diamonds", 0, 0, "rocket", false),
        new("rocket_telescope", "تلسكوب", "council_rocket_telescope", "diamonds", 0, 0, "rocket", false),
    ];

    /// <summary>
    /// Every club-category gift in Gifts has a level here, from 1 for "nice" to 13 for "train".
    /// Every other id, including classic and rocket gifts, returns 0.
    /// </summary>
    public static int RequiredLevel(string gift) => gift switch
    {
        "nice" => 1,
        "light" => 3,
        "flame" => 4,
        "fruit" => 5,
        "falcon_pendant" => 6,
        "eagle" => 7,
        "phoenix" => 10,
        "train" => 13,
        _ => 0,
    };

    /// <summary>
    /// Any category other than "club" or "rocket", including null, returns the classic label.
    /// </summary>
    public static string CategoryName(string category) => category switch
    {
        "club" => "النادي",
        "rocket" => "الصاروخ",
        _ => "كلاسيكية",
    };
    /// <summary>
    /// Lists the ids of the two rocket-category gifts in Gifts.
    /// </summary>
    public static readonly string[] RocketRewards = ["rocket_horse", "rocket_telescope"];
}

public static class CouncilGuessVocabulary
{
    /// <summary>
    /// Each entry holds '|'-separated aliases. Arabic sets are compared as whole strings, so the
    /// order and spelling of each alias matter.
    /// </summary>
    public static IReadOnlyList<CouncilGuessWord> Words { get; } = Array.AsReadOnly(new CouncilGuessWord[]
    {
        new("هاتف|جوال|موبايل", "phone|telephone|mobile phone|cell phone|smartphone"),
        new("أريكة|كنبة", "sofa|couch"),
        new("حافلة|باص", "bus"),
        new("دراجة", "bicycle|bike"),
        new("طائرة", "airplane|aeroplane|plane"),
        new("قطار", "train"),
        new("سفينة", "ship"),
        new("مظلة|شمسية", "umbrella"),
        new("مكتبة", "library"),
        new("مستشفى|مشفى", "hospital"),
        new("حديقة", "garden"),
        new("مدرسة", "school"),
        new("مطار", "airport"),
        new("مطبخ", "kitchen"),
        new("نافذة|شباك", "window"),
        new("ثلاجة|براد", "refrigerator|fridge"),
        new("ساعة", "clock|watch"),
        new("مفتاح", "key"),
        new("قلم", "pen"),
        new("كتاب", "book"),
        new("حقيبة|شنطة", "bag"),
        new("مرآة|مراية", "mirror"),
        new("كرسي", "chair"),
        new("مصباح", "lamp"),
        new("تفاح|تفاحة", "apple|apples"),
        new("برتقال|برتقالة", "orange|oranges"),
        new("موز|موزة", "banana|bananas"),
        new("بطيخ|بطيخة|رقي", "watermelon"),
        new("ليمون|ليمونة", "lemon|lemons"),
        new("عنب", "grape|grapes"),
        new("عسل", "honey"),
        new("خبز", "bread"),
        new("قهوة", "coffee"),
        new("شاي", "tea"),
        new("ثلج", "snow|ice"),
        new("مطر", "rain"),
        new("شمس", "sun"),
        new("قمر", "moon"),
        new("بحر", "sea"),
        new("نهر", "river"),
        new("جبل", "mountain"),
        new("غابة", "forest"),
        new("فيل", "elephant"),
        new("زرافة", "giraffe"),
        new("حصان", "horse"),
        new("أرنب", "rabbit"),
        new("فراشة", "butterfly"),
        new("سلحفاة", "turtle|tortoise"),
        new("سمكة|سمك", "fish"),
        new("نحلة", "bee"),
        new("بطريق", "penguin"),
        new("دلفين", "dolphin"),
    });

    /// <summary>
    /// Returns the saved Arabic aliases, plus the English aliases of the vocabulary entry they
    /// match. If nothing matches, only the saved aliases are returned.
    /// </summary>
    public static IEnumerable<string> AcceptedAliases(string[] savedArabicAliases)
    {
        // Rebuilds the stored definition format so it can be compared with ArabicAliases. For
        // example, the two saved aliases of the "bus" entry join to that entry's exact string. The
        // same aliases in reverse order would not match.
        var definition = string.Join('|', savedArabicAliases);
        // An empty array joins to an empty string, which matches no entry, so the input is
        // returned unchanged.
        var english = Words.FirstOrDefault(word => word.ArabicAliases == definition);
        // On a match the English string is split on '|'. For the "bus" entry this adds one alias;
        // for the phone entry it adds five.
        return english is null ? savedArabicAliases : savedArabicAliases.Concat(english.EnglishAliases.Split('|'));
    }
}
