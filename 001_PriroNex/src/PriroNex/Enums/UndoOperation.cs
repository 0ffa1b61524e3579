namespace PriroNex
{
    public enum UndoOperation
    {
        Add,
        Remove,
        Update
    }
}
