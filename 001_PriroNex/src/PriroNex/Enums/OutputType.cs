namespace PriroNex
{
    /// <summary>
    /// Output of the play windows; the values are the Configuration page's combo indices.
    /// </summary>
    public enum OutputType
    {
        Emulator = 0,
        EmulatorTestRendering = 1,
        EmulatorMultiWindow = 2,
        DeckLink = 3,
        None
    }
}
