namespace PriroNex
{
    /// <summary>
    /// Place of a built-in transition in the Designer's transition list (0 is the "None" / "Same like In" entry).
    /// </summary>
    public enum SVTranslationStoryboardOrder
    {
        None,
        Visibility,
        Fade,
        Slide,
        SlideFade,
        SlideSmooth,
        SlideBounce,
        SlideElastic,
        Zoom,
        ZoomFade,
        Stretch,
        Grow,
        Rotate,
        RotateZoom,
        FlipHorizontal,
        FlipVertical,
        Pop,
        GrowFade,
        SlideZoom,
        StretchFade,
        Custom
    }
}
