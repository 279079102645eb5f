/*
 * String keys for chart axes, one per axis role: linear or logarithmic Y, an alternate linear or
 * logarithmic Y, and category, linear or logarithmic X. A series picks its axis by setting one of
 * these as its axis key.
 */
namespace ZenmeTix.Wpf.Charting
{
    public static class ChartAxes
    {
        public static readonly string LinearYAxis = "LINEAR_Y_AXIS_PART";
        public static readonly string LogarithmicYAxis = "LOGARITHMIC_Y_AXIS_PART";
        public static readonly string LinearYAltAxis = "LINEAR_Y_ALT_AXIS_PART";
        public static readonly string LogarithmicYAltAxis = "LOGARITHMIC_Y_ALT_AXIS_PART";

        public static readonly string CategoryXAxis = "CATEGORY_X_AXIS_PART";
        public static readonly string LinearXAxis = "LINEAR_X_AXIS_PART";
        public static readonly string LogarithmicXAxis = "LOGARITHMIC_X_AXIS_PART";
    }
}
