/*
 * Serves text entries 1434 through 1532, one static getter each, from slots in the shared
 * CachedTexts array. A getter calls eaj only when its slot holds null, passing the entry's index,
 * the start position of its text in the stored block, and the span of positions it covers. The
 * spans sit end to end with no gaps or overlaps: each start equals the previous start plus the
 * previous span. This run therefore covers positions 40273 up to, but not including, 41494.
 */
namespace App.Resources {
    internal partial class StringTable {
        /// <summary>
        /// The index 1434 appears twice in the body and both must stay equal. It is the CachedTexts
        /// slot that is checked and also eaj's first argument. The ?? operator returns a non-null
        /// slot without calling eaj. While the slot reads null, every call goes to eaj again.
        /// </summary>
        public static string GetCachedString1434() {
            // The third argument is written as a sum, but only the total reaches eaj, here 39.
            // That total sets where entry 1435 starts: 40273 + 39 = 40312. Resizing any entry
            // means moving the start of every later entry by the same amount, or the ranges will
            // overlap or leave gaps.
            return CachedTexts[1434] ?? eaj(1434, 40273, 38 + 1);
        }

        /// <summary>
        /// This is the only span written as N + 0. Its total, 30, is still what is passed and what
        /// the next start counts from: 40312 + 30 = 40342.
        /// </summary>
        public static string GetCachedString1435() {
            return CachedTexts[1435] ?? eaj(1435, 40312, 30 + 0);
        }

        /// <summary>
        /// At 82 (81 + 1), this is the largest span in this run, so the next entry starts at 40342
        /// + 82 = 40424.
        /// </summary>
        public static string GetCachedString1436() {
            return CachedTexts[1436] ?? eaj(1436, 40342, 81 + 1);
        }

        /// <summary>
        /// Start 40424 follows from the entry above. Span 7 then puts entry 1438 at 40424 + 7 =
        /// 40431.
        /// </summary>
        public static string GetCachedString1437() {
            return CachedTexts[1437] ?? eaj(1437, 40424, 6 + 1);
        }

        public static string GetCachedString1438() {
            return CachedTexts[1438] ?? eaj(1438, 40431, 18 + 1);
        }

        public static string GetCachedString1439() {
            return CachedTexts[1439] ?? eaj(1439, 40450, 8 + 1);
        }

        /// <summary>
        /// Span 13 from start 40459 gives 40472, which is exactly where entry 1441 begins.
        /// </summary>
        public static string GetCachedString1440() {
            return CachedTexts[1440] ?? eaj(1440, 40459, 12 + 1);
        }

        public static string GetCachedString1441() {
            return CachedTexts[1441] ?? eaj(1441, 40472, 19 + 1);
        }

        /// <summary>
        /// Entries 1442 and 1443 both span 2, so the starts step 40492, 40494, 40496.
        /// </summary>
        public static string GetCachedString1442() {
            return CachedTexts[1442] ?? eaj(1442, 40492, 1 + 1);
        }

        public static string GetCachedString1443() {
            return CachedTexts[1443] ?? eaj(1443, 40494, 1 + 1);
        }

        public static string GetCachedString1444() {
            return CachedTexts[1444] ?? eaj(1444, 40496, 13 + 1);
        }

        public static string GetCachedString1445() {
            return CachedTexts[1445] ?? eaj(1445, 40510, 6 + 1);
        }

        public static string GetCachedString1446() {
            return CachedTexts[1446] ?? eaj(1446, 40517, 8 + 1);
        }

        public static string GetCachedString1447() {
            return CachedTexts[1447] ?? eaj(1447, 40526, 5 + 1);
        }

        public static string GetCachedString1448() {
            return CachedTexts[1448] ?? eaj(1448, 40532, 16 + 1);
        }

        public static string GetCachedString1449() {
            return CachedTexts[1449] ?? eaj(1449, 40549, 16 + 1);
        }

        public static string GetCachedString1450() {
            return CachedTexts[1450] ?? eaj(1450, 40566, 5 + 1);
        }

        public static string GetCachedString1451() {
            return CachedTexts[1451] ?? eaj(1451, 40572, 3 + 1);
        }

        public static string GetCachedString1452() {
            return CachedTexts[1452] ?? eaj(1452, 40576, 7 + 1);
        }

        public static string GetCachedString1453() {
            return CachedTexts[1453] ?? eaj(1453, 40584, 7 + 1);
        }

        /// <summary>
        /// Span 28 (27 + 1) moves the next start from 40592 to 40620.
        /// </summary>
        public static string GetCachedString1454() {
            return CachedTexts[1454] ?? eaj(1454, 40592, 27 + 1);
        }

        public static string GetCachedString1455() {
            return CachedTexts[1455] ?? eaj(1455, 40620, 8 + 1);
        }

        public static string GetCachedString1456() {
            return CachedTexts[1456] ?? eaj(1456, 40629, 6 + 1);
        }

        /// <summary>
        /// Span 1 (0 + 1) is the smallest total in this run, so the entry covers the single
        /// position 40636.
        /// </summary>
        public static string GetCachedString1457() {
            return CachedTexts[1457] ?? eaj(1457, 40636, 0 + 1);
        }

        /// <summary>
        /// The start is 40637, one past the previous entry's start, because that entry spans
        /// exactly 1.
        /// </summary>
        public static string GetCachedString1458() {
            return CachedTexts[1458] ?? eaj(1458, 40637, 2 + 1);
        }

        public static string GetCachedString1459() {
            return CachedTexts[1459] ?? eaj(1459, 40640, 15 + 1);
        }

        public static string GetCachedString1460() {
            return CachedTexts[1460] ?? eaj(1460, 40656, 5 + 1);
        }

        public static string GetCachedString1461() {
            return CachedTexts[1461] ?? eaj(1461, 40662, 11 + 1);
        }

        /// <summary>
        /// Span 22 (21 + 1): 40674 + 22 = 40696, the start of entry 1463.
        /// </summary>
        public static string GetCachedString1462() {
            return CachedTexts[1462] ?? eaj(1462, 40674, 21 + 1);
        }

        public static string GetCachedString1463() {
            return CachedTexts[1463] ?? eaj(1463, 40696, 14 + 1);
        }

        public static string GetCachedString1464() {
            return CachedTexts[1464] ?? eaj(1464, 40711, 12 + 1);
        }

        public static string GetCachedString1465() {
            return CachedTexts[1465] ?? eaj(1465, 40724, 13 + 1);
        }

        public static string GetCachedString1466() {
            return CachedTexts[1466] ?? eaj(1466, 40738, 12 + 1);
        }

        public static string GetCachedString1467() {
            return CachedTexts[1467] ?? eaj(1467, 40751, 12 + 1);
        }

        public static string GetCachedString1468() {
            return CachedTexts[1468] ?? eaj(1468, 40764, 13 + 1);
        }

        public static string GetCachedString1469() {
            return CachedTexts[1469] ?? eaj(1469, 40778, 4 + 1);
        }

        public static string GetCachedString1470() {
            return CachedTexts[1470] ?? eaj(1470, 40783, 2 + 1);
        }

        /// <summary>
        /// Span 17 (16 + 1): 40786 + 17 = 40803, where entry 1472 begins.
        /// </summary>
        public static string GetCachedString1471() {
            return CachedTexts[1471] ?? eaj(1471, 40786, 16 + 1);
        }

        public static string GetCachedString1472() {
            return CachedTexts[1472] ?? eaj(1472, 40803, 10 + 1);
        }

        public static string GetCachedString1473() {
            return CachedTexts[1473] ?? eaj(1473, 40814, 12 + 1);
        }

        public static string GetCachedString1474() {
            return CachedTexts[1474] ?? eaj(1474, 40827, 12 + 1);
        }

        public static string GetCachedString1475() {
            return CachedTexts[1475] ?? eaj(1475, 40840, 3 + 1);
        }

        public static string GetCachedString1476() {
            return CachedTexts[1476] ?? eaj(1476, 40844, 6 + 1);
        }

        public static string GetCachedString1477() {
            return CachedTexts[1477] ?? eaj(1477, 40851, 4 + 1);
        }

        public static string GetCachedString1478() {
            return CachedTexts[1478] ?? eaj(1478, 40856, 6 + 1);
        }

        public static string GetCachedString1479() {
            return CachedTexts[1479] ?? eaj(1479, 40863, 5 + 1);
        }

        /// <summary>
        /// Span 15 (14 + 1) takes the next start to 40869 + 15 = 40884.
        /// </summary>
        public static string GetCachedString1480() {
            return CachedTexts[1480] ?? eaj(1480, 40869, 14 + 1);
        }

        public static string GetCachedString1481() {
            return CachedTexts[1481] ?? eaj(1481, 40884, 5 + 1);
        }

        public static string GetCachedString1482() {
            return CachedTexts[1482] ?? eaj(1482, 40890, 9 + 1);
        }

        public static string GetCachedString1483() {
            return CachedTexts[1483] ?? eaj(1483, 40900, 4 + 1);
        }

        public static string GetCachedString1484() {
            return CachedTexts[1484] ?? eaj(1484, 40905, 11 + 1);
        }

        public static string GetCachedString1485() {
            return CachedTexts[1485] ?? eaj(1485, 40917, 10 + 1);
        }

        public static string GetCachedString1486() {
            return CachedTexts[1486] ?? eaj(1486, 40928, 10 + 1);
        }

        public static string GetCachedString1487() {
            return CachedTexts[1487] ?? eaj(1487, 40939, 15 + 1);
        }

        public static string GetCachedString1488() {
            return CachedTexts[1488] ?? eaj(1488, 40955, 12 + 1);
        }

        public static string GetCachedString1489() {
            return CachedTexts[1489] ?? eaj(1489, 40968, 13 + 1);
        }

        public static string GetCachedString1490() {
            return CachedTexts[1490] ?? eaj(1490, 40982, 11 + 1);
        }

        public static string GetCachedString1491() {
            return CachedTexts[1491] ?? eaj(1491, 40994, 11 + 1);
        }

        /// <summary>
        /// Span 10 (9 + 1): 41006 + 10 = 41016, the start of entry 1493.
        /// </summary>
        public static string GetCachedString1492() {
            return CachedTexts[1492] ?? eaj(1492, 41006, 9 + 1);
        }

        public static string GetCachedString1493() {
            return CachedTexts[1493] ?? eaj(1493, 41016, 14 + 1);
        }

        public static string GetCachedString1494() {
            return CachedTexts[1494] ?? eaj(1494, 41031, 3 + 1);
        }

        public static string GetCachedString1495() {
            return CachedTexts[1495] ?? eaj(1495, 41035, 7 + 1);
        }

        public static string GetCachedString1496() {
            return CachedTexts[1496] ?? eaj(1496, 41043, 7 + 1);
        }

        public static string GetCachedString1497() {
            return CachedTexts[1497] ?? eaj(1497, 41051, 5 + 1);
        }

        public static string GetCachedString1498() {
            return CachedTexts[1498] ?? eaj(1498, 41057, 12 + 1);
        }

        public static string GetCachedString1499() {
            return CachedTexts[1499] ?? eaj(1499, 41070, 8 + 1);
        }

        public static string GetCachedString1500() {
            return CachedTexts[1500] ?? eaj(1500, 41079, 6 + 1);
        }

        public static string GetCachedString1501() {
            return CachedTexts[1501] ?? eaj(1501, 41086, 13 + 1);
        }

        /// <summary>
        /// Entries 1502 and 1503 both span 22, so their starts run 41100, 41122, and then 41144 for
        /// entry 1504.
        /// </summary>
        public static string GetCachedString1502() {
            return CachedTexts[1502] ?? eaj(1502, 41100, 21 + 1);
        }

        public static string GetCachedString1503() {
            return CachedTexts[1503] ?? eaj(1503, 41122, 21 + 1);
        }

        public static string GetCachedString1504() {
            return CachedTexts[1504] ?? eaj(1504, 41144, 20 + 1);
        }

        public static string GetCachedString1505() {
            return CachedTexts[1505] ?? eaj(1505, 41165, 10 + 1);
        }

        public static string GetCachedString1506() {
            return CachedTexts[1506] ?? eaj(1506, 41176, 3 + 1);
        }

        public static string GetCachedString1507() {
            return CachedTexts[1507] ?? eaj(1507, 41180, 6 + 1);
        }

        /// <summary>
        /// Span 17 (16 + 1) moves the next start from 41187 to 41204.
        /// </summary>
        public static string GetCachedString1508() {
            return CachedTexts[1508] ?? eaj(1508, 41187, 16 + 1);
        }

        public static string GetCachedString1509() {
            return CachedTexts[1509] ?? eaj(1509, 41204, 13 + 1);
        }

        public static string GetCachedString1510() {
            return CachedTexts[1510] ?? eaj(1510, 41218, 6 + 1);
        }

        public static string GetCachedString1511() {
            return CachedTexts[1511] ?? eaj(1511, 41225, 5 + 1);
        }

        public static string GetCachedString1512() {
            return CachedTexts[1512] ?? eaj(1512, 41231, 7 + 1);
        }

        /// <summary>
        /// Another one-position entry (0 + 1): 41239 + 1 = 41240, the start of entry 1514.
        /// </summary>
        public static string GetCachedString1513() {
            return CachedTexts[1513] ?? eaj(1513, 41239, 0 + 1);
        }

        public static string GetCachedString1514() {
            return CachedTexts[1514] ?? eaj(1514, 41240, 21 + 1);
        }

        public static string GetCachedString1515() {
            return CachedTexts[1515] ?? eaj(1515, 41262, 15 + 1);
        }

        public static string GetCachedString1516() {
            return CachedTexts[1516] ?? eaj(1516, 41278, 17 + 1);
        }

        public static string GetCachedString1517() {
            return CachedTexts[1517] ?? eaj(1517, 41296, 13 + 1);
        }

        public static string GetCachedString1518() {
            return CachedTexts[1518] ?? eaj(1518, 41310, 18 + 1);
        }

        public static string GetCachedString1519() {
            return CachedTexts[1519] ?? eaj(1519, 41329, 19 + 1);
        }

        /// <summary>
        /// Span 27 (26 + 1) is the widest after entry 1436's, taking the next start to 41349 + 27 =
        /// 41376.
        /// </summary>
        public static string GetCachedString1520() {
            return CachedTexts[1520] ?? eaj(1520, 41349, 26 + 1);
        }

        public static string GetCachedString1521() {
            return CachedTexts[1521] ?? eaj(1521, 41376, 22 + 1);
        }

        public static string GetCachedString1522() {
            return CachedTexts[1522] ?? eaj(1522, 41399, 6 + 1);
        }

        public static string GetCachedString1523() {
            return CachedTexts[1523] ?? eaj(1523, 41406, 5 + 1);
        }

        public static string GetCachedString1524() {
            return CachedTexts[1524] ?? eaj(1524, 41412, 10 + 1);
        }

        public static string GetCachedString1525() {
            return CachedTexts[1525] ?? eaj(1525, 41423, 9 + 1);
        }

        /// <summary>
        /// Entries 1526 and 1527 both span 8, so their starts step 41433, 41441, 41449.
        /// </summary>
        public static string GetCachedString1526() {
            return CachedTexts[1526] ?? eaj(1526, 41433, 7 + 1);
        }

        public static string GetCachedString1527() {
            return CachedTexts[1527] ?? eaj(1527, 41441, 7 + 1);
        }

        public static string GetCachedString1528() {
            return CachedTexts[1528] ?? eaj(1528, 41449, 5 + 1);
        }

        public static string GetCachedString1529() {
            return CachedTexts[1529] ?? eaj(1529, 41455, 8 + 1);
        }

        public static string GetCachedString1530() {
            return CachedTexts[1530] ?? eaj(1530, 41464, 7 + 1);
        }

        public static string GetCachedString1531() {
            return CachedTexts[1531] ?? eaj(1531, 41472, 11 + 1);
        }

        /// <summary>
        /// This is the last getter here. It covers positions 41484 through 41493, since 41484 + 10
        /// = 41494. Its start shifts whenever any earlier span in this run changes.
        /// </summary>
        public static string GetCachedString1532() {
            return CachedTexts[1532] ?? eaj(1532, 41484, 9 + 1);
        }
    }
}
