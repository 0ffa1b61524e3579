namespace PriroNex
{
    public enum WindowType
    {
        AllPlayWindows = 0,
        PreviewWindow = 1,
        PlayWindow1 = 2,
        PlayWindow2 = 3,
        PlayWindow3 = 4,
        PlayWindow4 = 5,
        PlayWindow5 = 6,
        PlayWindow6 = 7,
        PlayWindow7 = 8,
        PlayWindow8 = 9,
        PlayWindow9 = 10,
        PlayWindow10 = 11
    }
}
