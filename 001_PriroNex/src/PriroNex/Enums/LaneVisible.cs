/*
 * Lists lane display choices: no lanes, 8 lanes or 10 lanes.
 */
namespace PriroNex
{
    public enum LaneVisible
    {
        NoLane,
        Lane8, 
        Lane10
    }
}
