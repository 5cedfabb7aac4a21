using Android.App;
using Android.Util;

namespace System;

public static class AndroidLayoutHelper
{
    /// <summary>
    /// Convert the value in pixels to device-independent pixels (dp).
    /// </summary>
    /// <param name="px">The value in pixels that you want to convert to dp.</param>
    /// <returns>The value in dp.</returns>
    public static float PxToDp(this int px)
    {
        // Divides by the display density. For example, 300 px at density 2.0 gives 150 dp.
        // Application.Context must already be set when this is called.
        return px / Application.Context.Resources.DisplayMetrics.Density;
    }

    public static float PxToDp(this float px)
    {
        return px / Application.Context.Resources.DisplayMetrics.Density;
    }

    public static float DpToPx(this float dp)
    {
        // Dip scaling multiplies by the density, so 16 dp at density 2.0 gives 32 px.
        return TypedValue.ApplyDimension(ComplexUnitType.Dip, dp, Application.Context.Resources.DisplayMetrics);
    }
}
