/*
 * Serves a fixed table of strings by cutting UTF-8 byte slices out of one shared array and
 * decoding each slice only the first time it is asked for. Every StringN accessor checks its own
 * Cache slot and, if the slot is null, passes its index, byte offset and byte length to Decode,
 * which converts the slice and stores the result. Data and Cache are shared static state and both
 * must be assigned before any accessor runs. Cache needs at least 366 slots and Data at least 4625
 * bytes. The slices are laid end to end without overlap, so each offset equals the previous offset
 * plus the previous length.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace Alsatix.Presentation
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	internal partial class Resources
	{
		/// <summary>
		/// Holds the encoded bytes of every string back to back, and the accessors only read from
		/// it. The last slice ends at byte 4624 (offset 4611 plus 14 bytes), so a shorter array
		/// makes the accessors near the end throw inside GetString. Bytes past 4624 are never read.
		/// Changing the array after a slot is filled does not refresh that slot, because the
		/// accessor returns the stored string without looking at Data again.
		/// </summary>
		internal static byte[] Data;
		/// <summary>
		/// Holds one slot per accessor, indexed 0 through 365, and the index is the number in the
		/// accessor's name. A null slot means the string has not been decoded yet. A filled slot is
		/// returned from then on. If this array is null or has fewer than 366 slots, the accessor
		/// throws before Decode is reached. Assigning a new array drops every stored string, so
		/// each one is decoded again on its next use.
		/// </summary>
		internal static string[] Cache;

		/// <summary>
		/// Decodes one slice and memoizes it. Index picks the Cache slot, while offset and length
		/// count bytes of Data, not characters. The caller's null-coalescing check is what keeps
		/// this to a single run per slot, so a direct call always decodes again and overwrites the
		/// slot. No lock is taken: two threads that both find the slot null each decode and each
		/// store, and the write that lands last is the one that stays.
		/// </summary>
		private static string Decode(int index, int offset, int length)
		{
			// Length counts bytes, so a slice with multi-byte UTF-8 sequences gives a string with
			// fewer characters than length. Encoding.UTF8 swaps invalid byte sequences for
			// replacement characters instead of throwing. A slice that runs past the end of Data
			// throws ArgumentOutOfRangeException before the slot is written, so the slot stays
			// null and the next call tries again.
			string str = Encoding.UTF8.GetString(Data, offset, length);
			// The string is stored before it is returned so that the accessor's ?? check finds a
			// non-null value next time. The caller gets the same object that now sits in the slot.
			Cache[index] = str;
			return str;
		}

		/// <summary>
		/// Starts the table at byte 0 and covers 172 bytes, 0 through 171, which is the longest
		/// slice of all.
		/// </summary>
		public static string String0()
		{
			// Decode runs only when the slot is null, so after the first call this returns the
			// stored string and does not read Data.
			return Cache[0] ?? Decode(0, 0, 172);
		}

		public static string String1()
		{
			// The offset 172 is 0 + 172, right where String0's slice ends. Its 16 bytes run from
			// 172 through 187.
			return Cache[1] ?? Decode(1, 172, 16);
		}

		public static string String2()
		{
			// The offset 188 is 172 + 16. The three bytes 188 through 190 make this one of the
			// shortest slices, and String3 starts at 191.
			return Cache[2] ?? Decode(2, 188, 3);
		}

		public static string String3()
		{
			return Cache[3] ?? Decode(3, 191, 13);
		}

		public static string String4()
		{
			return Cache[4] ?? Decode(4, 204, 10);
		}

		public static string String5()
		{
			return Cache[5] ?? Decode(5, 214, 13);
		}

		public static string String6()
		{
			return Cache[6] ?? Decode(6, 227, 21);
		}

		public static string String7()
		{
			return Cache[7] ?? Decode(7, 248, 16);
		}

		public static string String8()
		{
			return Cache[8] ?? Decode(8, 264, 9);
		}

		public static string String9()
		{
			return Cache[9] ?? Decode(9, 273, 16);
		}

		public static string String10()
		{
			return Cache[10] ?? Decode(10, 289, 13);
		}

		public static string String11()
		{
			return Cache[11] ?? Decode(11, 302, 19);
		}

		public static string String12()
		{
			return Cache[12] ?? Decode(12, 321, 7);
		}

		public static string String13()
		{
			return Cache[13] ?? Decode(13, 328, 5);
		}

		public static string String14()
		{
			return Cache[14] ?? Decode(14, 333, 4);
		}

		public static string String15()
		{
			return Cache[15] ?? Decode(15, 337, 4);
		}

		public static string String16()
		{
			return Cache[16] ?? Decode(16, 341, 7);
		}

		public static string String17()
		{
			return Cache[17] ?? Decode(17, 348, 6);
		}

		public static string String18()
		{
			return Cache[18] ?? Decode(18, 354, 5);
		}

		public static string String19()
		{
			return Cache[19] ?? Decode(19, 359, 5);
		}

		public static string String20()
		{
			return Cache[20] ?? Decode(20, 364, 7);
		}

		public static string String21()
		{
			// The length is zero, so GetString reads no bytes and returns an empty string. That
			// string is not null, so it is stored and returned on every later call just like a
			// longer string.
			return Cache[21] ?? Decode(21, 371, 0);
		}

		public static string String22()
		{
			// Shares offset 371 with String21. That slice is zero bytes long, so the two do not
			// overlap, and this one covers bytes 371 through 374.
			return Cache[22] ?? Decode(22, 371, 4);
		}

		public static string String23()
		{
			return Cache[23] ?? Decode(23, 375, 4);
		}

		public static string String24()
		{
			return Cache[24] ?? Decode(24, 379, 9);
		}

		public static string String25()
		{
			return Cache[25] ?? Decode(25, 388, 3);
		}

		public static string String26()
		{
			return Cache[26] ?? Decode(26, 391, 5);
		}

		public static string String27()
		{
			return Cache[27] ?? Decode(27, 396, 9);
		}

		public static string String28()
		{
			return Cache[28] ?? Decode(28, 405, 4);
		}

		public static string String29()
		{
			return Cache[29] ?? Decode(29, 409, 5);
		}

		public static string String30()
		{
			return Cache[30] ?? Decode(30, 414, 8);
		}

		public static string String31()
		{
			return Cache[31] ?? Decode(31, 422, 11);
		}

		public static string String32()
		{
			return Cache[32] ?? Decode(32, 433, 7);
		}

		public static string String33()
		{
			return Cache[33] ?? Decode(33, 440, 10);
		}

		public static string String34()
		{
			return Cache[34] ?? Decode(34, 450, 6);
		}

		public static string String35()
		{
			// This is a single-byte slice at 456. String36 then takes the two bytes 457 and 458,
			// and String37 the single byte 459.
			return Cache[35] ?? Decode(35, 456, 1);
		}

		public static string String36()
		{
			return Cache[36] ?? Decode(36, 457, 2);
		}

		public static string String37()
		{
			return Cache[37] ?? Decode(37, 459, 1);
		}

		public static string String38()
		{
			return Cache[38] ?? Decode(38, 460, 3);
		}

		public static string String39()
		{
			return Cache[39] ?? Decode(39, 463, 6);
		}

		public static string String40()
		{
			return Cache[40] ?? Decode(40, 469, 5);
		}

		public static string String41()
		{
			return Cache[41] ?? Decode(41, 474, 8);
		}

		public static string String42()
		{
			return Cache[42] ?? Decode(42, 482, 8);
		}

		public static string String43()
		{
			// Two 20-byte slices follow each other here: bytes 490 through 509 for this one and
			// 510 through 529 for String44, so String45 begins at 530.
			return Cache[43] ?? Decode(43, 490, 20);
		}

		public static string String44()
		{
			return Cache[44] ?? Decode(44, 510, 20);
		}

		public static string String45()
		{
			return Cache[45] ?? Decode(45, 530, 4);
		}

		public static string String46()
		{
			return Cache[46] ?? Decode(46, 534, 10);
		}

		public static string String47()
		{
			return Cache[47] ?? Decode(47, 544, 4);
		}

		public static string String48()
		{
			return Cache[48] ?? Decode(48, 548, 7);
		}

		public static string String49()
		{
			return Cache[49] ?? Decode(49, 555, 6);
		}

		public static string String50()
		{
			return Cache[50] ?? Decode(50, 561, 8);
		}

		public static string String51()
		{
			return Cache[51] ?? Decode(51, 569, 5);
		}

		public static string String52()
		{
			return Cache[52] ?? Decode(52, 574, 5);
		}

		public static string String53()
		{
			return Cache[53] ?? Decode(53, 579, 6);
		}

		public static string String54()
		{
			return Cache[54] ?? Decode(54, 585, 6);
		}

		public static string String55()
		{
			return Cache[55] ?? Decode(55, 591, 6);
		}

		public static string String56()
		{
			return Cache[56] ?? Decode(56, 597, 10);
		}

		public static string String57()
		{
			return Cache[57] ?? Decode(57, 607, 11);
		}

		public static string String58()
		{
			return Cache[58] ?? Decode(58, 618, 5);
		}

		public static string String59()
		{
			return Cache[59] ?? Decode(59, 623, 9);
		}

		public static string String60()
		{
			return Cache[60] ?? Decode(60, 632, 6);
		}

		public static string String61()
		{
			return Cache[61] ?? Decode(61, 638, 6);
		}

		public static string String62()
		{
			return Cache[62] ?? Decode(62, 644, 6);
		}

		public static string String63()
		{
			return Cache[63] ?? Decode(63, 650, 6);
		}

		public static string String64()
		{
			return Cache[64] ?? Decode(64, 656, 6);
		}

		public static string String65()
		{
			return Cache[65] ?? Decode(65, 662, 7);
		}

		public static string String66()
		{
			return Cache[66] ?? Decode(66, 669, 7);
		}

		public static string String67()
		{
			return Cache[67] ?? Decode(67, 676, 8);
		}

		public static string String68()
		{
			return Cache[68] ?? Decode(68, 684, 8);
		}

		public static string String69()
		{
			return Cache[69] ?? Decode(69, 692, 5);
		}

		public static string String70()
		{
			return Cache[70] ?? Decode(70, 697, 5);
		}

		public static string String71()
		{
			// Opens six 8-byte slices, String71 through String76, covering 702 through 749. The
			// seven 6-byte slices of String77 through String83 then fill 750 through 791.
			return Cache[71] ?? Decode(71, 702, 8);
		}

		public static string String72()
		{
			return Cache[72] ?? Decode(72, 710, 8);
		}

		public static string String73()
		{
			return Cache[73] ?? Decode(73, 718, 8);
		}

		public static string String74()
		{
			return Cache[74] ?? Decode(74, 726, 8);
		}

		public static string String75()
		{
			return Cache[75] ?? Decode(75, 734, 8);
		}

		public static string String76()
		{
			return Cache[76] ?? Decode(76, 742, 8);
		}

		public static string String77()
		{
			return Cache[77] ?? Decode(77, 750, 6);
		}

		public static string String78()
		{
			return Cache[78] ?? Decode(78, 756, 6);
		}

		public static string String79()
		{
			return Cache[79] ?? Decode(79, 762, 6);
		}

		public static string String80()
		{
			return Cache[80] ?? Decode(80, 768, 6);
		}

		public static string String81()
		{
			return Cache[81] ?? Decode(81, 774, 6);
		}

		public static string String82()
		{
			return Cache[82] ?? Decode(82, 780, 6);
		}

		public static string String83()
		{
			return Cache[83] ?? Decode(83, 786, 6);
		}

		public static string String84()
		{
			// Opens four 12-byte slices, String84 through String87, at 792, 804, 816 and 828. They
			// end at 839, and the five 10-byte slices String88 through String92 take 840 through
			// 889.
			return Cache[84] ?? Decode(84, 792, 12);
		}

		public static string String85()
		{
			return Cache[85] ?? Decode(85, 804, 12);
		}

		public static string String86()
		{
			return Cache[86] ?? Decode(86, 816, 12);
		}

		public static string String87()
		{
			return Cache[87] ?? Decode(87, 828, 12);
		}

		public static string String88()
		{
			return Cache[88] ?? Decode(88, 840, 10);
		}

		public static string String89()
		{
			return Cache[89] ?? Decode(89, 850, 10);
		}

		public static string String90()
		{
			return Cache[90] ?? Decode(90, 860, 10);
		}

		public static string String91()
		{
			return Cache[91] ?? Decode(91, 870, 10);
		}

		public static string String92()
		{
			return Cache[92] ?? Decode(92, 880, 10);
		}

		public static string String93()
		{
			return Cache[93] ?? Decode(93, 890, 17);
		}

		public static string String94()
		{
			return Cache[94] ?? Decode(94, 907, 14);
		}

		public static string String95()
		{
			// Covers the 23 bytes 921 through 943. This is the longest slice among the first
			// hundred accessors after String0.
			return Cache[95] ?? Decode(95, 921, 23);
		}

		public static string String96()
		{
			// Opens a run of seventeen 5-byte slices, String96 through String112. Inside the run
			// the offset is 944 + 5 × (N − 96), so String112 lands at 944 + 80 = 1024. The run
			// ends at byte 1028, and String113 takes 1029.
			return Cache[96] ?? Decode(96, 944, 5);
		}

		public static string String97()
		{
			return Cache[97] ?? Decode(97, 949, 5);
		}

		public static string String98()
		{
			return Cache[98] ?? Decode(98, 954, 5);
		}

		public static string String99()
		{
			return Cache[99] ?? Decode(99, 959, 5);
		}

		public static string String100()
		{
			return Cache[100] ?? Decode(100, 964, 5);
		}

		public static string String101()
		{
			return Cache[101] ?? Decode(101, 969, 5);
		}

		public static string String102()
		{
			return Cache[102] ?? Decode(102, 974, 5);
		}

		public static string String103()
		{
			return Cache[103] ?? Decode(103, 979, 5);
		}

		public static string String104()
		{
			return Cache[104] ?? Decode(104, 984, 5);
		}

		public static string String105()
		{
			return Cache[105] ?? Decode(105, 989, 5);
		}

		public static string String106()
		{
			return Cache[106] ?? Decode(106, 994, 5);
		}

		public static string String107()
		{
			return Cache[107] ?? Decode(107, 999, 5);
		}

		public static string String108()
		{
			return Cache[108] ?? Decode(108, 1004, 5);
		}

		public static string String109()
		{
			return Cache[109] ?? Decode(109, 1009, 5);
		}

		public static string String110()
		{
			return Cache[110] ?? Decode(110, 1014, 5);
		}

		public static string String111()
		{
			return Cache[111] ?? Decode(111, 1019, 5);
		}

		public static string String112()
		{
			return Cache[112] ?? Decode(112, 1024, 5);
		}

		public static string String113()
		{
			return Cache[113] ?? Decode(113, 1029, 8);
		}

		public static string String114()
		{
			return Cache[114] ?? Decode(114, 1037, 9);
		}

		public static string String115()
		{
			return Cache[115] ?? Decode(115, 1046, 4);
		}

		public static string String116()
		{
			return Cache[116] ?? Decode(116, 1050, 9);
		}

		public static string String117()
		{
			return Cache[117] ?? Decode(117, 1059, 4);
		}

		public static string String118()
		{
			// Takes the 18 bytes 1063 through 1080, and String119 starts at 1081.
			return Cache[118] ?? Decode(118, 1063, 18);
		}

		public static string String119()
		{
			return Cache[119] ?? Decode(119, 1081, 7);
		}

		public static string String120()
		{
			return Cache[120] ?? Decode(120, 1088, 10);
		}

		public static string String121()
		{
			return Cache[121] ?? Decode(121, 1098, 3);
		}

		public static string String122()
		{
			return Cache[122] ?? Decode(122, 1101, 3);
		}

		public static string String123()
		{
			return Cache[123] ?? Decode(123, 1104, 3);
		}

		public static string String124()
		{
			return Cache[124] ?? Decode(124, 1107, 4);
		}

		public static string String125()
		{
			// This two-byte slice covers 1111 and 1112, between the 4-byte slices of String124 and
			// String126.
			return Cache[125] ?? Decode(125, 1111, 2);
		}

		public static string String126()
		{
			return Cache[126] ?? Decode(126, 1113, 4);
		}

		public static string String127()
		{
			return Cache[127] ?? Decode(127, 1117, 6);
		}

		public static string String128()
		{
			return Cache[128] ?? Decode(128, 1123, 5);
		}

		public static string String129()
		{
			// Opens seven 9-byte slices, String129 through String135. String135 sits at 1128 + 6 ×
			// 9 = 1182, and the run ends at 1190, where String136 follows at 1191.
			return Cache[129] ?? Decode(129, 1128, 9);
		}

		public static string String130()
		{
			return Cache[130] ?? Decode(130, 1137, 9);
		}

		public static string String131()
		{
			return Cache[131] ?? Decode(131, 1146, 9);
		}

		public static string String132()
		{
			return Cache[132] ?? Decode(132, 1155, 9);
		}

		public static string String133()
		{
			return Cache[133] ?? Decode(133, 1164, 9);
		}

		public static string String134()
		{
			return Cache[134] ?? Decode(134, 1173, 9);
		}

		public static string String135()
		{
			return Cache[135] ?? Decode(135, 1182, 9);
		}

		public static string String136()
		{
			return Cache[136] ?? Decode(136, 1191, 6);
		}

		public static string String137()
		{
			return Cache[137] ?? Decode(137, 1197, 6);
		}

		public static string String138()
		{
			return Cache[138] ?? Decode(138, 1203, 16);
		}

		public static string String139()
		{
			return Cache[139] ?? Decode(139, 1219, 4);
		}

		public static string String140()
		{
			return Cache[140] ?? Decode(140, 1223, 3);
		}

		public static string String141()
		{
			return Cache[141] ?? Decode(141, 1226, 5);
		}

		public static string String142()
		{
			return Cache[142] ?? Decode(142, 1231, 5);
		}

		public static string String143()
		{
			return Cache[143] ?? Decode(143, 1236, 5);
		}

		public static string String144()
		{
			// Opens three 12-byte slices at 1241, 1253 and 1265. They end at 1276, so String147
			// begins at 1277.
			return Cache[144] ?? Decode(144, 1241, 12);
		}

		public static string String145()
		{
			return Cache[145] ?? Decode(145, 1253, 12);
		}

		public static string String146()
		{
			return Cache[146] ?? Decode(146, 1265, 12);
		}

		public static string String147()
		{
			return Cache[147] ?? Decode(147, 1277, 13);
		}

		public static string String148()
		{
			return Cache[148] ?? Decode(148, 1290, 13);
		}

		public static string String149()
		{
			return Cache[149] ?? Decode(149, 1303, 8);
		}

		public static string String150()
		{
			return Cache[150] ?? Decode(150, 1311, 8);
		}

		public static string String151()
		{
			return Cache[151] ?? Decode(151, 1319, 8);
		}

		public static string String152()
		{
			return Cache[152] ?? Decode(152, 1327, 14);
		}

		public static string String153()
		{
			return Cache[153] ?? Decode(153, 1341, 14);
		}

		public static string String154()
		{
			// Opens six 10-byte slices, String154 through String159, covering 1355 through 1414.
			// String160 begins at 1415.
			return Cache[154] ?? Decode(154, 1355, 10);
		}

		public static string String155()
		{
			return Cache[155] ?? Decode(155, 1365, 10);
		}

		public static string String156()
		{
			return Cache[156] ?? Decode(156, 1375, 10);
		}

		public static string String157()
		{
			return Cache[157] ?? Decode(157, 1385, 10);
		}

		public static string String158()
		{
			return Cache[158] ?? Decode(158, 1395, 10);
		}

		public static string String159()
		{
			return Cache[159] ?? Decode(159, 1405, 10);
		}

		public static string String160()
		{
			return Cache[160] ?? Decode(160, 1415, 15);
		}

		public static string String161()
		{
			return Cache[161] ?? Decode(161, 1430, 15);
		}

		public static string String162()
		{
			return Cache[162] ?? Decode(162, 1445, 18);
		}

		public static string String163()
		{
			return Cache[163] ?? Decode(163, 1463, 11);
		}

		public static string String164()
		{
			return Cache[164] ?? Decode(164, 1474, 8);
		}

		public static string String165()
		{
			return Cache[165] ?? Decode(165, 1482, 12);
		}

		public static string String166()
		{
			return Cache[166] ?? Decode(166, 1494, 12);
		}

		public static string String167()
		{
			return Cache[167] ?? Decode(167, 1506, 16);
		}

		public static string String168()
		{
			return Cache[168] ?? Decode(168, 1522, 5);
		}

		public static string String169()
		{
			return Cache[169] ?? Decode(169, 1527, 5);
		}

		public static string String170()
		{
			return Cache[170] ?? Decode(170, 1532, 11);
		}

		public static string String171()
		{
			return Cache[171] ?? Decode(171, 1543, 4);
		}

		public static string String172()
		{
			return Cache[172] ?? Decode(172, 1547, 26);
		}

		public static string String173()
		{
			// This 65-byte slice covers 1573 through 1637. It is the first of a stretch of long
			// slices that alternate with shorter ones up to String194.
			return Cache[173] ?? Decode(173, 1573, 65);
		}

		public static string String174()
		{
			return Cache[174] ?? Decode(174, 1638, 28);
		}

		public static string String175()
		{
			// Covers the 114 bytes 1666 through 1779. Because the length counts bytes, the decoded
			// string may have fewer than 114 characters.
			return Cache[175] ?? Decode(175, 1666, 114);
		}

		public static string String176()
		{
			return Cache[176] ?? Decode(176, 1780, 23);
		}

		public static string String177()
		{
			return Cache[177] ?? Decode(177, 1803, 98);
		}

		public static string String178()
		{
			return Cache[178] ?? Decode(178, 1901, 24);
		}

		public static string String179()
		{
			return Cache[179] ?? Decode(179, 1925, 76);
		}

		public static string String180()
		{
			return Cache[180] ?? Decode(180, 2001, 32);
		}

		public static string String181()
		{
			// Covers the 159 bytes 2033 through 2191, the longest slice after String0, and
			// String182 starts at 2192.
			return Cache[181] ?? Decode(181, 2033, 159);
		}

		public static string String182()
		{
			return Cache[182] ?? Decode(182, 2192, 5);
		}

		public static string String183()
		{
			return Cache[183] ?? Decode(183, 2197, 10);
		}

		public static string String184()
		{
			return Cache[184] ?? Decode(184, 2207, 25);
		}

		public static string String185()
		{
			return Cache[185] ?? Decode(185, 2232, 132);
		}

		public static string String186()
		{
			return Cache[186] ?? Decode(186, 2364, 5);
		}

		public static string String187()
		{
			return Cache[187] ?? Decode(187, 2369, 24);
		}

		public static string String188()
		{
			// Covers 104 bytes from 2393 through 2496, and String189 starts at 2497.
			return Cache[188] ?? Decode(188, 2393, 104);
		}

		public static string String189()
		{
			return Cache[189] ?? Decode(189, 2497, 4);
		}

		public static string String190()
		{
			return Cache[190] ?? Decode(190, 2501, 8);
		}

		public static string String191()
		{
			return Cache[191] ?? Decode(191, 2509, 33);
		}

		public static string String192()
		{
			// Covers 129 bytes from 2542 through 2670, and String193 then takes the four bytes
			// 2671 through 2674.
			return Cache[192] ?? Decode(192, 2542, 129);
		}

		public static string String193()
		{
			return Cache[193] ?? Decode(193, 2671, 4);
		}

		public static string String194()
		{
			// Covers the 155 bytes 2675 through 2829. String195 follows at 2830 with seven bytes.
			return Cache[194] ?? Decode(194, 2675, 155);
		}

		public static string String195()
		{
			return Cache[195] ?? Decode(195, 2830, 7);
		}

		public static string String196()
		{
			// This single-byte slice is byte 2837, so String197 starts one byte later at 2838.
			return Cache[196] ?? Decode(196, 2837, 1);
		}

		public static string String197()
		{
			return Cache[197] ?? Decode(197, 2838, 8);
		}

		public static string String198()
		{
			return Cache[198] ?? Decode(198, 2846, 5);
		}

		public static string String199()
		{
			return Cache[199] ?? Decode(199, 2851, 4);
		}

		public static string String200()
		{
			return Cache[200] ?? Decode(200, 2855, 9);
		}

		public static string String201()
		{
			return Cache[201] ?? Decode(201, 2864, 7);
		}

		public static string String202()
		{
			return Cache[202] ?? Decode(202, 2871, 7);
		}

		public static string String203()
		{
			// Opens a run of twenty-three 8-byte slices, String203 through String225. The offset
			// is 2878 + 8 × (N − 203), so String225 lands at 2878 + 176 = 3054. The run ends at
			// 3061.
			return Cache[203] ?? Decode(203, 2878, 8);
		}

		public static string String204()
		{
			return Cache[204] ?? Decode(204, 2886, 8);
		}

		public static string String205()
		{
			return Cache[205] ?? Decode(205, 2894, 8);
		}

		public static string String206()
		{
			return Cache[206] ?? Decode(206, 2902, 8);
		}

		public static string String207()
		{
			return Cache[207] ?? Decode(207, 2910, 8);
		}

		public static string String208()
		{
			return Cache[208] ?? Decode(208, 2918, 8);
		}

		public static string String209()
		{
			return Cache[209] ?? Decode(209, 2926, 8);
		}

		public static string String210()
		{
			return Cache[210] ?? Decode(210, 2934, 8);
		}

		public static string String211()
		{
			return Cache[211] ?? Decode(211, 2942, 8);
		}

		public static string String212()
		{
			return Cache[212] ?? Decode(212, 2950, 8);
		}

		public static string String213()
		{
			return Cache[213] ?? Decode(213, 2958, 8);
		}

		public static string String214()
		{
			return Cache[214] ?? Decode(214, 2966, 8);
		}

		public static string String215()
		{
			return Cache[215] ?? Decode(215, 2974, 8);
		}

		public static string String216()
		{
			return Cache[216] ?? Decode(216, 2982, 8);
		}

		public static string String217()
		{
			return Cache[217] ?? Decode(217, 2990, 8);
		}

		public static string String218()
		{
			return Cache[218] ?? Decode(218, 2998, 8);
		}

		public static string String219()
		{
			return Cache[219] ?? Decode(219, 3006, 8);
		}

		public static string String220()
		{
			return Cache[220] ?? Decode(220, 3014, 8);
		}

		public static string String221()
		{
			return Cache[221] ?? Decode(221, 3022, 8);
		}

		public static string String222()
		{
			return Cache[222] ?? Decode(222, 3030, 8);
		}

		public static string String223()
		{
			return Cache[223] ?? Decode(223, 3038, 8);
		}

		public static string String224()
		{
			return Cache[224] ?? Decode(224, 3046, 8);
		}

		public static string String225()
		{
			return Cache[225] ?? Decode(225, 3054, 8);
		}

		public static string String226()
		{
			// Opens a run of twenty-two 10-byte slices, String226 through String247, starting at
			// 3062. String247 lands at 3062 + 210 = 3272, and the run ends at 3281.
			return Cache[226] ?? Decode(226, 3062, 10);
		}

		public static string String227()
		{
			return Cache[227] ?? Decode(227, 3072, 10);
		}

		public static string String228()
		{
			return Cache[228] ?? Decode(228, 3082, 10);
		}

		public static string String229()
		{
			return Cache[229] ?? Decode(229, 3092, 10);
		}

		public static string String230()
		{
			return Cache[230] ?? Decode(230, 3102, 10);
		}

		public static string String231()
		{
			return Cache[231] ?? Decode(231, 3112, 10);
		}

		public static string String232()
		{
			return Cache[232] ?? Decode(232, 3122, 10);
		}

		public static string String233()
		{
			return Cache[233] ?? Decode(233, 3132, 10);
		}

		public static string String234()
		{
			return Cache[234] ?? Decode(234, 3142, 10);
		}

		public static string String235()
		{
			return Cache[235] ?? Decode(235, 3152, 10);
		}

		public static string String236()
		{
			return Cache[236] ?? Decode(236, 3162, 10);
		}

		public static string String237()
		{
			return Cache[237] ?? Decode(237, 3172, 10);
		}

		public static string String238()
		{
			return Cache[238] ?? Decode(238, 3182, 10);
		}

		public static string String239()
		{
			return Cache[239] ?? Decode(239, 3192, 10);
		}

		public static string String240()
		{
			return Cache[240] ?? Decode(240, 3202, 10);
		}

		public static string String241()
		{
			return Cache[241] ?? Decode(241, 3212, 10);
		}

		public static string String242()
		{
			return Cache[242] ?? Decode(242, 3222, 10);
		}

		public static string String243()
		{
			return Cache[243] ?? Decode(243, 3232, 10);
		}

		public static string String244()
		{
			return Cache[244] ?? Decode(244, 3242, 10);
		}

		public static string String245()
		{
			return Cache[245] ?? Decode(245, 3252, 10);
		}

		public static string String246()
		{
			return Cache[246] ?? Decode(246, 3262, 10);
		}

		public static string String247()
		{
			return Cache[247] ?? Decode(247, 3272, 10);
		}

		public static string String248()
		{
			// Two 12-byte slices, at 3282 and 3294, sit between the 10-byte run and the 6-byte run
			// that follows.
			return Cache[248] ?? Decode(248, 3282, 12);
		}

		public static string String249()
		{
			return Cache[249] ?? Decode(249, 3294, 12);
		}

		public static string String250()
		{
			// Opens a run of sixteen 6-byte slices, String250 through String265. String265 lands
			// at 3306 + 15 × 6 = 3396, the run ends at 3401, and String266 begins at 3402.
			return Cache[250] ?? Decode(250, 3306, 6);
		}

		public static string String251()
		{
			return Cache[251] ?? Decode(251, 3312, 6);
		}

		public static string String252()
		{
			return Cache[252] ?? Decode(252, 3318, 6);
		}

		public static string String253()
		{
			return Cache[253] ?? Decode(253, 3324, 6);
		}

		public static string String254()
		{
			return Cache[254] ?? Decode(254, 3330, 6);
		}

		public static string String255()
		{
			return Cache[255] ?? Decode(255, 3336, 6);
		}

		public static string String256()
		{
			return Cache[256] ?? Decode(256, 3342, 6);
		}

		public static string String257()
		{
			return Cache[257] ?? Decode(257, 3348, 6);
		}

		public static string String258()
		{
			return Cache[258] ?? Decode(258, 3354, 6);
		}

		public static string String259()
		{
			return Cache[259] ?? Decode(259, 3360, 6);
		}

		public static string String260()
		{
			return Cache[260] ?? Decode(260, 3366, 6);
		}

		public static string String261()
		{
			return Cache[261] ?? Decode(261, 3372, 6);
		}

		public static string String262()
		{
			return Cache[262] ?? Decode(262, 3378, 6);
		}

		public static string String263()
		{
			return Cache[263] ?? Decode(263, 3384, 6);
		}

		public static string String264()
		{
			return Cache[264] ?? Decode(264, 3390, 6);
		}

		public static string String265()
		{
			return Cache[265] ?? Decode(265, 3396, 6);
		}

		public static string String266()
		{
			// Covers the 17 bytes 3402 through 3418. After this point the lengths vary from one
			// accessor to the next, with no more fixed-width runs.
			return Cache[266] ?? Decode(266, 3402, 17);
		}

		public static string String267()
		{
			return Cache[267] ?? Decode(267, 3419, 4);
		}

		public static string String268()
		{
			return Cache[268] ?? Decode(268, 3423, 21);
		}

		public static string String269()
		{
			return Cache[269] ?? Decode(269, 3444, 22);
		}

		public static string String270()
		{
			return Cache[270] ?? Decode(270, 3466, 5);
		}

		public static string String271()
		{
			return Cache[271] ?? Decode(271, 3471, 9);
		}

		public static string String272()
		{
			return Cache[272] ?? Decode(272, 3480, 11);
		}

		public static string String273()
		{
			return Cache[273] ?? Decode(273, 3491, 10);
		}

		public static string String274()
		{
			return Cache[274] ?? Decode(274, 3501, 11);
		}

		public static string String275()
		{
			return Cache[275] ?? Decode(275, 3512, 15);
		}

		public static string String276()
		{
			// Covers the 26 bytes 3527 through 3552, the longest slice after String185.
			return Cache[276] ?? Decode(276, 3527, 26);
		}

		public static string String277()
		{
			return Cache[277] ?? Decode(277, 3553, 7);
		}

		public static string String278()
		{
			return Cache[278] ?? Decode(278, 3560, 10);
		}

		public static string String279()
		{
			return Cache[279] ?? Decode(279, 3570, 10);
		}

		public static string String280()
		{
			return Cache[280] ?? Decode(280, 3580, 25);
		}

		public static string String281()
		{
			return Cache[281] ?? Decode(281, 3605, 16);
		}

		public static string String282()
		{
			return Cache[282] ?? Decode(282, 3621, 6);
		}

		public static string String283()
		{
			return Cache[283] ?? Decode(283, 3627, 11);
		}

		public static string String284()
		{
			return Cache[284] ?? Decode(284, 3638, 19);
		}

		public static string String285()
		{
			return Cache[285] ?? Decode(285, 3657, 7);
		}

		public static string String286()
		{
			return Cache[286] ?? Decode(286, 3664, 11);
		}

		public static string String287()
		{
			return Cache[287] ?? Decode(287, 3675, 16);
		}

		public static string String288()
		{
			return Cache[288] ?? Decode(288, 3691, 19);
		}

		public static string String289()
		{
			return Cache[289] ?? Decode(289, 3710, 13);
		}

		public static string String290()
		{
			return Cache[290] ?? Decode(290, 3723, 11);
		}

		public static string String291()
		{
			return Cache[291] ?? Decode(291, 3734, 11);
		}

		public static string String292()
		{
			return Cache[292] ?? Decode(292, 3745, 9);
		}

		public static string String293()
		{
			return Cache[293] ?? Decode(293, 3754, 12);
		}

		public static string String294()
		{
			return Cache[294] ?? Decode(294, 3766, 7);
		}

		public static string String295()
		{
			// Covers the 23 bytes 3773 through 3795, and String296 begins at 3796.
			return Cache[295] ?? Decode(295, 3773, 23);
		}

		public static string String296()
		{
			return Cache[296] ?? Decode(296, 3796, 11);
		}

		public static string String297()
		{
			return Cache[297] ?? Decode(297, 3807, 14);
		}

		public static string String298()
		{
			return Cache[298] ?? Decode(298, 3821, 15);
		}

		public static string String299()
		{
			return Cache[299] ?? Decode(299, 3836, 9);
		}

		public static string String300()
		{
			return Cache[300] ?? Decode(300, 3845, 11);
		}

		public static string String301()
		{
			return Cache[301] ?? Decode(301, 3856, 10);
		}

		public static string String302()
		{
			return Cache[302] ?? Decode(302, 3866, 13);
		}

		public static string String303()
		{
			return Cache[303] ?? Decode(303, 3879, 9);
		}

		public static string String304()
		{
			return Cache[304] ?? Decode(304, 3888, 11);
		}

		public static string String305()
		{
			return Cache[305] ?? Decode(305, 3899, 11);
		}

		public static string String306()
		{
			return Cache[306] ?? Decode(306, 3910, 13);
		}

		public static string String307()
		{
			return Cache[307] ?? Decode(307, 3923, 10);
		}

		public static string String308()
		{
			return Cache[308] ?? Decode(308, 3933, 14);
		}

		public static string String309()
		{
			return Cache[309] ?? Decode(309, 3947, 9);
		}

		public static string String310()
		{
			return Cache[310] ?? Decode(310, 3956, 13);
		}

		public static string String311()
		{
			return Cache[311] ?? Decode(311, 3969, 10);
		}

		public static string String312()
		{
			return Cache[312] ?? Decode(312, 3979, 13);
		}

		public static string String313()
		{
			return Cache[313] ?? Decode(313, 3992, 7);
		}

		public static string String314()
		{
			return Cache[314] ?? Decode(314, 3999, 11);
		}

		public static string String315()
		{
			return Cache[315] ?? Decode(315, 4010, 16);
		}

		public static string String316()
		{
			// This two-byte slice holds bytes 4026 and 4027, and String317 starts at 4028.
			return Cache[316] ?? Decode(316, 4026, 2);
		}

		public static string String317()
		{
			return Cache[317] ?? Decode(317, 4028, 14);
		}

		public static string String318()
		{
			return Cache[318] ?? Decode(318, 4042, 13);
		}

		public static string String319()
		{
			return Cache[319] ?? Decode(319, 4055, 15);
		}

		public static string String320()
		{
			return Cache[320] ?? Decode(320, 4070, 9);
		}

		public static string String321()
		{
			return Cache[321] ?? Decode(321, 4079, 4);
		}

		public static string String322()
		{
			return Cache[322] ?? Decode(322, 4083, 19);
		}

		public static string String323()
		{
			return Cache[323] ?? Decode(323, 4102, 11);
		}

		public static string String324()
		{
			return Cache[324] ?? Decode(324, 4113, 14);
		}

		public static string String325()
		{
			return Cache[325] ?? Decode(325, 4127, 18);
		}

		public static string String326()
		{
			return Cache[326] ?? Decode(326, 4145, 15);
		}

		public static string String327()
		{
			return Cache[327] ?? Decode(327, 4160, 11);
		}

		public static string String328()
		{
			return Cache[328] ?? Decode(328, 4171, 16);
		}

		public static string String329()
		{
			return Cache[329] ?? Decode(329, 4187, 4);
		}

		public static string String330()
		{
			// Covers the 23 bytes 4191 through 4213. String335 later has the same length, at 4257
			// through 4279.
			return Cache[330] ?? Decode(330, 4191, 23);
		}

		public static string String331()
		{
			return Cache[331] ?? Decode(331, 4214, 9);
		}

		public static string String332()
		{
			return Cache[332] ?? Decode(332, 4223, 11);
		}

		public static string String333()
		{
			return Cache[333] ?? Decode(333, 4234, 12);
		}

		public static string String334()
		{
			return Cache[334] ?? Decode(334, 4246, 11);
		}

		public static string String335()
		{
			return Cache[335] ?? Decode(335, 4257, 23);
		}

		public static string String336()
		{
			return Cache[336] ?? Decode(336, 4280, 10);
		}

		public static string String337()
		{
			// Two 19-byte slices follow each other here, 4290 through 4308 and 4309 through 4327.
			return Cache[337] ?? Decode(337, 4290, 19);
		}

		public static string String338()
		{
			return Cache[338] ?? Decode(338, 4309, 19);
		}

		public static string String339()
		{
			return Cache[339] ?? Decode(339, 4328, 12);
		}

		public static string String340()
		{
			return Cache[340] ?? Decode(340, 4340, 12);
		}

		public static string String341()
		{
			return Cache[341] ?? Decode(341, 4352, 9);
		}

		public static string String342()
		{
			return Cache[342] ?? Decode(342, 4361, 21);
		}

		public static string String343()
		{
			return Cache[343] ?? Decode(343, 4382, 14);
		}

		public static string String344()
		{
			return Cache[344] ?? Decode(344, 4396, 14);
		}

		public static string String345()
		{
			return Cache[345] ?? Decode(345, 4410, 7);
		}

		public static string String346()
		{
			return Cache[346] ?? Decode(346, 4417, 7);
		}

		public static string String347()
		{
			return Cache[347] ?? Decode(347, 4424, 10);
		}

		public static string String348()
		{
			return Cache[348] ?? Decode(348, 4434, 8);
		}

		public static string String349()
		{
			return Cache[349] ?? Decode(349, 4442, 13);
		}

		public static string String350()
		{
			return Cache[350] ?? Decode(350, 4455, 12);
		}

		public static string String351()
		{
			// This single-byte slice is byte 4467, the last one-byte entry in the table.
			return Cache[351] ?? Decode(351, 4467, 1);
		}

		public static string String352()
		{
			return Cache[352] ?? Decode(352, 4468, 8);
		}

		public static string String353()
		{
			return Cache[353] ?? Decode(353, 4476, 9);
		}

		public static string String354()
		{
			return Cache[354] ?? Decode(354, 4485, 9);
		}

		public static string String355()
		{
			return Cache[355] ?? Decode(355, 4494, 9);
		}

		public static string String356()
		{
			return Cache[356] ?? Decode(356, 4503, 12);
		}

		public static string String357()
		{
			return Cache[357] ?? Decode(357, 4515, 21);
		}

		public static string String358()
		{
			return Cache[358] ?? Decode(358, 4536, 16);
		}

		public static string String359()
		{
			return Cache[359] ?? Decode(359, 4552, 4);
		}

		public static string String360()
		{
			// String359 and String360 are both 4 bytes long, at 4552 and 4556, so String361 begins
			// at 4560.
			return Cache[360] ?? Decode(360, 4556, 4);
		}

		public static string String361()
		{
			return Cache[361] ?? Decode(361, 4560, 17);
		}

		public static string String362()
		{
			return Cache[362] ?? Decode(362, 4577, 10);
		}

		public static string String363()
		{
			return Cache[363] ?? Decode(363, 4587, 17);
		}

		public static string String364()
		{
			return Cache[364] ?? Decode(364, 4604, 7);
		}

		public static string String365()
		{
			// This is the last slice, bytes 4611 through 4624. It sets the minimum size of both
			// arrays: Data needs 4611 + 14 = 4625 bytes, and Cache needs index 365, so it must
			// hold 366 slots.
			return Cache[365] ?? Decode(365, 4611, 14);
		}
	}
}
