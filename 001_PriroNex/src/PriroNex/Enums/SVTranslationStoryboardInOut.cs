namespace PriroNex
{
    public enum SVTranslationStoryboardInOut
    {
        In,
        Out
    }
}
