/*
 * Lists horizontal alignment choices: left, center, right and Auto.
 */
namespace PriroNex
{
    public enum Alignment
    {
        Left,
        Center,
        Right,
        Auto
    }
}
