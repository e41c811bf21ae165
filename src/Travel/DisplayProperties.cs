/*
 * Flag values that can be combined; None is 0, so ShowEndDate | ShowLiters equals 3.
 */
using System;

namespace Lannetra.Service.Intranet.Travel
{
    [Flags]
    public enum DisplayProperties
    {
        None = 0,
        ShowEndDate = 1,
        ShowLiters = 2
    }
}
