/*
 * Lists the four directions in which list entries are inserted.
 */
namespace PriroNex
{
    public enum ListInsertDirectionType
    {
        DirectionTopBottom,
        DirectionBottomTop,
        DirectionLeftRight,
        DirectionRightLeft
    }
}
