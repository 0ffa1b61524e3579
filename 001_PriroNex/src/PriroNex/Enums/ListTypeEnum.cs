/*
 * Lists list content kinds: rankings, start lists, their heat variants, text file and database.
 */
namespace PriroNex
{
    public enum ListTypeEnum
    {
        Ranking,
        RankingLap,
        StartList,
        RankingHeat,
        RankingLapHeat,
        StartListHeat,
        TextFile,
        Database
    }
}
