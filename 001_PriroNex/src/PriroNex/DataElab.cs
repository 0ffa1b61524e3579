/*
 * Turns incoming scoreboard frames into display values. ElabData takes a frame whose prefix names
 * the message type, together with its already-split field list. ElabDataReiPro reads a fixed-width
 * 31-character frame by position. Both write Text or Value into shared App.ResourceData items and
 * push bib number, rank or run into App.DatabaseView. Frames marked for the blue side fill a
 * parallel set of Blue items, so two competitors can be shown at once. DataType names the
 * displayable items and GetTypeDataControlString labels them. Both parsers swallow every
 * exception, so a malformed frame stops partway and keeps its earlier writes.
 */
using PriroNex.Class;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlTypes;
using System.Linq;
using System.Text;
using System.Windows;

namespace PriroNex
{
    /// <summary>
    /// Classe di utilità che si occupa elaborazione dati
    /// </summary>
    public class DataElab
    {
        private const string SEPARATOR_CHAR = "#$#";
        /// <summary>
        /// Record-type codes compared with the character at index 8 of a ReiPro frame. Among the
        /// uppercase codes, A, B, C, E, T and S take the running-time path, where only a tenths
        /// digit or blanks follow the seconds. D is not in that list, so its frames get the full
        /// fraction digits, like a finished time.
        /// </summary>
        private const char SER_SHOW_RUN_MANCHE = 'A'; //!< tempo run
        private const char SER_SHOW_RUN_TOTAL = 'B'; //!< tempo totale
        private const char SER_SHOW_RUN_LAP = 'C'; //!< tempo lap        
        private const char SER_SHOW_RUN_DYNAMIC = 'D'; //!< punteggio dinamico
        private const char SER_SHOW_RUN_GUNDERSEN = 'E'; //!< punteggio Gundersen
        /// <summary>
        /// P and the lowercase p both store the signed point value in the Penalty item.
        /// </summary>
        private const char SER_SHOW_RUN_PENALTY = 'P'; //!< penalty (trickpoints)
        /// <summary>
        /// T, S, t and s send the formatted time to Gap or GapBlue instead of Time, and leave
        /// TimeMilliseconds untouched.
        /// </summary>
        private const char SER_SHOW_RUN_GAP = 'T'; //!< Gap (fondo nordico)
        /// <summary>
        /// S and s also get a minus sign placed in the blank column just left of the first printed
        /// character.
        /// </summary>
        private const char SER_SHOW_RUN_GAP_NEG = 'S'; //!< Gap negativo (fondo nordico)
        /// <summary>
        /// K and k go through the corrected-time branch, whose result lands only in ModifiedTime.
        /// </summary>
        private const char SER_SHOW_RUN_CORR_TIME = 'K'; //!< tempo corretto
        /// <summary>
        /// J and j share the penalty parsing of P but end in PenaltyImp.
        /// </summary>
        private const char SER_SHOW_RUN_PENALTY_IMP = 'J'; //!< Penalty imposed
        /// <summary>
        /// X and x share the same parsing and end in PenaltyTMax, the last arm of that three-way
        /// choice.
        /// </summary>
        private const char SER_SHOW_RUN_PENALTY_TMAX = 'X'; //!< Penalty Tmax

        /// <summary>
        /// For a, b and c the parser also calls RefreshDB(false) after storing the time. The other
        /// lowercase codes only update the display items.
        /// </summary>
        private const char SER_SHOW_NETTO_MANCHE = 'a'; // tempo richiesto in minuscolo a indica che è netto
        private const char SER_SHOW_NETTO_TOTAL = 'b';
        private const char SER_SHOW_NETTO_LAP = 'c';        
        private const char SER_SHOW_NETTO_DYNAMIC = 'd';
        private const char SER_SHOW_NETTO_GUNDERSEN = 'e';
        /// <summary>
        /// Although its name differs from the pattern, p is handled exactly like P.
        /// </summary>
        private const char SER_SHOW_TOTAL_PENALTY = 'p';
        private const char SER_SHOW_NETTO_GAP = 't';
        private const char SER_SHOW_NETTO_GAP_NEG = 's';
        private const char SER_SHOW_NETTO_CORR_TIME = 'k';
        private const char SER_SHOW_NETTO_PENALTY_IMP = 'j';
        private const char SER_SHOW_NETTO_PENALTY_TMAX = 'x';

        /// <summary>
        /// Holds no state of its own. Every method reads and writes the application-wide
        /// App.ResourceData and App.DatabaseView, so any instance behaves the same.
        /// </summary>
        public DataElab()
        {
        }

        /// <summary>
        /// Dispatches on the prefix of data. datas must hold the separated fields of that same
        /// frame, and payload is read from index 1 upward, so index 0 is never read here. Most
        /// branches demand a minimum field count before indexing. A guarded frame that is too short
        /// fails its test and, since no later prefix matches it, writes nothing.
        /// </summary>
        public void ElabData(string data, List<string> datas)
        {
            // The empty catch turns any failure, such as an out-of-range index or a failed cast,
            // into a silent stop. Items assigned before the failing line keep their new values.
            try
            {
                // Prefixes are tested in order and the first match wins. Besides the structured
                // frames, $STARTT0 to $STARTT3 and $STARTL0/$STARTL1 store the whole raw frame
                // string, unsplit, into RankingCell, RankingLapCell, RankingHeatCell,
                // RankingLapHeatCell, StartListCell or StartListHeatCell. $STARTXT needs at least
                // 39 fields because its shortest path reads up to index 38.
                if (data.StartsWith("$STARTXT") && datas.Count > 38)
                {

                    // A second field of "2" marks a neighbours-only frame. It refreshes the best,
                    // previous and next competitor items from fields 16 to 32 and 36 to 38. It
                    // leaves the current competitor's items, the extra fields and DatabaseView
                    // alone.
                    if (datas[1] == "2")
                    {
                        ((DataElabItem)App.ResourceData["BestTimeNum"]).Text = datas[16];
                        ((DataElabItem)App.ResourceData["BestTimeNome"]).Text = datas[17];
                        ((DataElabItem)App.ResourceData["BestTimeNazione"]).Text = datas[18];
                        ((DataElabItem)App.ResourceData["BestTimeTime"]).Text = datas[19];
                        ((DataElabItem)App.ResourceData["BestTimeGap"]).Text = datas[20];
                        ((DataElabItem)App.ResourceData["PrevRank"]).Text = datas[21];
                        ((DataElabItem)App.ResourceData["PrevNum"]).Text = datas[22];
                        ((DataElabItem)App.ResourceData["PrevNome"]).Text = datas[23];
                        ((DataElabItem)App.ResourceData["PrevNazione"]).Text = datas[24];
                        ((DataElabItem)App.ResourceData["PrevTime"]).Text = datas[25];
                        ((DataElabItem)App.ResourceData["PrevGap"]).Text = datas[26];
                        ((DataElabItem)App.ResourceData["NextRank"]).Text = datas[27];
                        ((DataElabItem)App.ResourceData["NextNum"]).Text = datas[28];
                        ((DataElabItem)App.ResourceData["NextNome"]).Text = datas[29];
                        ((DataElabItem)App.ResourceData["NextNazione"]).Text = datas[30];
                        ((DataElabItem)App.ResourceData["NextTime"]).Text = datas[31];
                        ((DataElabItem)App.ResourceData["NextGap"]).Text = datas[32];
                        ((DataElabItem)App.ResourceData["BestTimeSocieta"]).Text = datas[36];
                        ((DataElabItem)App.ResourceData["PrevSocieta"]).Text = datas[37];
                        ((DataElabItem)App.ResourceData["SuccSocieta"]).Text = datas[38];
                    }
                    else
                    {
                        // Field 33 picks the side: "B" fills the Blue items, and any other value,
                        // including empty, fills the main items. The blue path writes only the
                        // competitor's own data. The best, previous and next neighbours are
                        // updated only by the main path and by the neighbours-only frame.
                        if (datas[33] == "B")
                        {
                            ((DataElabItem)App.ResourceData["NumberBlue"]).Text = datas[2];
                            ((DataElabItem)App.ResourceData["ImageBlue"]).Text = datas[2];
                            ((DataElabItem)App.ResourceData["NameBlue"]).Text = datas[3];
                            ((DataElabItem)App.ResourceData["NationBlue"]).Text = datas[6];
                            ((DataElabItem)App.ResourceData["ClubBlue"]).Text = datas[7];
                            ((DataElabItem)App.ResourceData["RankBlue"]).Text = datas[8];
                            ((DataElabItem)App.ResourceData["TotalTimeBlue"]).Text = datas[9];
                            ((DataElabItem)App.ResourceData["RunTimeBlue"]).Text = datas[10];
                            ((DataElabItem)App.ResourceData["LapTimeBlue"]).Text = datas[11];
                            ((DataElabItem)App.ResourceData["GapBlue"]).Text = datas[13];
                            ((DataElabItem)App.ResourceData["VelocitaStSpBlue"]).Text = datas[34];
                            ((DataElabItem)App.ResourceData["VelocitaLapBlue"]).Text = datas[35];
                            // Count > 43 guarantees that indices 39 to 43 exist, so a list of at
                            // least 44 items carries all five free fields. With 43 items none of
                            // them is written.
                            if (datas.Count > 43)
                            {
                                ((DataElabItem)App.ResourceData["Field1Blue"]).Text = datas[39];
                                ((DataElabItem)App.ResourceData["Field2Blue"]).Text = datas[40];
                                ((DataElabItem)App.ResourceData["Field3Blue"]).Text = datas[41];
                                ((DataElabItem)App.ResourceData["Field4Blue"]).Text = datas[42];
                                ((DataElabItem)App.ResourceData["Field5Blue"]).Text = datas[43];
                            }
                            // Which extras follow depends on Globals.Instance.StandardVersion.
                            // When it is false, two flags are read at 44 and 45; when it is true,
                            // the start order at 46 and more are read. For example, with
                            // StandardVersion set and 46 items, neither branch matches and no
                            // extras are written.
                            if (!Globals.Instance.StandardVersion && datas.Count >= 46)
                            {
                                ((DataElabItem)App.ResourceData["Flag1Blue"]).Text = datas[44];
                                ((DataElabItem)App.ResourceData["Flag2Blue"]).Text = datas[45];
                            }
                            else if (Globals.Instance.StandardVersion && datas.Count >= 47)
                            {
                                ((DataElabItem)App.ResourceData["OrderBlue"]).Text = datas[46];
                                // Fields 47 to 49 are read together once at least 50 items exist.
                                // Fields 47 and 48 become integer Values, and 49 stays text in
                                // CurrentMaxTime.
                                if (datas.Count >= 50)
                                {
                                    // A non-numeric or empty field 47 stores 0 rather than keeping
                                    // the previous value, so such a frame resets the blue
                                    // millisecond time.
                                    if (int.TryParse(datas[47], out int t))
                                    {
                                        ((DataElabItem)App.ResourceData["TimeMillisecondsBlue"]).Value = t;
                                    }
                                    else
                                    {
                                        ((DataElabItem)App.ResourceData["TimeMillisecondsBlue"]).Value = 0;
                                    }
                                    // MaxTimeMilliseconds, CurrentMaxTime, PenaltyImp and
                                    // PenaltyTMax have no Blue variant. The blue and main paths
                                    // write the same items, so whichever side's frame arrives last
                                    // sets them.
                                    if (int.TryParse(datas[48], out int m))
                                    {
                                        ((DataElabItem)App.ResourceData["MaxTimeMilliseconds"]).Value = m;
                                    }
                                    else
                                    {
                                        ((DataElabItem)App.ResourceData["MaxTimeMilliseconds"]).Value = 0;
                                    }
                                    ((DataElabItem)App.ResourceData["CurrentMaxTime"]).Text = datas[49];
                                }

                                // The imposed and Tmax penalties at 50 and 51 need at least 52
                                // items.
                                if (datas.Count >= 52)
                                {
                                    ((DataElabItem)App.ResourceData["PenaltyImp"]).Text = datas[50];
                                    ((DataElabItem)App.ResourceData["PenaltyTMax"]).Text = datas[51];
                                }
                                // Field 52 is taken only when 54 or more items arrive.
                                if (datas.Count >= 54)
                                {
                                    ((DataElabItem)App.ResourceData["GapPreviousRunBlue"]).Text = datas[52];
                                }
                            }

                            // The bib number is mirrored into DatabaseView as an integer. Text
                            // like "12A" or an empty field gives 0, while the NumberBlue and
                            // ImageBlue text items above keep the raw string.
                            if (int.TryParse(datas[2], out int iNumber))
                            {
                                // NumberBlue and RankBlue are the DatabaseView counterparts of
                                // Number and Rank. They are set here and by ElabDataReiPro for
                                // frames marked 'B'.
                                App.DatabaseView.NumberBlue = iNumber;
                            }
                            else
                            {
                                App.DatabaseView.NumberBlue = 0;
                            }
                            // Same rule for the rank: field 8 holding "3" gives 3, and a blank
                            // rank gives 0.
                            if (int.TryParse(datas[8], out int iRank))
                            {
                                App.DatabaseView.RankBlue = iRank;
                            }
                            else
                            {
                                App.DatabaseView.RankBlue = 0;
                            }
                        }
                        else
                        {
                            ((DataElabItem)App.ResourceData["Number"]).Text = datas[2];
                            ((DataElabItem)App.ResourceData["Image"]).Text = datas[2];
                            ((DataElabItem)App.ResourceData["Name"]).Text = datas[3];
                            ((DataElabItem)App.ResourceData["HorseName"]).Text = datas[5];
                            ((DataElabItem)App.ResourceData["Nation"]).Text = datas[6];
                            ((DataElabItem)App.ResourceData["Club"]).Text = datas[7];
                            ((DataElabItem)App.ResourceData["Rank"]).Text = datas[8];
                            ((DataElabItem)App.ResourceData["TotalTime"]).Text = datas[9];
                            ((DataElabItem)App.ResourceData["RunTime"]).Text = datas[10];
                            ((DataElabItem)App.ResourceData["LapTime"]).Text = datas[11];
                            ((DataElabItem)App.ResourceData["Gap"]).Text = datas[13];
                            ((DataElabItem)App.ResourceData["HorseName"]).Text = datas[5];
                            ((DataElabItem)App.ResourceData["Group"]).Text = datas[15];
                            ((DataElabItem)App.ResourceData["BestTimeNum"]).Text = datas[16];
                            ((DataElabItem)App.ResourceData["BestTimeNome"]).Text = datas[17];
                            ((DataElabItem)App.ResourceData["BestTimeNazione"]).Text = datas[18];
                            ((DataElabItem)App.ResourceData["BestTimeTime"]).Text = datas[19];
                            ((DataElabItem)App.ResourceData["BestTimeGap"]).Text = datas[20];
                            ((DataElabItem)App.ResourceData["PrevRank"]).Text = datas[21];
                            ((DataElabItem)App.ResourceData["PrevNum"]).Text = datas[22];
                            ((DataElabItem)App.ResourceData["PrevNome"]).Text = datas[23];
                            ((DataElabItem)App.ResourceData["PrevNazione"]).Text = datas[24];
                            ((DataElabItem)App.ResourceData["PrevTime"]).Text = datas[25];
                            ((DataElabItem)App.ResourceData["PrevGap"]).Text = datas[26];
                            ((DataElabItem)App.ResourceData["NextRank"]).Text = datas[27];
                            ((DataElabItem)App.ResourceData["NextNum"]).Text = datas[28];
                            ((DataElabItem)App.ResourceData["NextNome"]).Text = datas[29];
                            ((DataElabItem)App.ResourceData["NextNazione"]).Text = datas[30];
                            ((DataElabItem)App.ResourceData["NextTime"]).Text = datas[31];
                            ((DataElabItem)App.ResourceData["NextGap"]).Text = datas[32];
                            ((DataElabItem)App.ResourceData["VelocitaStSp"]).Text = datas[34];
                            ((DataElabItem)App.ResourceData["VelocitaLap"]).Text = datas[35];
                            ((DataElabItem)App.ResourceData["BestTimeSocieta"]).Text = datas[36];
                            ((DataElabItem)App.ResourceData["PrevSocieta"]).Text = datas[37];
                            ((DataElabItem)App.ResourceData["SuccSocieta"]).Text = datas[38];
                            // From here the main path mirrors the blue one using the unsuffixed
                            // items: five free fields with 44 or more items, then flags or start
                            // order depending on StandardVersion.
                            if (datas.Count > 43)
                            {
                                ((DataElabItem)App.ResourceData["Field1"]).Text = datas[39];
                                ((DataElabItem)App.ResourceData["Field2"]).Text = datas[40];
                                ((DataElabItem)App.ResourceData["Field3"]).Text = datas[41];
                                ((DataElabItem)App.ResourceData["Field4"]).Text = datas[42];
                                ((DataElabItem)App.ResourceData["Field5"]).Text = datas[43];
                            }
                            if (!Globals.Instance.StandardVersion && datas.Count >= 46)
                            {
                                ((DataElabItem)App.ResourceData["Flag1"]).Text = datas[44];
                                ((DataElabItem)App.ResourceData["Flag2"]).Text = datas[45];
                            }
                            else if (Globals.Instance.StandardVersion && datas.Count >= 47)
                            {
                                ((DataElabItem)App.ResourceData["Order"]).Text = datas[46];
                                // Unlike the blue path this writes TimeMilliseconds, but it shares
                                // MaxTimeMilliseconds and CurrentMaxTime with the blue side.
                                if (datas.Count >= 50)
                                {
                                    // Unparsable millisecond fields store 0 rather than keeping an
                                    // older value.
                                    if (int.TryParse(datas[47], out int t))
                                    {
                                        ((DataElabItem)App.ResourceData["TimeMilliseconds"]).Value = t;
                                    }
                                    else
                                    {
                                        ((DataElabItem)App.ResourceData["TimeMilliseconds"]).Value = 0;
                                    }
                                    if (int.TryParse(datas[48], out int m))
                                    {
                                        ((DataElabItem)App.ResourceData["MaxTimeMilliseconds"]).Value = m;
                                    }
                                    else
                                    {
                                        ((DataElabItem)App.ResourceData["MaxTimeMilliseconds"]).Value = 0;
                                    }
                                    ((DataElabItem)App.ResourceData["CurrentMaxTime"]).Text = datas[49];
                                }

                                if (datas.Count >= 52)
                                {
                                    ((DataElabItem)App.ResourceData["PenaltyImp"]).Text = datas[50];
                                    ((DataElabItem)App.ResourceData["PenaltyTMax"]).Text = datas[51];
                                }

                                // GapPreviousRun is read from index 52 under the same 54-item
                                // threshold as the blue path.
                                if (datas.Count >= 54)
                                {
                                    ((DataElabItem)App.ResourceData["GapPreviousRun"]).Text = datas[52];
                                }
                            }

                            // DatabaseView.Number and Rank get the parsed bib and rank, or 0 when
                            // a field is not an integer. ElabDataReiPro sets these same properties
                            // for fixed-width frames.
                            if (int.TryParse(datas[2], out int iNumber))
                            {
                                App.DatabaseView.Number = iNumber;
                            }
                            else
                            {
                                App.DatabaseView.Number = 0;
                            }
                            if (int.TryParse(datas[8], out int iRank))
                            {
                                App.DatabaseView.Rank = iRank;
                            }
                            else
                            {
                                App.DatabaseView.Rank = 0;
                            }
                        }
                    }
                }
                else if (data.StartsWith("$STARTXR") && datas.Count > 4)
                {
                    // Field 4 selects the side for the live time frame, and anything other than
                    // exactly "B" goes to the main items. Penalty and modified time are trimmed,
                    // while the time at index 1 is stored as sent. At least 5 items are required.
                    if (datas[4] != "B")
                    {
                        ((DataElabItem)App.ResourceData["Time"]).Text = datas[1];
                        ((DataElabItem)App.ResourceData["Penalty"]).Text = datas[2].Trim();
                        ((DataElabItem)App.ResourceData["ModifiedTime"]).Text = datas[3].Trim();
                        // With ten or more items and field 9 equal to "0", the database list is
                        // reloaded with RefreshDB(false), the same call that net-time ReiPro
                        // frames make. A shorter frame never triggers it.
                        if (datas.Count >= 10 && datas[9] == "0")
                        {
                            // comando di segnale de riferimento cambiato aggiorno db
                            App.DatabaseView.RefreshDB(false);
                        }
                    }
                    else
                    {
                        ((DataElabItem)App.ResourceData["TimeBlue"]).Text = datas[1];
                        ((DataElabItem)App.ResourceData["PenaltyBlue"]).Text = datas[2].Trim();
                        ((DataElabItem)App.ResourceData["ModifiedTimeBlue"]).Text = datas[3].Trim();
                        // Same refresh rule as the main side, so a blue frame can also trigger the
                        // reload.
                        if (datas.Count >= 10 && datas[9] == "0")
                        {
                            // comando di segnale de riferimento cambiato aggiorno db
                            App.DatabaseView.RefreshDB(false);
                        }
                    }
                }
                else if (data.StartsWith("$STARTXB") && datas.Count > 17)
                {
                    // A $STARTXB frame describes one competitor for the request list rather than
                    // the live display. Fields 2 to 15 fill the caption fields and field 17 is the
                    // bib used as the key, so at least 18 items are required.
                    CaptionElement ce = new();
                    ce.Number = datas[17];
                    ce.Name = datas[2];
                    ce.Nation = datas[3];
                    ce.HorseName = datas[4];
                    ce.Club = datas[5];
                    ce.Group = datas[6];
                    ce.TotalTime = datas[7];
                    ce.RunTime = datas[8];
                    ce.LapTime = datas[9];
                    ce.BestTimeTime = datas[10];
                    ce.FirstPhaseTime = datas[11];
                    ce.Gap = datas[12];
                    ce.ModifiedTime = datas[13];
                    ce.Lap = datas[14];
                    ce.Rank = datas[15];
                    // The lookup, replacement and append all happen inside one lock on the shared
                    // RequestList. This serializes the update with any other code that locks the
                    // same instance.
                    CaptionElements list = (CaptionElements)App.ResourceData["RequestList"];
                    lock (list)
                    {
                        // guardo di doppione e sostituisco
                        CaptionElement double_ce = list.Where(x => x.Number == ce.Number).LastOrDefault();
                        // Matching is by exact string, so "07" and "7" count as different bibs. A
                        // bib not yet present is appended at the end, keeping arrival order.
                        if (double_ce == null)
                        {
                            list.Add(ce);
                        }
                        else
                        {
                            // When the bib is already listed, the found entry is overwritten in
                            // place at its index. A repeated bib therefore keeps its position and
                            // the count does not grow.
                            int index = list.IndexOf(double_ce);
                            list[index] = ce;
                        }
                    }
                }
                else if (data.StartsWith("$STARTXA") && datas.Count > 16)
                {
                    // $STARTXAR fills the main items and every other $STARTXA frame fills the Blue
                    // ones, with the same positions: bib at 16, rank at 14. The blue variant skips
                    // the horse name at 3. Both write the shared BestTimeTime, FirstPhaseTime and
                    // RunningGroup items, so the later frame of either kind overwrites them. Fewer
                    // than 17 items skips the frame.
                    if (data.StartsWith("$STARTXAR"))
                    {
                        ((DataElabItem)App.ResourceData["Name"]).Text = datas[1];
                        ((DataElabItem)App.ResourceData["Nation"]).Text = datas[2];
                        ((DataElabItem)App.ResourceData["HorseName"]).Text = datas[3];
                        ((DataElabItem)App.ResourceData["Club"]).Text = datas[4];
                        ((DataElabItem)App.ResourceData["Group"]).Text = datas[5];
                        ((DataElabItem)App.ResourceData["TotalTime"]).Text = datas[6];
                        ((DataElabItem)App.ResourceData["RunTime"]).Text = datas[7];
                        ((DataElabItem)App.ResourceData["LapTime"]).Text = datas[8];
                        ((DataElabItem)App.ResourceData["BestTimeTime"]).Text = datas[9];
                        ((DataElabItem)App.ResourceData["FirstPhaseTime"]).Text = datas[10];
                        ((DataElabItem)App.ResourceData["Gap"]).Text = datas[11];
                        ((DataElabItem)App.ResourceData["Lap"]).Text = datas[13];
                        ((DataElabItem)App.ResourceData["Rank"]).Text = datas[14];
                        ((DataElabItem)App.ResourceData["RunningGroup"]).Text = datas[15];
                        ((DataElabItem)App.ResourceData["Number"]).Text = datas[16];
                        ((DataElabItem)App.ResourceData["Image"]).Text = datas[16];
                    }
                    else
                    {
                        ((DataElabItem)App.ResourceData["NameBlue"]).Text = datas[1];
                        ((DataElabItem)App.ResourceData["NationBlue"]).Text = datas[2];
                        ((DataElabItem)App.ResourceData["ClubBlue"]).Text = datas[4];
                        ((DataElabItem)App.ResourceData["GroupBlue"]).Text = datas[5];
                        ((DataElabItem)App.ResourceData["TotalTimeBlue"]).Text = datas[6];
                        ((DataElabItem)App.ResourceData["RunTimeBlue"]).Text = datas[7];
                        ((DataElabItem)App.ResourceData["LapTimeBlue"]).Text = datas[8];
                        ((DataElabItem)App.ResourceData["BestTimeTime"]).Text = datas[9];
                        ((DataElabItem)App.ResourceData["FirstPhaseTime"]).Text = datas[10];
                        ((DataElabItem)App.ResourceData["GapBlue"]).Text = datas[11];
                        ((DataElabItem)App.ResourceData["LapBlue"]).Text = datas[13];
                        ((DataElabItem)App.ResourceData["RankBlue"]).Text = datas[14];
                        ((DataElabItem)App.ResourceData["RunningGroup"]).Text = datas[15];
                        ((DataElabItem)App.ResourceData["NumberBlue"]).Text = datas[16];
                        ((DataElabItem)App.ResourceData["ImageBlue"]).Text = datas[16];
                    }
                }
                else if (data.StartsWith("$STARTXN") && datas.Count > 7)
                {
                    ((DataElabItem)App.ResourceData["SwimSex"]).Text = datas[1];
                    ((DataElabItem)App.ResourceData["SwimStyle"]).Text = datas[2];
                    ((DataElabItem)App.ResourceData["SwimCategory"]).Text = datas[3];
                    ((DataElabItem)App.ResourceData["SwimEvent"]).Text = datas[4];
                    ((DataElabItem)App.ResourceData["SwimLength"]).Text = datas[5];
                    ((DataElabItem)App.ResourceData["SwimHead"]).Text = datas[6];
                    ((DataElabItem)App.ResourceData["SwimLaps"]).Text = datas[7];
                }
                else if (data.StartsWith("$STARTXD"))
                {
                    ((DataElabItem)App.ResourceData["HorseMaxTime"]).Text = datas[1];
                    ((DataElabItem)App.ResourceData["HorseLimitTime"]).Text = datas[2];
                    ((DataElabItem)App.ResourceData["HorseMaxTime2"]).Text = datas[3];
                    ((DataElabItem)App.ResourceData["HorseLimitTime2"]).Text = datas[4];
                    ((DataElabItem)App.ResourceData["Run"]).Text = datas[5];
                    ((DataElabItem)App.ResourceData["Phase"]).Text = datas[6];
                    ((DataElabItem)App.ResourceData["RaceName"]).Text = datas[7];
                    // $STARTXD has no length check, so fields 1 to 7 are already written when this
                    // parse runs. A list shorter than 8 items throws at the first missing index,
                    // leaving earlier fields set. The run is kept as text for display and as an
                    // integer for DatabaseView, with non-numeric text giving run 0.
                    if (!int.TryParse(datas[5], out int iRun))
                    {
                        iRun = 0;
                    }
                    App.DatabaseView.Run = iRun;
                    // The race identifier at index 8 is optional; without it DatabaseView.IdRace
                    // keeps its previous value.
                    if (datas.Count > 8)
                    {
                        App.DatabaseView.IdRace = datas[8];
                    }
                }
                else if (data.StartsWith("$STARTXL0"))
                {
                    // $STARTXL0|3|Cartello|LOLO|TEMPO|MAX|COUNT|STYLE| x 4
                    ((DataElabItem)App.ResourceData["DiveNumber" + datas[1]]).Text = datas[2];
                    ((DataElabItem)App.ResourceData["DiveName" + datas[1]]).Text = datas[3];
                    ((DataElabItem)App.ResourceData["DiveTime" + datas[1]]).Text = datas[4];
                    ((DataElabItem)App.ResourceData["DiveBestTime" + datas[1]]).Text = datas[5];
                    ((DataElabItem)App.ResourceData["DiveCountdown" + datas[1]]).Text = datas[6];
                    ((DataElabItem)App.ResourceData["DiveCategory" + datas[1]]).Text = datas[7];
                }
                else if (data.StartsWith("$STARTT0"))
                {
                    ((DataElabItem)App.ResourceData["RankingCell"]).Text = data;
                }
                else if (data.StartsWith("$STARTT1"))
                {
                    ((DataElabItem)App.ResourceData["RankingLapCell"]).Text = data;
                }
                else if (data.StartsWith("$STARTL0"))
                {
                    ((DataElabItem)App.ResourceData["StartListCell"]).Text = data;
                }
                else if (data.StartsWith("$STARTT2"))
                {
                    ((DataElabItem)App.ResourceData["RankingHeatCell"]).Text = data;
                }
                else if (data.StartsWith("$STARTT3"))
                {
                    ((DataElabItem)App.ResourceData["RankingLapHeatCell"]).Text = data;
                }
                else if (data.StartsWith("$STARTL1"))
                {
                    ((DataElabItem)App.ResourceData["StartListHeatCell"]).Text = data;
                }
                else if (data.StartsWith("$STARTFR"))
                {
                    // $STARTFR carries no payload and only forces a database refresh with true,
                    // whereas the live-time and net-time paths pass false. The dive frames
                    // ($STARTXL0) handled above build their keys by appending field 1 to the base
                    // name, so field 1 must be the lane suffix.
                    App.DatabaseView.RefreshDB(true);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Identifies every value the display can be bound to. Most names equal the string keys
        /// ElabData and ElabDataReiPro write into App.ResourceData, such as Number, NumberBlue,
        /// SwimLaps and DiveTime3. The integer TimeMilliseconds and MaxTimeMilliseconds items
        /// written there have no member here. GetTypeDataControlString turns each member into a
        /// label.
        /// </summary>
        public enum DataType
        {
            /// <summary>
            /// The first six members match the raw-frame cells filled by $STARTT0 to $STARTT3 and
            /// $STARTL0/$STARTL1. These, together with TextFileCell and DatabaseCell, are the only
            /// members without a label and fall to the empty-string default.
            /// </summary>
            RankingCell,
            RankingLapCell,
            StartListCell,
            RankingHeatCell,
            RankingLapHeatCell,
            StartListHeatCell,
            TextFileCell,
            DatabaseCell,
            /// <summary>
            /// Caption members mirror the CaptionElement properties that $STARTXB frames fill for
            /// the request list; CaptionImage sits apart near the end.
            /// </summary>
            CaptionNumber,
            CaptionName,
            CaptionNation,
            CaptionHorseName,
            CaptionClub,
            CaptionGroup,
            CaptionTotalTime,
            CaptionRunTime,
            CaptionLapTime,
            CaptionBestTimeTime,
            CaptionFirstPhaseTime,
            CaptionGap,
            CaptionModifiedTime,
            CaptionLap,
            CaptionRank,
            /// <summary>
            /// From Number onward the members are single live values, most written directly by the
            /// parsers under the same name.
            /// </summary>
            Number,
            Time,
            Rank,
            Penalty,
            Run,
            Name,
            Nation,
            Club,
            Group,
            Lap,
            TotalTime,
            RunTime,
            LapTime,
            Gap,
            RunningGroup,
            HorseName,
            ModifiedTime,
            VelocitaStSp,
            VelocitaLap,
            Field1,
            Field2,
            Field3,
            Field4,
            Field5,
            Flag1,
            Flag2,
            HorseMaxTime,
            HorseLimitTime,
            HorseMaxTime2,
            HorseLimitTime2,
            FirstPhaseTime,
            Phase,
            RaceName,
            BestTimeTime,
            BestTimeNum,
            BestTimeNome,
            BestTimeNazione,
            BestTimeGap,
            BestTimeSocieta,
            PrevRank,
            PrevTime,
            PrevNum,
            PrevNome,
            PrevNazione,
            PrevGap,
            PrevSocieta,
            NextRank,
            NextTime,
            NextNum,
            NextNome,
            NextNazione,
            NextGap,
            SuccSocieta,
            /// <summary>
            /// The Blue block parallels the main items for the second competitor shown at the same
            /// time.
            /// </summary>
            NumberBlue,
            TimeBlue,
            RankBlue,
            PenaltyBlue,
            RunBlue,
            NameBlue,
            NationBlue,
            ClubBlue,
            GroupBlue,
            LapBlue,
            TotalTimeBlue,
            RunTimeBlue,
            LapTimeBlue,
            GapBlue,
            ModifiedTimeBlue,
            VelocitaStSpBlue,
            VelocitaLapBlue,
            Field1Blue,
            Field2Blue,
            Field3Blue,
            Field4Blue,
            Field5Blue,
            Flag1Blue,
            Flag2Blue,
            GapPreviousRunBlue,
            /// <summary>
            /// Swim members are filled from fields 1 to 7 of a $STARTXN frame, which needs at least
            /// 8 items. The order there is sex, style, category, event, length, heat and laps.
            /// </summary>
            SwimLength,
            SwimHead,
            SwimLaps,
            SwimEvent,
            SwimSex,
            SwimStyle,
            SwimCategory,
            /// <summary>
            /// Dive members repeat six items for lanes 1 to 4. A $STARTXL0 frame addresses one lane
            /// at a time through its field 1.
            /// </summary>
            DiveNumber1,
            DiveName1,
            DiveTime1,
            DiveBestTime1,
            DiveCountdown1,
            DiveCategory1,
            DiveNumber2,
            DiveName2,
            DiveTime2,
            DiveBestTime2,
            DiveCountdown2,
            DiveCategory2,
            DiveNumber3,
            DiveName3,
            DiveTime3,
            DiveBestTime3,
            DiveCountdown3,
            DiveCategory3,
            DiveNumber4,
            DiveName4,
            DiveTime4,
            DiveBestTime4,
            DiveCountdown4,
            DiveCategory4,
            /// <summary>
            /// Image and ImageBlue receive the bib string, the same text as Number and NumberBlue,
            /// in both $STARTXT and $STARTXA frames.
            /// </summary>
            Image,
            ImageBlue,
            CaptionImage,
            /// <summary>
            /// Order, CurrentMaxTime, PenaltyImp, PenaltyTMax and GapPreviousRun are fed by long
            /// $STARTXT frames only when StandardVersion is set. PenaltyImp and PenaltyTMax are
            /// also fed by J and X ReiPro records.
            /// </summary>
            Order,
            OrderBlue,
            CurrentMaxTime,
            PenaltyImp,
            PenaltyTMax,
            GapPreviousRun,
        }

        /// <summary>
        /// Returns the user-facing label for a DataType value. Most labels come from
        /// MultiLang.ml.ml_string, called with a numeric text id and an English text. Some members
        /// return fixed English text, and FalconVersion replaces the free-field and flag labels.
        /// </summary>
        public static string GetTypeDataControlString(DataType typeDataControl)
        {
            switch (typeDataControl)
            {
                // Ids do not follow enum order. For instance, the caption block uses 50 to 64, Gap
                // jumps to 86, and the blue gap and blue time correction use 514 and 515.
                case DataType.CaptionNumber:
                    return MultiLang.ml.ml_string(50, "Caption Number");
                case DataType.CaptionName:
                    return MultiLang.ml.ml_string(51, "Caption Name");
                case DataType.CaptionRank:
                    return MultiLang.ml.ml_string(52, "Caption Rank");
                case DataType.CaptionNation:
                    return MultiLang.ml.ml_string(53, "Caption Nation");
                case DataType.CaptionHorseName:
                    return MultiLang.ml.ml_string(54, "Caption Horse name");
                case DataType.CaptionClub:
                    return MultiLang.ml.ml_string(55, "Caption Club");
                case DataType.CaptionGroup:
                    return MultiLang.ml.ml_string(56, "Caption Group");
                case DataType.CaptionTotalTime:
                    return MultiLang.ml.ml_string(57, "Caption Total time");
                case DataType.CaptionRunTime:
                    return MultiLang.ml.ml_string(58, "Caption Run time");
                case DataType.CaptionLapTime:
                    return MultiLang.ml.ml_string(59, "Caption Lap time");
                case DataType.CaptionBestTimeTime:
                    return MultiLang.ml.ml_string(60, "Caption Best time");
                case DataType.CaptionFirstPhaseTime:
                    return MultiLang.ml.ml_string(61, "Caption First phase time");
                case DataType.CaptionGap:
                    return MultiLang.ml.ml_string(62, "Caption Gap");
                case DataType.CaptionModifiedTime:
                    return MultiLang.ml.ml_string(63, "Caption Modified time");
                case DataType.CaptionLap:
                    return MultiLang.ml.ml_string(64, "Caption Lap");
                case DataType.Number:
                    return MultiLang.ml.ml_string(65, "Number");
                case DataType.Time:
                    return MultiLang.ml.ml_string(66, "Time");
                case DataType.Rank:
                    return MultiLang.ml.ml_string(67, "Rank");
                case DataType.Penalty:
                    return MultiLang.ml.ml_string(68, "Penalty");
                case DataType.Run:
                    return MultiLang.ml.ml_string(69, "Run");
                case DataType.SwimLength:
                    return MultiLang.ml.ml_string(70, "Length");
                case DataType.SwimHead:
                    return MultiLang.ml.ml_string(71, "Heat");
                case DataType.SwimLaps:
                    return MultiLang.ml.ml_string(72, "Laps");
                case DataType.SwimEvent:
                    return MultiLang.ml.ml_string(73, "Event");
                case DataType.SwimSex:
                    return MultiLang.ml.ml_string(74, "Sex");
                case DataType.SwimStyle:
                    return MultiLang.ml.ml_string(75, "Stile");
                case DataType.SwimCategory:
                    return MultiLang.ml.ml_string(76, "Category");
                case DataType.Name:
                    return MultiLang.ml.ml_string(77, "Name");
                case DataType.Nation:
                    return MultiLang.ml.ml_string(78, "Nation");
                case DataType.Club:
                    return MultiLang.ml.ml_string(79, "Club");
                case DataType.Group:
                    return MultiLang.ml.ml_string(80, "Group");
                case DataType.Lap:
                    return MultiLang.ml.ml_string(81, "Lap");
                case DataType.TotalTime:
                    return MultiLang.ml.ml_string(82, "Total time");
                case DataType.RunTime:
                    return MultiLang.ml.ml_string(83, "Run time");
                case DataType.LapTime:
                    return MultiLang.ml.ml_string(84, "Lap time");
                case DataType.Gap:
                    return MultiLang.ml.ml_string(86, "Gap");
                case DataType.HorseName:
                    return MultiLang.ml.ml_string(87, "Horse");
                case DataType.ModifiedTime:
                    return MultiLang.ml.ml_string(88, "Time correction");
                case DataType.HorseMaxTime:
                    return MultiLang.ml.ml_string(89, "Max time");
                case DataType.HorseLimitTime:
                    return MultiLang.ml.ml_string(90, "Limit time");
                case DataType.HorseMaxTime2:
                    return MultiLang.ml.ml_string(91, "Max time ph2");
                case DataType.HorseLimitTime2:
                    return MultiLang.ml.ml_string(92, "Limit time Ph2");
                // RunningGroup reuses id 80 and the "Group" text, so it shows the same label as
                // Group.
                case DataType.RunningGroup:
                    return MultiLang.ml.ml_string(80, "Group");
                case DataType.FirstPhaseTime:
                    return MultiLang.ml.ml_string(93, "Time 1st phase");
                case DataType.Phase:
                    return MultiLang.ml.ml_string(94, "Phase");
                case DataType.RaceName:
                    return MultiLang.ml.ml_string(95, "Race name");
                case DataType.BestTimeTime:
                    return MultiLang.ml.ml_string(96, "Best time");
                case DataType.BestTimeNum:
                    return MultiLang.ml.ml_string(97, "Best time number");
                case DataType.BestTimeNome:
                    return MultiLang.ml.ml_string(98, "Best time name");
                case DataType.BestTimeNazione:
                    return MultiLang.ml.ml_string(99, "Best time nation");
                case DataType.BestTimeGap:
                    return MultiLang.ml.ml_string(100, "Best time gap");
                case DataType.PrevRank:
                    return MultiLang.ml.ml_string(101, "Previous rank");
                case DataType.PrevTime:
                    return MultiLang.ml.ml_string(102, "Previous time");
                case DataType.PrevNum:
                    return MultiLang.ml.ml_string(103, "Previous number");
                case DataType.PrevNome:
                    return MultiLang.ml.ml_string(104, "Previous name");
                case DataType.PrevNazione:
                    return MultiLang.ml.ml_string(105, "Previous nation");
                case DataType.PrevGap:
                    return MultiLang.ml.ml_string(106, "Previous gap");
                case DataType.NextRank:
                    return MultiLang.ml.ml_string(107, "Next rank");
                case DataType.NextTime:
                    return MultiLang.ml.ml_string(108, "Next time");
                case DataType.NextNum:
                    return MultiLang.ml.ml_string(109, "Next number");
                case DataType.NextNome:
                    return MultiLang.ml.ml_string(110, "Next name");
                case DataType.NextNazione:
                    return MultiLang.ml.ml_string(111, "Next nation");
                case DataType.NextGap:
                    return MultiLang.ml.ml_string(112, "Next gap");
                case DataType.NumberBlue:
                    return MultiLang.ml.ml_string(113, "Blue number");
                case DataType.TimeBlue:
                    return MultiLang.ml.ml_string(114, "Blue time");
                case DataType.RankBlue:
                    return MultiLang.ml.ml_string(115, "Blue rank");
                case DataType.PenaltyBlue:
                    return MultiLang.ml.ml_string(116, "Blue penalty");
                case DataType.RunBlue:
                    return MultiLang.ml.ml_string(117, "Blue run");
                case DataType.NameBlue:
                    return MultiLang.ml.ml_string(118, "Blue name");
                case DataType.NationBlue:
                    return MultiLang.ml.ml_string(119, "Blue nation");
                case DataType.ClubBlue:
                    return MultiLang.ml.ml_string(120, "Blue club");
                case DataType.GroupBlue:
                    return MultiLang.ml.ml_string(121, "Blue group");
                case DataType.LapBlue:
                    return MultiLang.ml.ml_string(122, "Blue lap");
                case DataType.TotalTimeBlue:
                    return MultiLang.ml.ml_string(123, "Blue total time");
                case DataType.RunTimeBlue:
                    return MultiLang.ml.ml_string(124, "Blue run time");
                case DataType.LapTimeBlue:
                    return MultiLang.ml.ml_string(125, "Blue lap time");
                case DataType.GapBlue:
                    return MultiLang.ml.ml_string(514, "Blue gap");
                case DataType.ModifiedTimeBlue:
                    return MultiLang.ml.ml_string(515, "Blue time correction");
                case DataType.VelocitaStSp:
                    return MultiLang.ml.ml_string(127, "Average speed");
                case DataType.VelocitaLap:
                    return MultiLang.ml.ml_string(128, "Lap speed");
                case DataType.BestTimeSocieta:
                    return MultiLang.ml.ml_string(129, "Best time club");
                case DataType.PrevSocieta:
                    return MultiLang.ml.ml_string(130, "Previous Club");
                case DataType.SuccSocieta:
                    return MultiLang.ml.ml_string(131, "Next Club");
                case DataType.VelocitaStSpBlue:
                    return MultiLang.ml.ml_string(558, "Blue Average speed");
                case DataType.VelocitaLapBlue:
                    return MultiLang.ml.ml_string(559, "Blue Lap speed");
                // With Globals.Instance.FalconVersion set, Field1 to Field5 and Flag1/Flag2 return
                // fixed English names without the lookup; otherwise they use ids 355 to 359, 571
                // and 572. The Blue variants below ignore FalconVersion.
                case DataType.Field1:
                    if (Globals.Instance.FalconVersion)
                    { return "Falcon MgRing"; }
                    else
                    {
                        return MultiLang.ml.ml_string(355, "Field1");
                    }
                case DataType.Field2:
                    if (Globals.Instance.FalconVersion)
                    { return "Falcon Ring Number"; }
                    else
                    {
                        return MultiLang.ml.ml_string(356, "Field2");
                    }
                case DataType.Field3:
                    if (Globals.Instance.FalconVersion)
                    { return "Falcon ID"; }
                    else
                    {
                        return MultiLang.ml.ml_string(357, "Field3");
                    }
                case DataType.Field4:
                    if (Globals.Instance.FalconVersion)
                    { return "Falcon Trainer"; }
                    else
                    {
                        return MultiLang.ml.ml_string(358, "Field4");
                    }
                case DataType.Field5:
                    if (Globals.Instance.FalconVersion)
                    { return "Falcon Name"; }
                    else
                    {
                        return MultiLang.ml.ml_string(359, "Field5");
                    }
                case DataType.Flag1:
                    if (Globals.Instance.FalconVersion)
                    { return "Gold Time"; }
                    else
                    {
                        return MultiLang.ml.ml_string(571, "Flag 1");
                    }
                case DataType.Flag2:
                    if (Globals.Instance.FalconVersion)
                    { return "Silver Time"; }
                    else
                    {
                        return MultiLang.ml.ml_string(572, "Flag 2");
                    }
                case DataType.Field1Blue:
                    return MultiLang.ml.ml_string(573, "Blue Field1");
                case DataType.Field2Blue:
                    return MultiLang.ml.ml_string(574, "Blue Field2");
                case DataType.Field3Blue:
                    return MultiLang.ml.ml_string(576, "Blue Field3");
                case DataType.Field4Blue:
                    return MultiLang.ml.ml_string(575, "Blue Field4");
                case DataType.Field5Blue:
                    return MultiLang.ml.ml_string(577, "Blue Field5");
                // Blue flags and all dive lane labels are English literals returned without any
                // lookup, so they are the same in every language.
                case DataType.Flag1Blue:
                    return "Blue Flag 1";
                case DataType.Flag2Blue:
                    return "Blue Flag 2";
                case DataType.DiveNumber1:
                    return "Dive Number Lane 1";
                case DataType.DiveName1:
                    return "Dive Name Lane 1";
                case DataType.DiveTime1:
                    return "Dive Time Lane 1";
                case DataType.DiveBestTime1:
                    return "Dive Best Time Lane 1";
                case DataType.DiveCountdown1:
                    return "Dive Countdown Lane 1";
                case DataType.DiveCategory1:
                    return "Dive Category Lane 1";
                case DataType.DiveNumber2:
                    return "Dive Number Lane 2";
                case DataType.DiveName2:
                    return "Dive Name Lane 2";
                case DataType.DiveTime2:
                    return "Dive Time Lane 2";
                case DataType.DiveBestTime2:
                    return "Dive Best Time Lane 2";
                case DataType.DiveCountdown2:
                    return "Dive Countdown Lane 2";
                case DataType.DiveCategory2:
                    return "Dive Category Lane 2";
                case DataType.DiveNumber3:
                    return "Dive Number Lane 3";
                case DataType.DiveName3:
                    return "Dive Name Lane 3";
                case DataType.DiveTime3:
                    return "Dive Time Lane 3";
                case DataType.DiveBestTime3:
                    return "Dive Best Time Lane 3";
                case DataType.DiveCountdown3:
                    return "Dive Countdown Lane 3";
                case DataType.DiveCategory3:
                    return "Dive Category Lane 3";
                case DataType.DiveNumber4:
                    return "Dive Number Lane 4";
                case DataType.DiveName4:
                    return "Dive Name Lane 4";
                case DataType.DiveTime4:
                    return "Dive Time Lane 4";
                case DataType.DiveBestTime4:
                    return "Dive Best Time Lane 4";
                case DataType.DiveCountdown4:
                    return "Dive Countdown Lane 4";
                case DataType.DiveCategory4:
                    return "Dive Category Lane 4";
                // Image, Order and the later items go back to id-based lookup, using ids from 209
                // up to 727.
                case DataType.Image:
                    return MultiLang.ml.ml_string(209, "Image");
                case DataType.ImageBlue:
                    return MultiLang.ml.ml_string(578, "Blue Image");
                case DataType.CaptionImage:
                    return MultiLang.ml.ml_string(580, "Caption Image");
                case DataType.Order:
                    return MultiLang.ml.ml_string(579, "Start Order");
                case DataType.OrderBlue:
                    return MultiLang.ml.ml_string(581, "Blue Start Order");
                case DataType.CurrentMaxTime:
                    return MultiLang.ml.ml_string(656, "Current Max time");
                case DataType.PenaltyImp:
                    return MultiLang.ml.ml_string(706, "Penalty Imposed");
                case DataType.PenaltyTMax:
                    return MultiLang.ml.ml_string(707, "Penalty TMax");
                case DataType.GapPreviousRun:
                    return MultiLang.ml.ml_string(726, "Gap prev. run from current best");
                case DataType.GapPreviousRunBlue:
                    return MultiLang.ml.ml_string(727, "Blue gap prev. run from current best");
                // Members without a case, which are exactly the eight cell types at the top of the
                // enum, get an empty string instead of an exception.
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Parses one frame that starts with the control character 0x14 and is exactly 31
        /// characters long; anything else is ignored. Fields are read by position: bib at 3-7,
        /// record type at 8, value digits from 9, sign or side marker at 19, run at 20-22, rank at
        /// 26-28. The record type chooses between a signed point value, a corrected time, and a
        /// running or final time with rank.
        /// </summary>
        public void ElabDataReiPro(string data)
        {
            // A rank field that is neither a number nor one of the no-rank markers throws inside
            // this block. The catch ends the frame with only Run, Phase and Number already
            // written.
            try
            {
                // Ordinal comparison matches the single 0x14 character exactly, and a frame of 30
                // or 32 characters does nothing.
                if (data.StartsWith("\x14", StringComparison.Ordinal) && data.Length == 31)
                {
                    char recType = GenericFunctions.ParseCharFromString(data, 8);
                    int time_prec = GenericFunctions.ParseNumberFromString(data, 23, 3); // da 1 a 216
                    int time_mode = GenericFunctions.ParseNumberFromString(data, 19, 1); // da 0 a 2                    

                    // rp stays 1 unless index 19 is '-'; only then do the penalty and time texts
                    // get a minus sign.
                    int rp = 1;
                    // isBlue adds the Blue suffix to the Number, Time, TimeMilliseconds, Gap and
                    // Rank keys. The penalty and corrected-time outputs ignore it.
                    bool isBlue = false;

                    // Run values above 99 denote the second phase: 101 shows run 2, phase 2, while
                    // 3 shows run 3, phase 1. Both are written before the record type is examined,
                    // so every accepted frame updates them.
                    int run = GenericFunctions.ParseNumberFromString(data, 20, 3);
                    if (run > 99)
                    {
                        ((DataElabItem)App.ResourceData["Run"]).Text = (run - 99).ToString();
                        ((DataElabItem)App.ResourceData["Phase"]).Text = "2";
                    }
                    else
                    {
                        ((DataElabItem)App.ResourceData["Run"]).Text = run.ToString();
                        ((DataElabItem)App.ResourceData["Phase"]).Text = "1";
                    }
                    // Precision and display mode come from application resources, so the same
                    // frame can render with different fraction digits or layout depending on
                    // settings.
                    TimePrecision tp = ((TimePrecisionItem)Application.Current.Resources["TimePrecision"]).TimePrecision;
                    TimeMode mode = ((TimeModeItem)Application.Current.Resources["TimeMode"]).TimeMode;

                    // Index 19 holds '-' for a negative value or 'B' for the blue side, so a frame
                    // can be negative or blue but not both. Any other character means a positive
                    // main-side value.
                    if (GenericFunctions.ParseCharFromString(data, 19) == '-')
                    {
                        rp = -1; // valore negativo
                    }
                    else if (GenericFunctions.ParseCharFromString(data, 19) == 'B')
                    {
                        isBlue = true;
                    }

                    // numero
                    int number_int = GenericFunctions.ParseNumberFromString(data, 3, 5);
                    // Printing the integer drops leading zeros, so "00042" becomes "42". This text
                    // goes to Number or NumberBlue for every record type.
                    string number = number_int.ToString();
                    ((DataElabItem)App.ResourceData["Number" + (isBlue ? "Blue" : "")]).Text = number;

                    // Penalty-type records take the integer part at 9-14 plus a fraction from 15,
                    // sized by PointPrecision. For example, digits 000012 and 5 with Decimals give
                    // "12.5", or "-12.5" when index 19 was '-'.
                    if (recType == SER_SHOW_RUN_PENALTY || recType == SER_SHOW_TOTAL_PENALTY || recType == SER_SHOW_RUN_PENALTY_IMP || recType == SER_SHOW_NETTO_PENALTY_IMP || recType == SER_SHOW_RUN_PENALTY_TMAX || recType == SER_SHOW_NETTO_PENALTY_TMAX)
                    {
                        // trickpoints (o penalty)
                        PointPrecision pp = ((PointPrecisionItem)Application.Current.Resources["PointPrecision"]).PointPrecision;
                        string snum = rp < 0 ? "-" : "";
                        int num = GenericFunctions.ParseNumberFromString(data, 9, 6);
                        snum += num.ToString();
                        // A PointPrecision value not listed in the switch appends no fraction,
                        // leaving a plain integer.
                        switch (pp)
                        {
                            case PointPrecision.Decimals:
                                snum += "." + GenericFunctions.ParseStringNumberFromString(data, 15, 1);
                                break;
                            case PointPrecision.Cents:
                                snum += "." + GenericFunctions.ParseStringNumberFromString(data, 15, 2);
                                break;
                            case PointPrecision.Thousandths:
                                snum += "." + GenericFunctions.ParseStringNumberFromString(data, 15, 3);
                                break;
                        }
                        // Only P and p feed Penalty; the other penalty codes split between
                        // PenaltyImp and PenaltyTMax. None of these writes uses the Blue suffix.
                        if (recType == SER_SHOW_RUN_PENALTY || recType == SER_SHOW_TOTAL_PENALTY)
                        {
                            ((DataElabItem)App.ResourceData["Penalty"]).Text = snum;
                        }
                        else if (recType == SER_SHOW_RUN_PENALTY_IMP || recType == SER_SHOW_NETTO_PENALTY_IMP)
                        {
                            ((DataElabItem)App.ResourceData["PenaltyImp"]).Text = snum;
                        }
                        else
                        {
                            ((DataElabItem)App.ResourceData["PenaltyTMax"]).Text = snum;
                        }
                    }
                    else if (recType == SER_SHOW_RUN_CORR_TIME || recType == SER_SHOW_NETTO_CORR_TIME)
                    {
                        // TEMPO CORRETTO
                        string snum = "";
                        // The corrected time is hours, minutes and seconds from indices 9, 11 and
                        // 13, with a leading zero unit replaced by three blanks. Hours 00, minutes
                        // 01 and seconds 05 give "   01:05". Unlike the running time, printed
                        // units keep their leading zero.
                        if (mode != TimeMode.Seconds)
                        {
                            if (GenericFunctions.ParseStringNumberFromString(data, 9, 2) != "00")
                            {
                                snum = GenericFunctions.ParseStringNumberFromString(data, 9, 2) + ":";
                            }
                            else
                            {
                                snum += "   ";
                            }
                            // Minutes print when hours printed or minutes are nonzero, so hours 01
                            // with minutes 00 still gives "01:00:".
                            if (snum != "   " || GenericFunctions.ParseStringNumberFromString(data, 11, 2) != "00")
                            {
                                snum += GenericFunctions.ParseStringNumberFromString(data, 11, 2) + ":";
                            }
                            else
                            {
                                snum += "   ";
                            }
                            // When both larger units were blank, the six blanks are discarded
                            // rather than kept. Seconds 07 alone give " 7", and seconds 25 give
                            // "25".
                            if (snum != "      ")
                            {
                                snum += GenericFunctions.ParseStringNumberFromString(data, 13, 2);
                            }
                            else
                            {
                                if (GenericFunctions.ParseStringNumberFromString(data, 13, 1) != "0")
                                {
                                    snum = GenericFunctions.ParseStringNumberFromString(data, 13, 2);
                                }
                                else
                                {
                                    snum = " " + GenericFunctions.ParseStringNumberFromString(data, 14, 1);
                                }
                            }
                        }
                        else
                        {
                            // In seconds mode the six digits at 9-14 form one integer
                            // right-aligned to 8 characters, so 125 becomes "     125".
                            int num = GenericFunctions.ParseNumberFromString(data, 9, 6);
                            snum = num.ToString().PadLeft(8);
                        }
                        // The fraction follows TimePrecision; a mode not listed leaves the time
                        // without a decimal part.
                        switch (tp)
                        {
                            case TimePrecision.Decimals:
                                snum += "." + GenericFunctions.ParseStringNumberFromString(data, 15, 1);
                                break;
                            case TimePrecision.Cents:
                                snum += "." + GenericFunctions.ParseStringNumberFromString(data, 15, 2);
                                break;
                            case TimePrecision.Millliseconds:
                                snum += "." + GenericFunctions.ParseStringNumberFromString(data, 15, 3);
                                break;
                        }
                        ((DataElabItem)App.ResourceData["ModifiedTime"]).Text = snum;
                    }

                    else
                    {
                        // Builds both the display text tempo and the same time in milliseconds
                        // iTempo, which ends up in TimeMilliseconds.
                        string tempo = "";
                        int iTempo = 0;
                        // tempo
                        if (mode != TimeMode.Seconds)
                        {
                            // A nonzero hour is printed with a blank in place of a leading zero,
                            // so "05" prints as " 5:". A zero hour becomes three blanks.
                            if (GenericFunctions.ParseStringNumberFromString(data, 9, 2) != "00")
                            {
                                if (GenericFunctions.ParseStringNumberFromString(data, 9, 1) != "0")
                                {
                                    tempo = tempo + GenericFunctions.ParseStringNumberFromString(data, 9, 2) + ":";
                                }
                                else
                                {
                                    tempo = tempo + " " + GenericFunctions.ParseStringNumberFromString(data, 10, 1) + ":";
                                }
                                // Milliseconds accumulate per unit: hours times 3 600 000, minutes
                                // times 60 000, seconds times 1 000.
                                iTempo += GenericFunctions.ParseNumberFromString(data, 9, 2) * 3600000;
                            }
                            else
                            {
                                tempo = "   ";
                            }
                            // Minutes print once hours printed or minutes are nonzero. For hours
                            // 00 and minutes 01 the text so far is "    1:" and 60 000 ms are
                            // added.
                            if (tempo != "   " || GenericFunctions.ParseStringNumberFromString(data, 11, 2) != "00")
                            {
                                if (GenericFunctions.ParseStringNumberFromString(data, 11, 1) != "0")
                                {
                                    tempo = tempo + GenericFunctions.ParseStringNumberFromString(data, 11, 2) + ":";
                                }
                                else
                                {
                                    tempo = tempo + " " + GenericFunctions.ParseStringNumberFromString(data, 12, 1) + ":";
                                }
                                iTempo += GenericFunctions.ParseNumberFromString(data, 11, 2) * 60000;
                            }
                            else
                            {
                                tempo = tempo + "   ";
                            }
                            // Unlike the corrected time, the six blanks stay in front when hours
                            // and minutes are both blank, keeping digits right-aligned. Seconds 07
                            // give six blanks, one more blank, then 7.
                            if (tempo != "      ")
                            {
                                tempo = tempo + GenericFunctions.ParseStringNumberFromString(data, 13, 2);
                            }
                            else
                            {
                                if (GenericFunctions.ParseStringNumberFromString(data, 13, 1) != "0")
                                {
                                    tempo = tempo + GenericFunctions.ParseStringNumberFromString(data, 13, 2);
                                }
                                else
                                {
                                    tempo = tempo + " " + GenericFunctions.ParseStringNumberFromString(data, 14, 1);
                                }
                            }
                            // Seconds always add to the total; 01:23 gives 60 000 + 23 000 = 83
                            // 000 ms before the fraction.
                            iTempo += GenericFunctions.ParseNumberFromString(data, 13, 2) * 1000;
                        }
                        else
                        {
                            // Seconds mode treats the six digits as whole seconds, so 125 shows as
                            // "     125" and counts as 125 000 ms.
                            int num = GenericFunctions.ParseNumberFromString(data, 9, 6);
                            tempo = num.ToString().PadLeft(8);
                            iTempo += GenericFunctions.ParseNumberFromString(data, 9, 6) * 1000;
                        }
                        // The three characters at 26-28 are the rank. "+++", "---" and "000" mean
                        // no rank and give empty text and 0 for DatabaseView, while "007" becomes
                        // "7" and 7.
                        string rank = GenericFunctions.ParseStringNumberFromString(data, 26, 3);
                        int r = 0;

                        if (rank == "+++" || rank == "---" || rank == "000")
                        {
                            rank = string.Empty;
                        }
                        else
                        {
                            r = System.Convert.ToInt32(rank);
                            rank = r.ToString();
                        }
                        // Uppercase running records (A, B, C, E, T, S) carry a time still in
                        // progress, so the fraction shows at most tenths.
                        if (recType == SER_SHOW_RUN_MANCHE || recType == SER_SHOW_RUN_TOTAL || recType == SER_SHOW_RUN_LAP || recType == SER_SHOW_RUN_GUNDERSEN || recType == SER_SHOW_RUN_GAP || recType == SER_SHOW_RUN_GAP_NEG)
                        {
                            // When RunningTimePrecision is Decimals, the tenths digit at 15 is
                            // shown and adds 100 ms per tenth. Trailing blanks pad it to the
                            // configured precision, so "    1:23.4 " has the same length as a
                            // finished "    1:23.45" in Cents mode.
                            if (((RunningTimePrecisionItem)Application.Current.Resources["RunningTimePrecision"]).RunningTimePrecision == RunningTimePrecision.Decimals)
                            {
                                string decimals = GenericFunctions.ParseStringNumberFromString(data, 15, 1);
                                iTempo += GenericFunctions.ParseNumberFromString(data, 15, 1) * 100;
                                switch (tp)
                                {
                                    case TimePrecision.Decimals:
                                        tempo = tempo + "." + decimals;
                                        break;
                                    case TimePrecision.Cents:
                                        tempo = tempo + "." + decimals + " ";
                                        break;
                                    case TimePrecision.Millliseconds:
                                        tempo = tempo + "." + decimals + "  ";
                                        break;
                                }
                            }
                            else
                            {
                                // Otherwise only the point and one blank per configured digit are
                                // appended, and no fraction enters iTempo.
                                switch (tp)
                                {
                                    case TimePrecision.Decimals:
                                        tempo = tempo + ". ";
                                        break;
                                    case TimePrecision.Cents:
                                        tempo = tempo + ".  ";
                                        break;
                                    case TimePrecision.Millliseconds:
                                        tempo = tempo + ".   ";
                                        break;
                                }
                            }
                        }
                        else
                        {
                            // All other record types show the full fraction. The same digits are
                            // added to iTempo scaled to milliseconds, so cents 45 add 450 and
                            // 01:23.45 totals 83 450 ms.
                            switch (tp)
                            {
                                case TimePrecision.Decimals:
                                    tempo = tempo + "." + GenericFunctions.ParseStringNumberFromString(data, 15, 1);
                                    break;
                                case TimePrecision.Cents:
                                    tempo = tempo + "." + GenericFunctions.ParseStringNumberFromString(data, 15, 2);
                                    break;
                                case TimePrecision.Millliseconds:
                                    tempo = tempo + "." + GenericFunctions.ParseStringNumberFromString(data, 15, 3);
                                    break;
                            }
                            // The second switch repeats the precision choice only to scale the
                            // digits: tenths by 100, cents by 10, thousandths by 1.
                            switch (tp)
                            {
                                case TimePrecision.Decimals:
                                    iTempo += GenericFunctions.ParseNumberFromString(data, 15, 1) * 100;
                                    break;
                                case TimePrecision.Cents:
                                    iTempo += GenericFunctions.ParseNumberFromString(data, 15, 2) * 10;
                                    break;
                                case TimePrecision.Millliseconds:
                                    iTempo += GenericFunctions.ParseNumberFromString(data, 15, 3);
                                    break;
                            }
                        }
                        // se distacco negativo aggiungo meno
                        if (recType == SER_SHOW_RUN_GAP_NEG || recType == SER_SHOW_NETTO_GAP_NEG || rp < 0)
                        {
                            // The minus goes into the blank just left of the first printed
                            // character, so "    1:23.45" becomes "   -1:23.45". A text whose
                            // first character is already a digit, such as "12:05:30.3", has no
                            // free column and stays unsigned.
                            StringBuilder tempText = new(tempo);
                            for (int i = 0; i < tempo.Length; i++)
                            {
                                if (tempo[i] != ' ')
                                {
                                    if (i == 0)
                                    {
                                        break;
                                    }
                                    else
                                    {
                                        // i - 1 is a blank here because every character before i
                                        // was a blank.
                                        tempText[i - 1] = '-';
                                        break;
                                    }
                                }
                            }
                            tempo = tempText.ToString();
                        }

                        // Gap records end in Gap or GapBlue only. All other time records set both
                        // the millisecond Value and the text of Time or TimeBlue. Rank is written
                        // in every case.
                        if (recType == SER_SHOW_RUN_GAP || recType == SER_SHOW_RUN_GAP_NEG || recType == SER_SHOW_NETTO_GAP || recType == SER_SHOW_NETTO_GAP_NEG)
                        {
                            ((DataElabItem)App.ResourceData["Gap" + (isBlue ? "Blue" : "")]).Text = tempo;
                        }
                        else
                        {
                            ((DataElabItem)App.ResourceData["TimeMilliseconds" + (isBlue ? "Blue" : "")]).Value = iTempo;
                            ((DataElabItem)App.ResourceData["Time" + (isBlue ? "Blue" : "")]).Text = tempo;
                        }
                        ((DataElabItem)App.ResourceData["Rank" + (isBlue ? "Blue" : "")]).Text = rank;
                        // For net times a, b and c, RefreshDB(false) runs before the DatabaseView
                        // bib and rank are set.
                        if (recType == SER_SHOW_NETTO_MANCHE || recType == SER_SHOW_NETTO_TOTAL || recType == SER_SHOW_NETTO_LAP)
                        {
                            // tempo netto aggiorno elenchi
                            App.DatabaseView.RefreshDB(false);
                        }
                        // The parsed bib and rank (0 when there is no rank) go to the side chosen
                        // by index 19, the same properties the ElabData paths set.
                        if (isBlue)
                        {
                            App.DatabaseView.NumberBlue = number_int;
                            App.DatabaseView.RankBlue = r;
                        }
                        else
                        {
                            App.DatabaseView.Number = number_int;
                            App.DatabaseView.Rank = r;
                        }

                    }
                }
            }
            catch
            {
            }
        }
        

        /// <summary>
        /// Lists the DataType items with an Order prefix, but in its own sequence and with extra
        /// millisecond members, so numeric values differ. CaptionRank and OrderCaptionRank are both
        /// 22, yet Number is 23 while OrderNumber is 24 because OrderCaptionImage sits between
        /// them. Converting between the two enums must go by name, not by casting the integer.
        /// </summary>
        public enum OrderDataType
        {
				OrderRankingCell,
				OrderRankingLapCell,
				OrderStartListCell,
				OrderRankingHeatCell,
				OrderRankingLapHeatCell,
				OrderStartListHeatCell,
				OrderTextFileCell,
				OrderDatabaseCell,
				OrderCaptionNumber,
				OrderCaptionName,
				OrderCaptionNation,
				OrderCaptionHorseName,
				OrderCaptionClub,
				OrderCaptionGroup,
				OrderCaptionTotalTime,
				OrderCaptionRunTime,
				OrderCaptionLapTime,
				OrderCaptionBestTimeTime,
				OrderCaptionFirstPhaseTime,
				OrderCaptionGap,
				OrderCaptionModifiedTime,
                OrderCaptionLap,
                OrderCaptionRank,
                /// <summary>
                /// OrderCaptionImage is grouped with the captions here, while DataType places
                /// CaptionImage near its end.
                /// </summary>
                OrderCaptionImage,
                OrderNumber,
				OrderTime,
				OrderRank,
				OrderPenalty,
				OrderRun,
				OrderName,
				OrderNation,
				OrderClub,
				OrderGroup,
				OrderLap,
				OrderTotalTime,
				OrderRunTime,
				OrderLapTime,
				OrderGap,
				OrderRunningGroup,
				OrderHorseName,
				OrderModifiedTime,
				OrderVelocitaStSp,
				OrderVelocitaLap,
				OrderImage,
				OrderField1,
				OrderField2,
				OrderField3,
				OrderField4,
				OrderField5,
                OrderOrder,
				OrderFlag1,
				OrderFlag2,
                /// <summary>
                /// OrderTimeMilliseconds and OrderMaxTimeMilliseconds have no DataType counterpart.
                /// They match the integer Value items named TimeMilliseconds and
                /// MaxTimeMilliseconds that the parsers fill.
                /// </summary>
                OrderTimeMilliseconds,
                OrderMaxTimeMilliseconds,
                OrderCurrentMaxTime,
                OrderPenaltyImp,
                OrderPenaltyTMax,
                OrderGapPreviousRun,
                OrderHorseMaxTime,
				OrderHorseLimitTime,
				OrderHorseMaxTime2,
				OrderHorseLimitTime2,
				OrderFirstPhaseTime,
				OrderPhase,
				OrderRaceName,
				OrderBestTimeTime,
				OrderBestTimeNum,
				OrderBestTimeNome,
				OrderBestTimeNazione,
				OrderBestTimeGap,
				OrderBestTimeSocieta,
				OrderPrevRank,
				OrderPrevTime,
				OrderPrevNum,
				OrderPrevNome,
				OrderPrevNazione,
				OrderPrevGap,
				OrderPrevSocieta,
				OrderNextRank,
				OrderNextTime,
				OrderNextNum,
				OrderNextNome,
				OrderNextNazione,
				OrderNextGap,
				OrderSuccSocieta,
				OrderNumberBlue,
				OrderTimeBlue,
				OrderRankBlue,
				OrderPenaltyBlue,
				OrderRunBlue,
				OrderNameBlue,
				OrderNationBlue,
				OrderClubBlue,
				OrderGroupBlue,
				OrderLapBlue,
				OrderTotalTimeBlue,
				OrderRunTimeBlue,
				OrderLapTimeBlue,
				OrderGapBlue,
				OrderModifiedTimeBlue,
				OrderVelocitaStSpBlue,
				OrderVelocitaLapBlue, 
				OrderImageBlue,
				OrderField1Blue,
				OrderField2Blue,
				OrderField3Blue,
				OrderField4Blue,
				OrderField5Blue,
                OrderOrderBlue,
				OrderFlag1Blue,
				OrderFlag2Blue,
                /// <summary>
                /// Only the blue time in milliseconds has a member here, since MaxTimeMilliseconds
                /// is one item shared by both sides.
                /// </summary>
                OrderTimeMillisecondsBlue,
                OrderGapPreviousRunBlue,
                /// <summary>
                /// The swim and dive members close the list in the same order as in DataType.
                /// </summary>
                OrderSwimLength,
				OrderSwimHead,
				OrderSwimLaps,
				OrderSwimEvent,
				OrderSwimSex,
				OrderSwimStyle,
				OrderSwimCategory,
				OrderDiveNumber1,
				OrderDiveName1,
				OrderDiveTime1,
				OrderDiveBestTime1,
				OrderDiveCountdown1,
				OrderDiveCategory1,
				OrderDiveNumber2,
				OrderDiveName2,
				OrderDiveTime2,
				OrderDiveBestTime2,
				OrderDiveCountdown2,
				OrderDiveCategory2,
				OrderDiveNumber3,
				OrderDiveName3,
				OrderDiveTime3,
				OrderDiveBestTime3,
				OrderDiveCountdown3,
				OrderDiveCategory3,
				OrderDiveNumber4,
				OrderDiveName4,
				OrderDiveTime4,
				OrderDiveBestTime4,
				OrderDiveCountdown4,
                OrderDiveCategory4,

        }
    }
}
