using System.Collections.ObjectModel;

namespace PriroNex.Class
{
    /// <summary>
    /// Caption data of one athlete, answered by the timing server to a request ($STARTXB).
    /// </summary>
    public class CaptionElement
    {
        public string Number { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;
        public string Nation { get; set; } = string.Empty;
        public string HorseName { get; set; } = string.Empty;
        public string Club { get; set; } = string.Empty;
        public string Group { get; set; } = string.Empty;
        public string TotalTime { get; set; } = string.Empty;
        public string RunTime { get; set; } = string.Empty;
        public string LapTime { get; set; } = string.Empty;
        public string BestTimeTime { get; set; } = string.Empty;
        public string FirstPhaseTime { get; set; } = string.Empty;
        public string Gap { get; set; } = string.Empty;
        public string ModifiedTime { get; set; } = string.Empty;
        public string Lap { get; set; } = string.Empty;
        public string Rank { get; set; } = string.Empty;

        /// <summary>Set by the Designer's test data: the element shows this athlete whatever its number.</summary>
        public bool TestElement { get; set; }

        /// <summary>The field a caption data item (DataElab.DataType.Caption*) shows.</summary>
        public string GetText(string dataElabName)
        {
            switch (dataElabName)
            {
                case "CaptionNumber":
                case "CaptionImage":
                    return Number;
                case "CaptionName": return Name;
                case "CaptionNation": return Nation;
                case "CaptionHorseName": return HorseName;
                case "CaptionClub": return Club;
                case "CaptionGroup": return Group;
                case "CaptionTotalTime": return TotalTime;
                case "CaptionRunTime": return RunTime;
                case "CaptionLapTime": return LapTime;
                case "CaptionBestTimeTime": return BestTimeTime;
                case "CaptionFirstPhaseTime": return FirstPhaseTime;
                case "CaptionGap": return Gap;
                case "CaptionModifiedTime": return ModifiedTime;
                case "CaptionLap": return Lap;
                case "CaptionRank": return Rank;
                default: return string.Empty;
            }
        }
    }

    /// <summary>
    /// The answered caption requests: App.ResourceData["RequestList"].
    /// </summary>
    public class CaptionElements : ObservableCollection<CaptionElement>
    {
    }
}
