namespace PriroNex
{
    /// <summary>
    /// Index of a built-in transition: the value of SVUserControl.TransitionIndex(Out) (0 = none / same like in).
    /// </summary>
    public enum SVTranslationStoryboardIndex
    {
        None,
        VisibilityIndex,
        FadeIndex,
        SlideIndex,
        SlideFadeIndex,
        SlideSmoothIndex,
        SlideBounceIndex,
        SlideElasticIndex,
        ZoomIndex,
        ZoomFadeIndex,
        StretchIndex,
        GrowIndex,
        RotateIndex,
        RotateZoomIndex,
        FlipHorizontalIndex,
        FlipVerticalIndex,
        PopIndex,
        GrowFadeIndex,
        SlideZoomIndex,
        StretchFadeIndex,
        CustomIndex
    }
}
