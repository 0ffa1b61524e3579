namespace PriroNex
{
    public enum TransitionDirection
    {
        Top,
        Down,
        Left,
        Right,
        TopLeft,
        TopRight,
        DownLeft,
        DownRight
    }
}
