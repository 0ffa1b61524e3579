/*
 * Callback given a clicked header and a sort type, returning a sort type.
 */
namespace PriroNex
{
    public delegate SortType HeaderClickedDelegate(Header header, SortType SortType);
}
