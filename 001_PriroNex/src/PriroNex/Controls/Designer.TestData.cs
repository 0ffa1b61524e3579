/*
 * Fills the shared App.ResourceData items with sample values, and later empties them again.
 * TestData and ClearData each do their work on a new background thread. The worker writes the
 * single-value DataElabItem entries, raises OnTestEvent and waits one second. It then writes the
 * remaining entries and rebuilds the tab-separated grid strings for the ranking, start-list,
 * database and text-file cells. TestData also puts three sample CaptionElement objects into the
 * shared RequestList while holding its lock. The ROW_COUNT field links the two methods: each
 * TestData call grows the sample grids by one row, and ClearData sets it back to 3.
 */
using PriroNex.Class;
using System;
using System.Collections;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace PriroNex.Controls
{
    public partial class Designer : UserControl
    {
        #region TEST MODE


        /// <summary>
        /// Returns as soon as the worker thread has started, so callers cannot assume the sample
        /// values are in place when this method returns. The values appear while the worker runs.
        /// </summary>
        private void TestData()
        {
            // IsBackground is set on the thread below, so an unfinished fill does not keep the
            // process alive when the application exits.
            new Thread(() =>
            {
                // The precision is read once, on the worker thread, and passed to every
                // GetTimeString call below, so all sample times in one run use the same setting.
                TimePrecision time_precision = ((TimePrecisionItem)Application.Current.Resources["TimePrecision"]).TimePrecision;

                // Three elements for the request list. ce1 takes the current athlete's values, ce2
                // the Prev values and ce3 the Next values. Each element is given the same strings
                // that are written to the matching resource items.
                CaptionElement ce1 = new CaptionElement();
                CaptionElement ce2 = new CaptionElement();
                CaptionElement ce3 = new CaptionElement();

                (App.ResourceData["BestTimeNum"] as DataElabItem).Text = "131";
                (App.ResourceData["BestTimeNome"] as DataElabItem).Text = "Best time name";
                (App.ResourceData["BestTimeNazione"] as DataElabItem).Text = "ITA";
                // text carries each value from the resource assignment to the element fields, so
                // an item and its element always receive the same string.
                string text;
                // A chained assignment yields the assigned value, so the formatted best time goes
                // into the resource item and into text, and from there into all three elements.
                ce3.BestTimeTime = text = (App.ResourceData["BestTimeTime"] as DataElabItem).Text = GetTimeString("12:34.561", time_precision);
                ce2.BestTimeTime = text;
                ce1.BestTimeTime = text;

                (App.ResourceData["BestTimeGap"] as DataElabItem).Text = GetTimeString("+2.345", time_precision);
                (App.ResourceData["BestTimeSocieta"] as DataElabItem).Text = "Best time club";

                (App.ResourceData["PrevRank"] as DataElabItem).Text = text = "2";
                // From here on, each value is stored in text first and then copied into ce2,
                // keeping the Prev resource items and ce2 identical.
                ce2.Rank = text;
                (App.ResourceData["PrevNum"] as DataElabItem).Text = text = "145";
                ce2.Number = text;
                (App.ResourceData["PrevNome"] as DataElabItem).Text = text = "Previous name";
                ce2.Name = text;
                (App.ResourceData["PrevNazione"] as DataElabItem).Text = text = "ENG";
                ce2.Nation = text;
                // A single formatted string fills both TotalTime and RunTime of ce2, as well as
                // the PrevTime item.
                ce2.TotalTime = (App.ResourceData["PrevTime"] as DataElabItem).Text = text = GetTimeString("11:12.347", time_precision);
                ce2.RunTime = text;
                (App.ResourceData["PrevGap"] as DataElabItem).Text = text = GetTimeString("+1.456", time_precision);
                ce2.Gap = text;
                (App.ResourceData["PrevSocieta"] as DataElabItem).Text = text = "Previous club";
                ce2.Club = text;

                (App.ResourceData["NextRank"] as DataElabItem).Text = text = "4";
                // ce3 is filled the same way as ce2, from the Next items.
                ce3.Rank = text;
                (App.ResourceData["NextNum"] as DataElabItem).Text = text = "67";
                ce3.Number = text;
                (App.ResourceData["NextNome"] as DataElabItem).Text = text = "Next name";
                ce3.Name = text;
                (App.ResourceData["NextNazione"] as DataElabItem).Text = text = "FRA";
                ce3.Nation = text;
                // As for ce2, a single time string serves as both TotalTime and RunTime of ce3.
                // The club string that follows is written under the SuccSocieta key.
                ce3.TotalTime = (App.ResourceData["NextTime"] as DataElabItem).Text = text = GetTimeString("12:13.445", time_precision);
                ce3.RunTime = text;
                (App.ResourceData["NextGap"] as DataElabItem).Text = text = GetTimeString("-2.567", time_precision);
                ce3.Gap = text;
                (App.ResourceData["SuccSocieta"] as DataElabItem).Text = text = "Next club";
                ce3.Club = text;

                (App.ResourceData["NumberBlue"] as DataElabItem).Text = "34";
                (App.ResourceData["ImageBlue"] as DataElabItem).Text = "34";
                (App.ResourceData["NameBlue"] as DataElabItem).Text = "Name blue";
                (App.ResourceData["NationBlue"] as DataElabItem).Text = "USA";
                (App.ResourceData["ClubBlue"] as DataElabItem).Text = "Club blue";
                (App.ResourceData["RankBlue"] as DataElabItem).Text = "3";
                (App.ResourceData["TotalTimeBlue"] as DataElabItem).Text = GetTimeString("12:45.567", time_precision);
                (App.ResourceData["RunTimeBlue"] as DataElabItem).Text = GetTimeString("5:56.675", time_precision);
                (App.ResourceData["LapTimeBlue"] as DataElabItem).Text = GetTimeString("1:12.452", time_precision);
                (App.ResourceData["GapBlue"] as DataElabItem).Text = "";
                (App.ResourceData["VelocitaStSpBlue"] as DataElabItem).Text = "123.45 kmh";
                (App.ResourceData["VelocitaLapBlue"] as DataElabItem).Text = "34.65 kmh";

                (App.ResourceData["Field1Blue"] as DataElabItem).Text = "Field 1";
                (App.ResourceData["Field2Blue"] as DataElabItem).Text = "Field 2";
                (App.ResourceData["Field3Blue"] as DataElabItem).Text = "Field 3";
                (App.ResourceData["Field4Blue"] as DataElabItem).Text = "Field 4";
                (App.ResourceData["Field5Blue"] as DataElabItem).Text = "Field 5";
                (App.ResourceData["Flag1Blue"] as DataElabItem).Text = Globals.Instance.FalconVersion ? "Gold Time" : "Flag 1";
                (App.ResourceData["Flag2Blue"] as DataElabItem).Text = Globals.Instance.FalconVersion ? "Silver Time" : "Flag 2";

                (App.ResourceData["Image"] as DataElabItem).Text = "45";
                (App.ResourceData["Number"] as DataElabItem).Text = ce1.Number = "45";
                (App.ResourceData["Name"] as DataElabItem).Text = ce1.Name = "Athlete";
                (App.ResourceData["HorseName"] as DataElabItem).Text = ce1.HorseName = "Second name";
                (App.ResourceData["Nation"] as DataElabItem).Text = ce1.Nation = "FRA";
                (App.ResourceData["Club"] as DataElabItem).Text = ce1.Club = "Club";
                (App.ResourceData["Rank"] as DataElabItem).Text = ce1.Rank = "3";
                (App.ResourceData["TotalTime"] as DataElabItem).Text = ce1.TotalTime = GetTimeString("11:56.314", time_precision);
                (App.ResourceData["RunTime"] as DataElabItem).Text = ce1.RunTime = GetTimeString("4:56.342", time_precision);
                (App.ResourceData["LapTime"] as DataElabItem).Text = ce1.LapTime = GetTimeString("1:31.432", time_precision);
                (App.ResourceData["Gap"] as DataElabItem).Text = ce1.Gap = GetTimeString("+1.456", time_precision);
                (App.ResourceData["Group"] as DataElabItem).Text = ce1.Group = "Athlete group";

                (App.ResourceData["VelocitaStSp"] as DataElabItem).Text = "123.45 kmh";
                (App.ResourceData["VelocitaLap"] as DataElabItem).Text = "34.65 kmh";

                (App.ResourceData["Field1"] as DataElabItem).Text = "Field 1";
                (App.ResourceData["Field2"] as DataElabItem).Text = "Field 2";
                (App.ResourceData["Field3"] as DataElabItem).Text = "Field 3";
                (App.ResourceData["Field4"] as DataElabItem).Text = "Field 4";
                (App.ResourceData["Field5"] as DataElabItem).Text = "Field 5";
                (App.ResourceData["Flag1"] as DataElabItem).Text = Globals.Instance.FalconVersion ? "Gold Time" : "Flag 1";
                (App.ResourceData["Flag2"] as DataElabItem).Text = Globals.Instance.FalconVersion ? "Silver Time" : "Flag 2";

                (App.ResourceData["Order"] as DataElabItem).Text = "1";

                (App.ResourceData["Time"] as DataElabItem).Text = GetTimeString("12:34:56.314", time_precision);
                (App.ResourceData["TimeMilliseconds"] as DataElabItem).Value = 12 * 60 * 60 * 1000 + 34 * 60 * 1000 + 56 * 1000 + 314;
                (App.ResourceData["Penalty"] as DataElabItem).Text = "4.00";
                (App.ResourceData["ModifiedTime"] as DataElabItem).Text = ce1.ModifiedTime = "2.00";

                (App.ResourceData["TimeBlue"] as DataElabItem).Text = GetTimeString("12:45.567", time_precision);
                (App.ResourceData["PenaltyBlue"] as DataElabItem).Text = "4.00";
                (App.ResourceData["ModifiedTimeBlue"] as DataElabItem).Text = "1.00";

                // Listeners are notified once the single-value items above are filled. The request
                // list, the swim and horse fields and the grid strings are written only after the
                // one-second pause, so a handler sees the first batch but not the rest.
                OnTestEvent(this, new EventArgs());
                // The pause blocks only the worker thread, not the thread that called TestData.
                Thread.Sleep(1000);

                // The list is used through its CaptionElements type, and the lock below is taken
                // on this same instance. Other code that locks the instance therefore cannot see
                // it half-updated.
                CaptionElements ar_request = (CaptionElements)App.ResourceData["RequestList"];

                lock (ar_request)
                {
                    // Emptying the list first means that afterwards it holds exactly the three
                    // sample elements, in the order ce1, ce2, ce3, because their Numbers 45, 145
                    // and 67 differ.
                    ar_request.Clear();

                    // Each lookup takes the last entry with the same Number, so if several entries
                    // match, only the latest one would be replaced.
                    CaptionElement ae1 = ar_request.Where(x => x.Number == ce1.Number).LastOrDefault();
                    CaptionElement ae2 = ar_request.Where(x => x.Number == ce2.Number).LastOrDefault();
                    CaptionElement ae3 = ar_request.Where(x => x.Number == ce3.Number).LastOrDefault();

                    // The TestElement flag is set on all three elements while the lock is held,
                    // before any of them enters the list.
                    ce1.TestElement = true;
                    ce2.TestElement = true;
                    ce3.TestElement = true;

                    // A missing element is appended, while a matching one is overwritten at its
                    // index and keeps its position. With the list just cleared, each lookup finds
                    // nothing and the element is appended.
                    if (ae1 == null)
                        ar_request.Add(ce1);
                    else
                    {
                        // IndexOf locates the matched entry so that the assignment replaces it
                        // instead of adding a second element with the same Number.
                        int index = ar_request.IndexOf(ae1);
                        ar_request[index] = ce1;
                    }

                    if (ae2 == null)
                        ar_request.Add(ce2);
                    else
                    {
                        int index = ar_request.IndexOf(ae2);
                        ar_request[index] = ce2;
                    }

                    if (ae3 == null)
                        ar_request.Add(ce3);
                    else
                    {
                        int index = ar_request.IndexOf(ae3);
                        ar_request[index] = ce3;
                    }
                }

                (App.ResourceData["SwimSex"] as DataElabItem).Text = "M";
                (App.ResourceData["SwimStyle"] as DataElabItem).Text = "CROWL";
                (App.ResourceData["SwimCategory"] as DataElabItem).Text = "SENIOR";
                (App.ResourceData["SwimEvent"] as DataElabItem).Text = "EVENT";
                (App.ResourceData["SwimLength"] as DataElabItem).Text = "400";
                (App.ResourceData["SwimHead"] as DataElabItem).Text = "HEAD";
                (App.ResourceData["SwimLaps"] as DataElabItem).Text = "8";
                (App.ResourceData["HorseMaxTime"] as DataElabItem).Text = "60";
                (App.ResourceData["HorseLimitTime"] as DataElabItem).Text = "120";
                (App.ResourceData["HorseMaxTime2"] as DataElabItem).Text = "60";
                (App.ResourceData["HorseLimitTime2"] as DataElabItem).Text = "120";
                (App.ResourceData["Run"] as DataElabItem).Text = "1";
                (App.ResourceData["Phase"] as DataElabItem).Text = "1";

                (App.ResourceData["RaceName"] as DataElabItem).Text = "Race name";

                // Builds the sample grid as one string. Each row has 30 columns joined by a space
                // and a tab, and every row ends with #$#.
                string single_row = string.Empty;
                // ROW_COUNT persists between calls. After ClearData sets it to 3, the first
                // TestData builds 4 rows, the next 5, and so on.
                ROW_COUNT++;

                for (int iRow = 0; iRow < ROW_COUNT; iRow++)
                {
                    for (int iCol = 0; iCol < 30; iCol++)
                    {
                        // Rows 0 to 2 are fixed: 30 "Header " cells, then 30 cells of "2", then
                        // the column indexes 0 to 29. Later rows hold Cell(r,c) with r counted
                        // from 1 at row 3 and c counted from 1, so row 3 runs from Cell(1,1) to
                        // Cell(1,30).
                        if (iRow == 0)
                            single_row += "Header ";
                        else if (iRow == 1)
                            single_row += 2.ToString();
                        else if (iRow == 2)
                            single_row += iCol.ToString();
                        else
                            single_row += $"Cell({iRow - 2},{iCol + 1})";

                        // No separator follows column 29, the last, so a row has 29 separators.
                        // Because "Header " already ends in a space, each header cell is followed
                        // by two spaces and then the tab.
                        if (iCol != 29)
                            single_row += " \t";
                    }

                    // The terminator follows every row, the last one included, so a 4-row grid
                    // contains four #$# marks.
                    single_row += "#$#";
                }

                // All six strings share the same grid and differ only in their leading tag, so
                // each of the six cell items receives identical rows.
                string ranking = "$STARTT0" + single_row;
                string ranking_heat = "$STARTT1" + single_row;
                string list = "$STARTL0" + single_row;
                string ranking_heat_series = "$STARTT2" + single_row;
                string ranking_heat_lane = "$STARTT3" + single_row;
                string list_heat = "$STARTL1" + single_row;

                (App.ResourceData["RankingCell"] as DataElabItem).Text = ranking;
                (App.ResourceData["RankingLapCell"] as DataElabItem).Text = ranking_heat;
                (App.ResourceData["StartListCell"] as DataElabItem).Text = list;
                (App.ResourceData["RankingHeatCell"] as DataElabItem).Text = ranking_heat_series;
                (App.ResourceData["RankingLapHeatCell"] as DataElabItem).Text = ranking_heat_lane;
                (App.ResourceData["StartListHeatCell"] as DataElabItem).Text = list_heat;

                // A second grid is built for the database and text-file cells. It has the same
                // ROW_COUNT rows and 30 columns, every cell is Cell(row,col) with both indexes
                // counted from 0, and there are no fixed leading rows. With ROW_COUNT at 4, the
                // last row runs from Cell(3,0) to Cell(3,29).
                single_row = string.Empty;

                for (int iRow = 0; iRow < ROW_COUNT; iRow++)
                {
                    for (int iCol = 0; iCol < 30; iCol++)
                    {
                        single_row += $"Cell({iRow},{iCol})";

                        if (iCol != 29)
                            single_row += " \t";
                    }

                    single_row += "#$#";
                }

                // Every key that starts with DatabaseCell receives the grid, however many such
                // keys exist. Only each item's Text changes, so the dictionary itself is not
                // modified while it is being enumerated.
                foreach (DictionaryEntry s in App.ResourceData)
                {
                    if (s.Key.ToString().StartsWith("DatabaseCell"))
                        (s.Value as DataElabItem).Text = single_row;
                }

                (App.ResourceData["TextFileCell"] as DataElabItem).Text = single_row;
            })
            { IsBackground = true }.Start();

            // This call runs on the calling thread right after Start. It does not wait for the
            // worker, so it may run before the sample values are written.
            App.DatabaseView.SetTestDB("Test DB");
        }

        /// <summary>
        /// Empties the values that TestData writes, on its own background thread and in the same
        /// order: single values first, then OnTestEvent, a one-second pause, and then the remaining
        /// items and grids. RequestList is left as it is.
        /// </summary>
        private void ClearData()
        {
            new Thread(() =>
            {
                _ = ((TimePrecisionItem)Application.Current.Resources["TimePrecision"]).TimePrecision;

                (App.ResourceData["BestTimeNum"] as DataElabItem).Text = string.Empty;
                (App.ResourceData["BestTimeNome"] as DataElabItem).Text = string.Empty;
                (App.ResourceData["BestTimeNazione"] as DataElabItem).Text = string.Empty;
                (App.ResourceData["BestTimeTime"] as DataElabItem).Text = string.Empty;

                (App.ResourceData["BestTimeGap"] as DataElabItem).Text = string.Empty;
                (App.ResourceData["BestTimeSocieta"] as DataElabItem).Text = string.Empty;

                (App.ResourceData["NumberBlue"] as DataElabItem).Text = string.Empty;
                (App.ResourceData["ImageBlue"] as DataElabItem).Text = string.Empty;
                (App.ResourceData["NameBlue"] as DataElabItem).Text = string.Empty;
                (App.ResourceData["NationBlue"] as DataElabItem).Text = string.Empty;
                (App.ResourceData["ClubBlue"] as DataElabItem).Text = string.Empty;
                (App.ResourceData["RankBlue"] as DataElabItem).Text = string.Empty;
                (App.ResourceData["TotalTimeBlue"] as DataElabItem).Text = string.Empty;
                (App.ResourceData["RunTimeBlue"] as DataElabItem).Text = string.Empty;
                (App.ResourceData["LapTimeBlue"] as DataElabItem).Text = string.Empty;
                (App.ResourceData["GapBlue"] as DataElabItem).Text = string.Empty;
                (App.ResourceData["VelocitaStSpBlue"] as DataElabItem).Text = string.Empty;
                (App.ResourceData["VelocitaLapBlue"] as DataElabItem).Text = string.Empty;

                (App.ResourceData["Field1Blue"] as DataElabItem).Text = string.Empty;
                (App.ResourceData["Field2Blue"] as DataElabItem).Text = string.Empty;
                (App.ResourceData["Field3Blue"] as DataElabItem).Text = string.Empty;
                (App.ResourceData["Field4Blue"] as DataElabItem).Text = string.Empty;
                (App.ResourceData["Field5Blue"] as DataElabItem).Text = string.Empty;
                (App.ResourceData["Flag1Blue"] as DataElabItem).Text = string.Empty;
                (App.ResourceData["Flag2Blue"] as DataElabItem).Text = string.Empty;

                (App.ResourceData["Image"] as DataElabItem).Text = string.Empty;
                (App.ResourceData["Number"] as DataElabItem).Text = string.Empty;
                (App.ResourceData["Image"] as DataElabItem).Text = string.Empty;
                (App.ResourceData["Name"] as DataElabItem).Text = string.Empty;
                (App.ResourceData["Nation"] as DataElabItem).Text = string.Empty;
                (App.ResourceData["Club"] as DataElabItem).Text = string.Empty;
                (App.ResourceData["Rank"] as DataElabItem).Text = string.Empty;
                (App.ResourceData["TotalTime"] as DataElabItem).Text = string.Empty;
                (App.ResourceData["RunTime"] as DataElabItem).Text = string.Empty;
                (App.ResourceData["LapTime"] as DataElabItem).Text = string.Empty;
                (App.ResourceData["Gap"] as DataElabItem).Text = string.Empty;

                (App.ResourceData["VelocitaStSp"] as DataElabItem).Text = string.Empty;
                (App.ResourceData["VelocitaLap"] as DataElabItem).Text = string.Empty;

                (App.ResourceData["Field1"] as DataElabItem).Text = string.Empty;
                (App.ResourceData["Field2"] as DataElabItem).Text = string.Empty;
                (App.ResourceData["Field3"] as DataElabItem).Text = string.Empty;
                (App.ResourceData["Field4"] as DataElabItem).Text = string.Empty;
                (App.ResourceData["Field5"] as DataElabItem).Text = string.Empty;
                (App.ResourceData["Flag1"] as DataElabItem).Text = string.Empty;
                (App.ResourceData["Flag2"] as DataElabItem).Text = string.Empty;

                (App.ResourceData["Order"] as DataElabItem).Text = string.Empty;

                (App.ResourceData["Time"] as DataElabItem).Text = string.Empty;
                (App.ResourceData["Penalty"] as DataElabItem).Text = string.Empty;
                (App.ResourceData["ModifiedTime"] as DataElabItem).Text = string.Empty;
                (App.ResourceData["TimeMilliseconds"] as DataElabItem).Value = 0;
                (App.ResourceData["MaxTimeMilliseconds"] as DataElabItem).Value = 0;

                (App.ResourceData["TimeBlue"] as DataElabItem).Text = string.Empty;
                (App.ResourceData["PenaltyBlue"] as DataElabItem).Text = string.Empty;
                (App.ResourceData["ModifiedTimeBlue"] as DataElabItem).Text = string.Empty;
                (App.ResourceData["TimeMillisecondsBlue"] as DataElabItem).Value = 0;

                // MaxTimeMillisecondsBlue is zeroed only when the lookup yields a DataElabItem, so
                // a missing entry or an entry of another type is passed over.
                if ((App.ResourceData["MaxTimeMillisecondsBlue"] as DataElabItem) != null)
                    (App.ResourceData["MaxTimeMillisecondsBlue"] as DataElabItem).Value = 0;

                // As in TestData, listeners are notified once the single-value items are cleared,
                // and the remaining items are cleared after one second.
                OnTestEvent(this, new EventArgs());
                Thread.Sleep(1000);

                (App.ResourceData["SwimSex"] as DataElabItem).Text = string.Empty;
                (App.ResourceData["SwimStyle"] as DataElabItem).Text = string.Empty;
                (App.ResourceData["SwimCategory"] as DataElabItem).Text = string.Empty;
                (App.ResourceData["SwimEvent"] as DataElabItem).Text = string.Empty;
                (App.ResourceData["SwimLength"] as DataElabItem).Text = string.Empty;
                (App.ResourceData["SwimHead"] as DataElabItem).Text = string.Empty;
                (App.ResourceData["SwimLaps"] as DataElabItem).Text = string.Empty;
                (App.ResourceData["HorseMaxTime"] as DataElabItem).Text = string.Empty;
                (App.ResourceData["HorseLimitTime"] as DataElabItem).Text = string.Empty;
                (App.ResourceData["HorseMaxTime2"] as DataElabItem).Text = string.Empty;
                (App.ResourceData["HorseLimitTime2"] as DataElabItem).Text = string.Empty;
                (App.ResourceData["Run"] as DataElabItem).Text = string.Empty;
                (App.ResourceData["Phase"] as DataElabItem).Text = string.Empty;

                (App.ResourceData["RaceName"] as DataElabItem).Text = string.Empty;

                string single_row = string.Empty;
                // Resetting ROW_COUNT to 3 leaves only the three fixed rows. The cleared ranking
                // and start-list cells therefore still hold the "Header ", "2" and column-index
                // rows but no Cell entries, and the next TestData call starts again at 4 rows.
                ROW_COUNT = 3;

                for (int iRow = 0; iRow < ROW_COUNT; iRow++)
                {
                    for (int iCol = 0; iCol < 30; iCol++)
                    {
                        if (iRow == 0)
                            single_row += "Header ";
                        else if (iRow == 1)
                            single_row += 2.ToString();
                        else if (iRow == 2)
                            single_row += iCol.ToString();
                        else
                            single_row += $"Cell({iRow - 2},{iCol + 1})";

                        if (iCol != 29)
                            single_row += " \t";
                    }

                    single_row += "#$#";
                }

                // The tags and the grid format match TestData, so a cleared cell differs from a
                // test cell only in its row count.
                string ranking = "$STARTT0" + single_row;
                string ranking_heat = "$STARTT1" + single_row;
                string list = "$STARTL0" + single_row;
                string ranking_heat_series = "$STARTT2" + single_row;
                string ranking_heat_lane = "$STARTT3" + single_row;
                string list_heat = "$STARTL1" + single_row;

                (App.ResourceData["RankingCell"] as DataElabItem).Text = ranking;
                (App.ResourceData["RankingLapCell"] as DataElabItem).Text = ranking_heat;
                (App.ResourceData["StartListCell"] as DataElabItem).Text = list;
                (App.ResourceData["RankingHeatCell"] as DataElabItem).Text = ranking_heat_series;
                (App.ResourceData["RankingLapHeatCell"] as DataElabItem).Text = ranking_heat_lane;
                (App.ResourceData["StartListHeatCell"] as DataElabItem).Text = list_heat;

                single_row = string.Empty;

                // With ROW_COUNT at 3, the database and text-file cells get three rows, Cell(0,0)
                // through Cell(2,29), rather than an empty string.
                for (int iRow = 0; iRow < ROW_COUNT; iRow++)
                {
                    for (int iCol = 0; iCol < 30; iCol++)
                    {
                        single_row += $"Cell({iRow},{iCol})";

                        if (iCol != 29)
                            single_row += " \t";
                    }

                    single_row += "#$#";
                }

                foreach (DictionaryEntry s in App.ResourceData)
                {
                    // As in TestData, every item whose key starts with DatabaseCell is reset to
                    // the three-row grid, not to an empty string.
                    if (s.Key.ToString().StartsWith("DatabaseCell"))
                        (s.Value as DataElabItem).Text = single_row;
                }

                (App.ResourceData["TextFileCell"] as DataElabItem).Text = single_row;
            })
            { IsBackground = true }.Start();

            // An empty name is passed here, where TestData passes "Test DB". As in TestData, the
            // call does not wait for the worker thread.
            App.DatabaseView.SetTestDB(string.Empty);
        }

        #endregion TEST MODE
    }
}
