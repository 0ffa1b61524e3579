namespace PriroNex
{
    public enum RunningState
    {
        Stopped,
        Running
    }
}
