/*
 * Reverses the order of Arabic runs inside a StringBuilder in place, and keeps static tables of
 * Arabic code points with their final, initial, medial and isolated forms. On first use of the
 * type, the field initializers fill the tables. The static constructor then copies lookupArray
 * into arabicArray, sorts it with QuickSort and records where its leading zeros end, so that
 * BinarySearch can find any listed code point. IsArabic and the set tests query those sorted
 * arrays. ArabicReverse walks the builder and grows each run that starts with an Arabic character
 * over punctuation, digits and separators. It flips parentheses and pre-reverses digit runs, then
 * reverses the whole run with StringReverse.
 */
using System.Text;
using System;

namespace PriroNex
{
    /// <summary>
    /// Holds only static members; the private constructor below keeps it from being instantiated.
    /// </summary>
    public sealed class Arabization
    {
        /// <summary>
        /// Runs once before the type is first used, after the static field initializers, so
        /// lookupArray and the sets are already filled when it reads them.
        /// </summary>
        static Arabization()
        {
            // Flatten the lookup table into a single array of all known code points.
            arabicArray = new int[lookupArray.Length];
            // lookupArray.Length counts every cell of the 2-D array, rows times 5 columns, so
            // arabicArray holds the letter column as well as all four form columns, zeros
            // included.
            int columns = lookupArray.GetLength(1);
            for (int row = 0; row < lookupArray.GetLength(0); row++)
            {
                for (int col = 0; col < columns; col++)
                {
                    // Row-major copy: cell (row, col) lands at row*5+col; for example row 1,
                    // column 2 goes to index 7.
                    arabicArray[row * columns + col] = lookupArray[row, col];
                }
            }

            // Sort all relevant tables. Eventually, we could do this off-line, but a)
            // the nature of this class will always remain experimental, and b) the current on-line
            // sort actually takes only a few ticks (at least for the present small number of Arabic chars).
            QuickSort(arabicArray, 0, arabicArray.Length - 1);
            // Find first nonzero element in the sorted array; we'll use it later
            // to optimize some searches
            arabicSearchStart = 0;
            // After the ascending sort, every zero cell from the empty form columns sits at the
            // front. This loop stops at the first nonzero value, which exists because column 0 of
            // every row is nonzero. BinarySearch starts there when searching arabicArray, so 0 is
            // never reported as a known code point.
            while (arabicArray[arabicSearchStart] == 0)
                arabicSearchStart++;
        }


        private Arabization()
        {
        }

        #region BinarySearch related functions

        /// <summary>
        /// Column indexes into lookupArray and lamalefarray, matching the table header: column 0 is
        /// the base code point, then final, initial, medial and isolated.
        /// </summary>
        private const int endIdx = 1;
        private const int iniIdx = 2;
        private const int midIdx = 3;
        private const int isoIdx = 4;

        /// <summary>
        /// Every cell of lookupArray, sorted ascending. Duplicates remain, for example 0x640
        /// appears five times, which does not matter for a membership test.
        /// </summary>
        private static readonly int[] arabicArray;
        /// <summary>
        /// Index of the first nonzero entry in arabicArray, set once by the static constructor.
        /// </summary>
        private static readonly int arabicSearchStart;

        /// <summary>
        /// Same five-column layout as lookupArray, keyed by the four alef variants named in its row
        /// comments; in each row the final and medial cells match, as do the initial and isolated
        /// cells.
        /// </summary>
        private static readonly int[,] lamalefarray = new int[,] {
			            {0x622, 0xFEF6, 0xFEF5, 0xFEF6, 0xFEF5}, //alef madda
			            {0x623, 0xFEF8, 0xFEF7, 0xFEF8, 0xFEF7}, //alef hamza up
			            {0x625, 0xFEFA, 0xFEF9, 0xFEFA, 0xFEF9}, //alef hamza down
			            {0x627, 0xFEFC, 0xFEFB, 0xFEFC, 0xFEFB}, //alef  
			            };

        /// <summary>
        /// A constant, so it can serve both as a lookupArray row key and as a set1 member.
        /// </summary>
        private const int lamUnicode = 0x644;

        /// <summary>
        /// One row per code point from 0x621 up to 0x6F9 in ascending order. Rows of zeros list no
        /// positional forms, and some rows map the character to itself in every position. Only the
        /// flattened, sorted copy arabicArray is searched, so a value found in any column counts as
        /// Arabic for IsArabic.
        /// </summary>
        private static readonly int[,] lookupArray = new int[,] {
        // Letter    Final   Initial Medial  Isolated
			            {0x621, 0xFE80, 0xFE80, 0xFE80, 0xFE80}, //hamza
			            {0x622, 0xFE82, 0xFE81, 0xFE82, 0xFE81}, //alef madda
			            {0x623, 0xFE84, 0xFE83, 0xFE84, 0xFE83}, //alef hamza up
			            {0x624, 0xFE86, 0xFE85, 0xFE86, 0xFE85}, //waw hamza
			            {0x625, 0xFE88, 0xFE87, 0xFE88, 0xFE87}, //alef hamza down
			            {0x626, 0xFE8A, 0xFE8B, 0xFE8C, 0xFE89}, //yeh hamza
			            {0x627, 0xFE8E, 0xFE8D, 0xFE8E, 0xFE8D}, //alef  
			            {0x628, 0xFE90, 0xFE91, 0xFE92, 0xFE8F}, //beh
			            {0x629, 0xFE94, 0xFE93, 0xFE93, 0xFE93}, //teh marbuta
			            {0x62A, 0xFE96, 0xFE97, 0xFE98, 0xFE95}, //teh
			            {0x62B, 0xFE9A, 0xFE9B, 0xFE9C, 0xFE99}, //theh
			            {0x62C, 0xFE9E, 0xFE9F, 0xFEA0, 0xFE9D}, //jeem
			            {0x62D, 0xFEA2, 0xFEA3, 0xFEA4, 0xFEA1}, //hah
			            {0x62E, 0xFEA6, 0xFEA7, 0xFEA8, 0xFEA5}, //khah
			            {0x62F, 0xFEAA, 0xFEA9, 0xFEAA, 0xFEA9}, //dal
			            {0x630, 0xFEAC, 0xFEAB, 0xFEAC, 0xFEAB}, //thal
			            {0x631, 0xFEAE, 0xFEAD, 0xFEAE, 0xFEAD}, //reh
			            {0x632, 0xFEB0, 0xFEAF, 0xFEB0, 0xFEAF}, //zain
			            {0x633, 0xFEB2, 0xFEB3, 0xFEB4, 0xFEB1}, //seen
			            {0x634, 0xFEB6, 0xFEB7, 0xFEB8, 0xFEB5}, //sheen
			            {0x635, 0xFEBA, 0xFEBB, 0xFEBC, 0xFEB9}, //sad
			            {0x636, 0xFEBE, 0xFEBF, 0xFEC0, 0xFEBD}, //dad
			            {0x637, 0xFEC2, 0xFEC3, 0xFEC4, 0xFEC1}, //tah
			            {0x638, 0xFEC6, 0xFEC7, 0xFEC8, 0xFEC5}, //zah
			            {0x639, 0xFECA, 0xFECB, 0xFECC, 0xFEC9}, //ain
			            {0x63A, 0xFECE, 0xFECF, 0xFED0, 0xFECD}, //ghain
			            {0x63B, 0,      0,      0,      0     },
			            {0x63C, 0,      0,      0,      0     },
			            {0x63D, 0,      0,      0,      0     },
			            {0x63E, 0,      0,      0,      0     },
			            {0x63F, 0,      0,      0,      0     },
			            {0x640, 0x640, 0x640, 0x640, 0x640},     // Tatweel
			            {0x641, 0xFED2, 0xFED3, 0xFED4, 0xFED1}, //feh
			            {0x642, 0xFED6, 0xFED7, 0xFED8, 0xFED5}, //qaf
			            {0x643, 0xFEDA, 0xFEDB, 0xFEDC, 0xFED9}, //kaf
			            {lamUnicode, 0xFEDE, 0xFEDF, 0xFEE0, 0xFEDD}, //lam
			            {0x645, 0xFEE2, 0xFEE3, 0xFEE4, 0xFEE1}, //meem
			            {0x646, 0xFEE6, 0xFEE7, 0xFEE8, 0xFEE5}, //noon
			            {0x647, 0xFEEA, 0xFEEB, 0xFEEC, 0xFEE9}, //heh
			            {0x648, 0xFEEE, 0xFEED, 0xFEEE, 0xFEED}, //waw
			            {0x649, 0xFEF0, 0xFEEF, 0xFEF0, 0xFEEF}, //alef maksura
			            {0x64A, 0xFEF2, 0xFEF3, 0xFEF4, 0xFEF1}, //yeh
			            {0x64B, 0,      0,      0,      0     }, //fathatan
			            {0x64C, 0,      0,      0,      0     }, //dammatan
			            {0x64D, 0,      0,      0,      0     }, //kasratan
			            {0x64E, 0,      0,      0,      0     }, //fatha
			            {0x64F, 0,      0,      0,      0     }, //damma
			            {0x650, 0,      0,      0,      0     }, //kasra
			            {0x651, 0,      0,      0,      0     }, //shadda
			            {0x652, 0,      0,      0,      0     }, //sukun
			            {0x653, 0,      0,      0,      0     },
			            {0x654, 0,      0,      0,      0     },
			            {0x655, 0,      0,      0,      0     },
			            {0x656, 0,      0,      0,      0     },
			            {0x657, 0,      0,      0,      0     },
			            {0x658, 0,      0,      0,      0     },
			            {0x659, 0,      0,      0,      0     },
			            {0x65A, 0,      0,      0,      0     },
			            {0x65B, 0,      0,      0,      0     },
			            {0x65C, 0,      0,      0,      0     },
			            {0x65D, 0,      0,      0,      0     },
			            {0x65E, 0,      0,      0,      0     },
			            {0x65F, 0,      0,      0,      0     },
			            {0x660, 0x660,  0x660,  0x660,  0x660 }, //Eastern Arabic Numbers
			            {0x661, 0x661,  0x661,  0x661,  0x661 },
			            {0x662, 0x662,  0x662,  0x662,  0x662 },
			            {0x663, 0x663,  0x663,  0x663,  0x663 },
			            {0x664, 0x664,  0x664,  0x664,  0x664 },
			            {0x665, 0x665,  0x665,  0x665,  0x665 },
			            {0x666, 0x666,  0x666,  0x666,  0x666 },
			            {0x667, 0x667,  0x667,  0x667,  0x667 },
			            {0x668, 0x668,  0x668,  0x668,  0x668 },
			            {0x669, 0x669,  0x669,  0x669,  0x669 },
			            {0x66A, 0x66A,  0x66A,  0x66A,  0x66A },
			            {0x66B, 0x66B,  0x66B,  0x66B,  0x66B },
			            {0x66C, 0x66C,  0x66C,  0x66C,  0x66C },
			            {0x66D, 0x66D,  0x66D,  0x66D,  0x66D },
			            {0x66E, 0,      0,      0,      0     },
			            {0x66F, 0,      0,      0,      0     },
			            {0x670, 0,      0,      0,      0     },
			            {0x671, 0xFB51, 0xFB50, 0xFB51, 0xFB50},
			            {0x672, 0,      0,      0,      0     },
			            {0x673, 0,      0,      0,      0     },
			            {0x674, 0,      0,      0,      0     },
			            {0x675, 0,      0,      0,      0     },
			            {0x676, 0,      0,      0,      0     },
			            {0x677, 0,      0,      0,      0     },
			            {0x678, 0,      0,      0,      0     },
			            {0x679, 0xFB67, 0xFB68, 0xFB69, 0xFB66},
			            {0x67A, 0,      0,      0,      0     },
			            {0x67B, 0,      0,      0,      0     },
			            {0x67C, 0x67C,  0x67C,  0x67C,  0x67C },
			            {0x67D, 0,      0,      0,      0     },
			            {0x67E, 0xFB57, 0xFB58, 0xFB59, 0xFB56},
			            {0x67F, 0,      0,      0,      0     },
			            {0x680, 0,      0,      0,      0     },
			            {0x681, 0x681,  0x681,  0x681,  0x681 },
			            {0x682, 0,      0,      0,      0     },
			            {0x683, 0,      0,      0,      0     },
			            {0x684, 0,      0,      0,      0     },
			            {0x685, 0x685,  0x685,  0x685,  0x685 },
			            {0x686, 0xFB7B, 0xFB7C, 0xFB7D, 0xFB7A},
			            {0x687, 0,      0,      0,      0     },
			            {0x688, 0xFB89, 0xFB88, 0xFB89, 0xFB88},
			            {0x689, 0x689,  0x689,  0x689,  0x689 },
			            {0x68A, 0,      0,      0,      0     },
			            {0x68B, 0,      0,      0,      0     },
			            {0x68C, 0,      0,      0,      0     },
			            {0x68D, 0,      0,      0,      0     },
			            {0x68E, 0,      0,      0,      0     },
			            {0x68F, 0,      0,      0,      0     },
			            {0x690, 0,      0,      0,      0     },
			            {0x691, 0xFB8D, 0xFB8C, 0xFB8D, 0xFB8C},
			            {0x692, 0,      0,      0,      0     },
			            {0x693, 0x693,  0x693,  0x693,  0x693 },
			            {0x694, 0x694,  0x694,  0x694,  0x694 },
			            {0x695, 0x695,  0x695,  0x695,  0x695 },
			            {0x696, 0x696,  0x696,  0x696,  0x696 },
			            {0x697, 0,      0,      0,      0     },
			            {0x698, 0xFB8B, 0xFB8A, 0xFB8B, 0xFB8A},
			            {0x699, 0,      0,      0,      0     },
			            {0x69A, 0x69A,  0x69A,  0x69A,  0x69A },
			            {0x69B, 0,      0,      0,      0     },
			            {0x69C, 0,      0,      0,      0     },
			            {0x69D, 0,      0,      0,      0     },
			            {0x69E, 0,      0,      0,      0     },
			            {0x69F, 0,      0,      0,      0     },
			            {0x6A0, 0x6A0,  0x6A0,  0x6A0,  0x6A0 },
			            {0x6A1, 0,      0,      0,      0     },
			            {0x6A2, 0,      0,      0,      0     },
			            {0x6A3, 0,      0,      0,      0     },
			            {0x6A4, 0x6A4,  0x6A4,  0x6A4,  0x6A4 },
			            {0x6A5, 0,      0,      0,      0     },
			            {0x6A6, 0,      0,      0,      0     },
			            {0x6A7, 0,      0,      0,      0     },
			            {0x6A8, 0,      0,      0,      0     },
			            {0x6A9, 0xFB8F, 0xFB90, 0xFB91, 0xFB8E},
			            {0x6AA, 0,      0,      0,      0     },
			            {0x6AB, 0x6AB,  0x6AB,  0x6AB,  0x6AB },
			            {0x6AC, 0x6AC,  0x6AC,  0x6AC,  0x6AC },
			            {0x6AD, 0x6AD,  0x6AD,  0x6AD,  0x6AD },
			            {0x6AE, 0,      0,      0,      0     },
			            {0x6AF, 0xFB93, 0xFB94, 0xFB95, 0xFB92},
			            {0x6B0, 0,      0,      0,      0     },
			            {0x6B1, 0,      0,      0,      0     },
			            {0x6B2, 0,      0,      0,      0     },
			            {0x6B3, 0,      0,      0,      0     },
			            {0x6B4, 0,      0,      0,      0     },
			            {0x6B5, 0x6B5,  0x6B5,  0x6B5,  0x6B5 },
			            {0x6B6, 0x6B6,  0x6B6,  0x6B6,  0x6B6 },
			            {0x6B7, 0x6B7,  0x6B7,  0x6B7,  0x6B7 },
			            {0x6B8, 0,      0,      0,      0     },
			            {0x6B9, 0,      0,      0,      0     },
			            {0x6BA, 0xFB9F, 0xFB9E, 0xFB9F, 0xFB9E},
			            {0x6BB, 0,      0,      0,      0     },
			            {0x6BC, 0x6BC,  0x6BC,  0x6BC,  0x6BC },
			            {0x6BD, 0x6BD,  0x6BD,  0x6BD,  0x6BD },
			            {0x6BE, 0xFBAB, 0xFBAC, 0xFBAD, 0xFBAA},
			            {0x6BF, 0,      0,      0,      0     },
			            {0x6C0, 0x6C0,  0x6C0,  0x6C0,  0x6C0 },
			            {0x6C1, 0xFBA7, 0xFBA6, 0xFBA7, 0xFBA6},
			            {0x6C2, 0xFBA5, 0xFBA4, 0xFBA5, 0xFBA4},
			            {0x6C3, 0x6C3,  0x6C3,  0x6C3,  0x6C3 },
			            {0x6C4, 0,      0,      0,      0     },
			            {0x6C5, 0,      0,      0,      0     },
			            {0x6C6, 0x6C6,  0x6C6,  0x6C6,  0x6C6 },
			            {0x6C7, 0x6C7,  0x6C7,  0x6C7,  0x6C7 },
			            {0x6C8, 0x6C8,  0x6C8,  0x6C8,  0x6C8 },
			            {0x6C9, 0x6C9,  0x6C9,  0x6C9,  0x6C9 },
			            {0x6CA, 0,      0,      0,      0     },
			            {0x6CB, 0x6CB,  0x6CB,  0x6CB,  0x6CB },
			            {0x6CC, 0xFBFD, 0xFBFE, 0xFBFF, 0xFBFC},
			            {0x6CD, 0x6CD,  0x6CD,  0x6CD,  0x6CD },
			            {0x6CE, 0x6CE,  0x6CE,  0x6CE,  0x6CE },
			            {0x6CF, 0x6CF,  0x6CF,  0x6CF,  0x6CF },
			            {0x6D0, 0x6D0,  0x6D0,  0x6D0,  0x6D0 },
			            {0x6D1, 0x6D1,  0x6D1,  0x6D1,  0x6D1 },
			            {0x6D2, 0xFBAF, 0xFBAE, 0xFBAF, 0xFBAE},
			            {0x6D3, 0xFBB1, 0xFBB0, 0xFBB1, 0xFBB0},
			            {0x6D4, 0x6D4,  0x6D4,  0x6D4,  0x6D4 },
			            {0x6D5, 0x6D5,  0x6D5,  0x6D5,  0x6D5 },
			            {0x6D6, 0,      0,      0,      0     },
			            {0x6D7, 0,      0,      0,      0     },
			            {0x6D8, 0,      0,      0,      0     },
			            {0x6D9, 0,      0,      0,      0     },
			            {0x6DA, 0,      0,      0,      0     },
			            {0x6DB, 0,      0,      0,      0     },
			            {0x6DC, 0,      0,      0,      0     },
			            {0x6DD, 0,      0,      0,      0     },
			            {0x6DE, 0,      0,      0,      0     },
			            {0x6DF, 0,      0,      0,      0     },
			            {0x6E0, 0,      0,      0,      0     },
			            {0x6E1, 0,      0,      0,      0     },
			            {0x6E2, 0,      0,      0,      0     },
			            {0x6E3, 0,      0,      0,      0     },
			            {0x6E4, 0,      0,      0,      0     },
			            {0x6E5, 0,      0,      0,      0     },
			            {0x6E6, 0,      0,      0,      0     },
			            {0x6E7, 0,      0,      0,      0     },
			            {0x6E8, 0,      0,      0,      0     },
			            {0x6E9, 0,      0,      0,      0     },
			            {0x6EA, 0,      0,      0,      0     },
			            {0x6EB, 0,      0,      0,      0     },
			            {0x6EC, 0,      0,      0,      0     },
			            {0x6ED, 0,      0,      0,      0     },
			            {0x6EE, 0,      0,      0,      0     },
			            {0x6EF, 0,      0,      0,      0     },
			            {0x6F0, 0x6F0,  0x6F0,  0x6F0,  0x6F0 }, //Extended Arabic-Indic Numbers
			            {0x6F1, 0x6F1,  0x6F1,  0x6F1,  0x6F1 },
			            {0x6F2, 0x6F2,  0x6F2,  0x6F2,  0x6F2 },
			            {0x6F3, 0x6F3,  0x6F3,  0x6F3,  0x6F3 },
			            {0x6F4, 0x6F4,  0x6F4,  0x6F4,  0x6F4 },
			            {0x6F5, 0x6F5,  0x6F5,  0x6F5,  0x6F5 },
			            {0x6F6, 0x6F6,  0x6F6,  0x6F6,  0x6F6 },
			            {0x6F7, 0x6F7,  0x6F7,  0x6F7,  0x6F7 },
			            {0x6F8, 0x6F8,  0x6F8,  0x6F8,  0x6F8 },
			            {0x6F9, 0x6F9,  0x6F9,  0x6F9,  0x6F9 },
                };

        /// <summary>
        /// Must stay sorted ascending, as BinarySearch requires; a code point inserted out of order
        /// could be missed by lookups.
        /// </summary>
        private static readonly int[] set1 = new int[] { 0x626, 0x628, 0x62A, 0x62B, 0x62C, 0x62D, 0x62E, 0x633, 0x634, 0x635, 0x636, 0x637, 0x638, 0x639, 0x63A, 0x640, 0x641, 0x642, 0x643, lamUnicode, 0x645, 0x646, 0x647, 0x64A, 0x679, 0x67E, 0x686, 0x698, 0x6A9, 0x6AF, 0x6BE, 0x6CC };
        /// <summary>
        /// Also sorted ascending. In lookupArray every member here has its initial form equal to
        /// its isolated form, and its final form equal to its medial form except 0x629, whose
        /// medial matches its initial.
        /// </summary>
        private static readonly int[] set2 = new int[] { 0x622, 0x623, 0x624, 0x625, 0x627, 0x629, 0x62F, 0x630, 0x631, 0x632, 0x648, 0x649, 0x671, 0x688, 0x691, 0x6BA, 0x6C1, 0x6C2, 0x6C3, 0x6D2, 0x6D3 };

        /// <summary>
        /// Halving search over an ascending array. It returns the index of a matching entry, or the
        /// bitwise complement of the insertion point, so a result &gt;= 0 means found. Example:
        /// searching set2 for 0x628 narrows imin..imax from 0..20 to 0..9, 5..9, 5..6, then 5..4,
        /// and returns ~5 = -6, where 5 is the slot holding 0x629.
        /// </summary>
        private static int BinarySearch(int[] array, int val)
        {
            // The reference check matches only arabicArray itself, skipping its block of leading
            // zeros; any other array is searched from index 0.
            int imin = array == arabicArray? arabicSearchStart: 0;
            int imax = array.Length - 1;
            while (imin <= imax)
            {
                // Midpoint by shift; with these table sizes the sum stays far below int overflow.
                int imed = (imin + imax) >> 1;
                int cmped = array[imed];

                // With duplicates, whichever equal entry the halving reaches first is returned.
                if (cmped == val)
                    return imed;
                else
                {
                    if (cmped < val)
                        imin = imed + 1;
                    else
                        imax = imed - 1;
                }
            }

            // As per MSDN:
            // When this method returns, the arrayList is searched,
            // and either the zero-based index of value is returned
            // (if value is found) or a negative number, which is the
            // bitwise complement of the index of the next element
            // that is larger than value or, if there is no larger element,
            // the bitwise complement of Count

            return ~imin;
        }
        #endregion


        #region QuickSort

        /// <summary>
        /// Sorts array[left..right] in place, with both bounds inclusive. It partitions around the
        /// middle element, recurses into the smaller side and loops on the larger one, which keeps
        /// recursion depth logarithmic. Requires valid indexes with left &lt;= right, since the
        /// pivot is read before any check.
        /// </summary>
        private static void QuickSort(int[] array, int left, int right)
        {
            do
            {
                int i = left;
                int j = right;
                // Holds the pivot value, not its index: swaps may move the cell it came from, but
                // the scans compare against this copy.
                int x = array[(i + j) >> 1];

                do
                {
                    while (array[i] < x) i++;
                    while (x < array[j]) j--;
                    // The scans stop at values equal to the pivot, so they stay inside the range;
                    // once i passes j the partition is complete.
                    if (i > j) break;
                    // When i == j both point at a pivot-equal value, so no swap is needed, but
                    // both indexes still step on.
                    if (i < j)
                    {
                        int swap = array[i];
                        array[i] = array[j];
                        array[j] = swap;
                    }
                    i++;
                    j--;
                }
                while (i <= j);
                // Recurse into the shorter part and continue the outer loop on the longer one by
                // moving left or right. Example: for left=0 and right=9 ending with j=2 and i=3,
                // the part 0..2 is recursed and the loop continues with 3..9.
                if (j - left <= right - i)
                {
                    if (left < j) QuickSort(array, left, j);
                    left = i;
                }
                else
                {
                    if (i < right) QuickSort(array, i, right);
                    right = j;
                }
            }
            while (left < right);
        }
        #endregion


        #region Character Finders

        /// <summary>
        /// Stricter than IsCharArabic. The high byte must be 0x06, 0xFB or 0xFE, any code point
        /// from 0x660 to 0x66F or 0x6F0 to 0x6FF is rejected, and what remains must appear
        /// somewhere in lookupArray. Example: 0xFEDF passes the block test and is found in the lam
        /// row; 0x0041 fails the block test at once.
        /// </summary>
        private static bool IsArabic(char ch)
        {
            int uval = (Int32)ch;

            // Highest byte contains the language
            // e.g    0x06 == Arabic
            //        0x20 == punctuation

            if ((uval & 0xFF00) != 0x600 && (uval & 0xFF00) != 0xfe00 && (uval & 0xFF00) != 0xFB00)
                return false;

            // The character is a member of the Arabic Block; is it also a member of the number sub-Block?
            if (((uval & 0xFFF0) == 0x0660) || ((uval & 0xFFF0) == 0x06f0))
                return false;

            // Only the nonzero part of arabicArray is searched, starting at arabicSearchStart.
            return BinarySearch(arabicArray, uval) >= 0;
        }
        /// <summary>
        /// True only for the contiguous range from the hamza row to the yeh row of lookupArray; no
        /// table is consulted.
        /// </summary>
        private static bool IsGenericArabic(char ch)
        {
            int uval = (Int32)ch;

            return uval >= 0x621 && uval <= 0x64A;
        }

        private static bool IsInSet1(char ch)
        {
            // The char widens to int for the search; a found index means the code point is listed
            // in set1.
            return BinarySearch(set1, ch) >= 0;
        }

        private static bool IsInSet2(char ch)
        {
            // Same test against set2.
            return BinarySearch(set2, ch) >= 0;
        }
        #endregion

        #region Reverse Functions

        /// <summary>
        /// Reverses input[index .. index+length-1] in place by swapping mirrored pairs until the
        /// two positions meet. Example: index 2 and length 4 on "abCDEFgh" swap 2↔5, then 3↔4,
        /// giving "abFEDCgh"; the third step has j=1 &lt;= i=2 and stops. A length of 0 or 1
        /// changes nothing.
        /// </summary>
        private static void StringReverse(StringBuilder input, int index, int length)
        {
            for (int i = 0; i < length; i++)
            {
                int j = length - i - 1;
                if (j <= i)
                {
                    return;
                }

                char ch = input[index + j];
                input[index + j] = input[(i + index)];
                input[(i + index)] = ch;
            }
        }
        private static void StringReverse(StringBuilder input)
        {
            StringReverse(input, 0, input.Length);
        }
        /// <summary>
        /// Broader than IsArabic: accepts four whole blocks by range, including the digit rows and
        /// the Arabic Supplement, with no table lookup.
        /// </summary>
        private static bool IsCharArabic(char c)
        {
            // 1536-1791
            if (c >= 0x600 && c <= 0x6FF) return true;
            //Arabic Supplement
            //1872-1919
            if (c >= 0x750 && c <= 0x77F) return true;
            //ArabicPresentationForms_A
            //64336-64575
            if (c >= 0xFB50 && c <= 0xFC3F) return true;
            //  ArabicPresentationForms_B
            //65136-65276
            if (c >= 0xFE70 && c <= 0xFEFC) return true;
            return false;
        }

        /// <summary>
        /// Reverses each Arabic run in place. A run starts at an Arabic character and extends over
        /// Arabic characters, punctuation, numbers and separators; the first other character, such
        /// as a Latin letter, ends it. Digit runs are reversed first, so the whole-run reversal
        /// restores their order. Example with Arabic letters P and Q: "P Q 12" forms the run P,
        /// space, Q, space, 2, 1, which becomes "12 Q P".
        /// </summary>
        public static void ArabicReverse(StringBuilder input)
        {
            try
            {
                for (int i = 0; i < input.Length; i++)
                {
                    // A run must begin with an Arabic character; digits or punctuation before any
                    // Arabic character are left in place.
                    if (IsCharArabic(input[i]))
                    {
                        int length = 0;
                        // The bound check comes first so the scan stops at the end of the builder.
                        // Trailing spaces or punctuation after the last Arabic character are
                        // absorbed into the run and move to its front after reversal.
                        while (i + length < input.Length && (IsCharArabic(input[i + length])
                            || char.IsPunctuation(input[i + length]) || char.IsNumber(input[i + length]) || char.IsSeparator(input[i + length])))
                        {
                            // Each bracket becomes its opposite, so it still faces its partner
                            // after the run is reversed: "(x)" reversed alone would read ")x(".
                            if (input[i + length] == ')')
                                input[i + length] = '(';
                            else if (input[i + length] == '(')
                                input[i + length] = ')';
                            else if (char.IsNumber(input[i + length]))
                            {
                                // Arabic-Indic digits also satisfy char.IsNumber, and only the
                                // parenthesis checks come first, so every digit in the run takes
                                // this branch.
                                int numLen = 0;
                                while (i + length + numLen < input.Length && char.IsNumber(input[i + length + numLen]))
                                {
                                    numLen++;
                                }
                                // Pre-reverses the digit run; the whole-run reversal below turns
                                // it back.
                                StringReverse(input, i + length, numLen);
                                // Steps past the digit run; together with the length++ below,
                                // length advances by numLen. Example: at the digits "123", numLen
                                // is 3, so length grows by 2 here and by 1 below.
                                length += numLen - 1;
                            }
                            length++;
                        }
                        // Reverses the whole run, which also undoes the digit pre-reversal.
                        StringReverse(input, i, length);
                        // Moves i to the last character of the run, so the loop's i++ resumes
                        // right after it; length is at least 1 here because the starting character
                        // is Arabic.
                        i += (length - 1);
                    }
                }
            }
            catch
            {
            }
        }
        #endregion



        public static string Arabize(string input)
        {
            return (input);
        }
    }
}
