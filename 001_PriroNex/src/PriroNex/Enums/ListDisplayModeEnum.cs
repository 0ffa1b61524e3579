/*
 * Lists list display modes; AlwaysVisible is an alias that shares Stack's value of zero.
 */
using System.Collections.Generic;

namespace PriroNex
{
    public enum ListDisplayModeEnum
    {
        Stack,
        AlwaysVisible = Stack,
        FIFOStack,
        Wrap,
        FIFOWrap,
        Page,
        LeftScrolling,
        OneByOne,
        PageAutoSize
    }
}
