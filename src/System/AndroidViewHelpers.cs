/*
 * Converts between physical pixels and density-independent pixels using the application context's
 * display density, as extension methods on int and float.
 */
using Android.App;
using Android.Util;

namespace System
{
    public static class AndroidViewHelpers
    {
        public static float PxToDp(this int px)
        {
            // Divides by density, so 100 px at density 2.0 gives 50 dp.
            return px / Application.Context.Resources.DisplayMetrics.Density;
        }

        public static float PxToDp(this float px)
        {
            return px / Application.Context.Resources.DisplayMetrics.Density;
        }

        public static float DpToPx(this float dp)
        {
            // Dip conversion multiplies by the same density, undoing PxToDp.
            return TypedValue.ApplyDimension(
                ComplexUnitType.Dip,
                dp,
                Application.Context.Resources.DisplayMetrics
            );
        }
    }
}
