/*
 * Defines a fixed catalog of cosmetic styles and their tiered upgrades, and turns both into shop
 * product records. Base styles in Styles are tier 1 and carry a diamond price and a fragment
 * count. Entries in Upgrades cost no diamonds, and each names through UpgradeFrom the style one
 * tier below, forming chains from tier 1 to tier 3. Find and Products both walk Styles followed by
 * Upgrades, so lookups and the product list cover every entry of both arrays in that order.
 */
namespace Alsatix.Contracts;

/// <summary>
/// UpgradeFrom defaults to null and Tier to 1, so a style built without them is a first-tier style
/// with no predecessor.
/// </summary>
public sealed record CosmeticStyle(string Id, string Title, string Category, string Slot, string Primary, string Secondary, string Ink, long Diamonds, int Fragments, string? UpgradeFrom = null, int Tier = 1);

public static class CosmeticCatalog
{
    public const string FragmentId = "style_fragment";
    public const string Garden = "garden", Ocean = "ocean", Moon = "moon";
    /// <summary>
    /// Every entry here relies on those defaults, so UpgradeFrom is null and Tier is 1. The two
    /// trailing numbers are Diamonds then Fragments; dice_wood, for example, has 780 and 1400. The
    /// readonly field stops the array reference being reassigned but not its elements being
    /// replaced.
    /// </summary>
    public static readonly CosmeticStyle[] Styles = [
        new("dice_wood","نرد خشبي","DiceSkin","dice","#E7C18F","#8B5A30","#352114",780,1400),
        new("dice_jade","نرد اليشم","DiceSkin","dice","#C4F3DB","#287C61","#113A2C",780,1400),
        new("token_pearl","قطع لؤلؤية","TokenSkin","token","#FFFAE8","#C7B990","#443C28",450,1050),
        new("token_crown","قطع ملكية","TokenSkin","token","#FFE29B","#B7802C","#463015",600,1400),
        new("bubble_ocean","فقاعة المحيط","ChatBubble","bubble","#D8F3FF","#23728B","#163948",180,700),new("bubble_rose","فقاعة الورد","ChatBubble","bubble","#FFE6EF","#A95575","#55253A",180,700),
        new("card_aurora","بطاقة الشفق","ProfileCard","card","#163F52","#236F68","#FFFFFF",500,1400),new("card_royal","بطاقة ملكية","ProfileCard","card","#342750","#6B456E","#FFF4D7",650,1750),
        new("entry_stars","دخول النجوم","EntryEffect","entry","#FFE29B","#69508D","#FFF4D7",800,2100),new("entry_garden","دخول الحديقة","EntryEffect","entry","#C9F4D6","#28714C","#F4FFF5",800,2100),
        new("domino_pearl","دومينو اللؤلؤ","DominoSkin","domino","#FFFDF5","#D9E9E5","#233E3D",450,1260),new("domino_sand","دومينو الرمال","DominoSkin","domino","#FFF5DA","#E5CEA5","#4F3620",450,1260),
        new("jackaroo_jade","جاكارو اليشم","JackarooSkin","jackaroo","#D6F1DE","#628A72","#244B3B",650,1680),new("jackaroo_pearl","جاكارو اللؤلؤ","JackarooSkin","jackaroo","#F8F5EC","#BFC7DA","#394567",650,1680),
        new("wall_garden","لوحة الحديقة","WallDecor","wall","#D7EBBF","#347D69","#F9F2D8",400,1260),new("wall_moon","لوحة ضوء القمر","WallDecor","wall","#254766","#14263E","#FFE5AC",400,1260),
        new("room_palace","صالون القصر","RoomTheme","room","#52355F","#241F35","#FFF0CC",1200,2800),new("room_oasis","صالون الواحة","RoomTheme","room","#226D69","#173C43","#F7ECCB",1200,2800),
        new("vehicle_carriage","العربة الملكية","RoyalVehicle","vehicle","#FFE0A1","#946439","#FFF6D9",1800,4200),new("vehicle_airship","منطاد الشفق","RoyalVehicle","vehicle","#E8C8F7","#79579E","#FFF5E4",1800,4200),
        new("vehicle_sportscar","السيارة الرياضية","RoyalVehicle","vehicle","#FF6A5C","#2B1420","#FFF3EA",1800,4200),
        new("vehicle_lion","الأسد الذهبي","RoyalVehicle","vehicle","#FFD76A","#7A4A12","#FFF6D9",7000,16800),
        new("vehicle_jet","الطائرة الخاصة","RoyalVehicle","vehicle","#DCEBFF","#1F3A63","#FFFFFF",5000,12000),
        new("vehicle_dragon","التنين الذهبي","RoyalVehicle","vehicle","#FFC861","#7A1630","#FFF3D6",6000,14400)];
    /// <summary>
    /// Upgrade tiers exist only for the card, wall and room slots. Each has Diamonds 0, with
    /// Fragments 1400 at tier 2 or 2800 at tier 3. UpgradeFrom holds the Id one tier below:
    /// card_aurora_tier3 points to card_aurora_tier2, which points to card_aurora. Renaming an Id
    /// here or in Styles breaks that chain.
    /// </summary>
    public static readonly CosmeticStyle[] Upgrades = [
        new("card_aurora_tier2","بطاقة الشفق · متألقة","ProfileCard","card","#205A65","#174445","#F4FFF9",0,1400,"card_aurora",2),
        new("card_aurora_tier3","بطاقة الشفق · فاخرة","ProfileCard","card","#234D67","#264C52","#FFF1C7",0,2800,"card_aurora_tier2",3),
        new("card_royal_tier2","بطاقة ملكية · متألقة","ProfileCard","card","#523E70","#302944","#FFF3DA",0,1400,"card_royal",2),
        new("card_royal_tier3","بطاقة ملكية · فاخرة","ProfileCard","card","#584268","#332941","#FFE6A0",0,2800,"card_royal_tier2",3),
        new("wall_garden_tier2","لوحة الحديقة · متألقة","WallDecor","wall","#D8EDC7","#286858","#FFF2C4",0,1400,"wall_garden",2),
        new("wall_garden_tier3","لوحة الحديقة · فاخرة","WallDecor","wall","#C3DFB0","#265F51","#FFE4A0",0,2800,"wall_garden_tier2",3),
        new("wall_moon_tier2","لوحة ضوء القمر · متألقة","WallDecor","wall","#315678","#1B304B","#FFF3CE",0,1400,"wall_moon",2),
        new("wall_moon_tier3","لوحة ضوء القمر · فاخرة","WallDecor","wall","#344D78","#222D4B","#FFE4A0",0,2800,"wall_moon_tier2",3),
        new("room_palace_tier2","صالون القصر · متألقة","RoomTheme","room","#664671","#322941","#FFF3DC",0,1400,"room_palace",2),
        new("room_palace_tier3","صالون القصر · فاخرة","RoomTheme","room","#624668","#302538","#FFE4A0",0,2800,"room_palace_tier2",3),
        new("room_oasis_tier2","صالون الواحة · متألقة","RoomTheme","room","#2C7870","#1C4549","#F9F4DB",0,1400,"room_oasis",2),
        new("room_oasis_tier3","صالون الواحة · فاخرة","RoomTheme","room","#336E68","#203F45","#FFE4A0",0,2800,"room_oasis_tier2",3)];
    /// <summary>
    /// Scans Styles first, then Upgrades, comparing Id by ordinal case-sensitive equality and
    /// returning the first match. An unknown id yields null, and so does a null id, since no Id in
    /// either array is null.
    /// </summary>
    public static CosmeticStyle? Find(string id) => Styles.Concat(Upgrades).FirstOrDefault(s => s.Id == id);
    /// <summary>
    /// Builds a new array on every access, with one product per style in the same order Find
    /// searches. The description is chosen by Category, and EntryEffect or any unlisted category
    /// falls to the default arm. The product id is the style Id prefixed with shop_, the currency
    /// is the literal diamonds, and Fragments, UpgradeFrom and Tier are copied as they are, so
    /// upgrades appear as products priced at 0 diamonds.
    /// </summary>
    public static GrowthProduct[] Products => [.. Styles.Concat(Upgrades).Select(s => new GrowthProduct(
        s.Id,s.Title,s.Category switch {"DiceSkin"=>"مظهر للنرد؛ الأرقام والاحتمالات ثابتة.","TokenSkin"=>"مظهر قطع اللودو؛ يحفظ لون اللاعب ومكان القطعة.","DominoSkin"=>"مظهر قطع الدومينو، مع حفظ ألوان النقاط وقيمها.","JackarooSkin"=>"مظهر رقعة جاكارو، مع حفظ ألوان اللاعبين والمسارات.","WallDecor"=>"لوحة زينة في ملفك، يراها زوار الملف.","RoomTheme"=>"خلفية صالونك الذي تملكه؛ تظهر للحاضرين بعد تجهيزها.","RoyalVehicle"=>"مركبة ترافق دخولك إلى الصالون؛ يحترم العرض إعداد المؤثرات.","ChatBubble"=>"مظهر رسائلك في الصالون.","ProfileCard"=>"زينة خلفية ملفك الشخصي.",_=>"مؤثر دخولك إلى الصالون، يحترم إعدادات الحركة والمؤثرات."},
        s.Category,$"shop_{s.Id}","diamonds",s.Diamonds,s.Slot,1,true,null,null,s.Fragments,s.UpgradeFrom,s.Tier))];
}
