/*
 * Converts a zoom value for ReactiveUI bindings by clamping it to 10 through 400 and dropping the
 * fraction, so 523.7 becomes 400, 55.9 becomes 55 and 3 becomes 10.
 */
using Splat;
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;

using ReactiveUI;

namespace ZenmeTix.Wpf.Controls
{
    public class ZoomTypeConverter : IBindingTypeConverter, IEnableLogger
    {
        public static ZoomTypeConverter Instance => instance.Value;
        /// <summary>
        /// Claims affinity 10 for three type pairs and 0 for any other pair, so a binding only
        /// picks this converter for those pairs.
        /// </summary>
        public int GetAffinityForObjects(Type fromType, Type toType)
        {
            if (fromType == typeof(double?) && toType == typeof(double?))
            {
                return 10;
            }
            if (fromType == typeof(string) && toType == typeof(double?))
            {
                return 10;
            }
            if (fromType == typeof(double) && toType == typeof(string))
            {
                return 10;
            }
            return 0;
        }

        public bool TryConvert(object from, Type toType, object conversionHint, out object result)
        {
            if (from == null)
            {
                result = null;
                return false;
            }

            var zoom = (double)from;
            result = Math.Floor(MoreMath.Clamp(zoom, 10, 400));
            return true;
        }

        /// <summary>
        /// Lazy creates the shared instance on the first read of Instance.
        /// </summary>
        private static readonly Lazy<ZoomTypeConverter> instance = new Lazy<ZoomTypeConverter>();
    }
}
