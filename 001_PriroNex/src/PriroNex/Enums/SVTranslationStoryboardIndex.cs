namespace PriroNex
{
    /// <summary>
    /// Index of a built-in transition: the value of SVUserControl.TransitionIndex(Out) (0 = none / same like in) that pages
    /// save. The numbers stay fixed: a new Lottie takes 1, the Designer offers eight directions for 11 and a file for 20.
    /// </summary>
    public enum SVTranslationStoryboardIndex
    {
        None,
        VisibilityIndex,
        FadeIndex,
        SlideIndex,
        StretchIndex = 10,
        GrowIndex,
        RotateIndex,
        CustomIndex = 20
    }
}
