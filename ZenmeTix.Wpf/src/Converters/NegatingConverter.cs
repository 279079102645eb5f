/*
 * Inverts a boolean. Affinity is 1 only for a bool-to-bool conversion and -1 for every other pair.
 */
using System;
using System.Windows.Data;

namespace ZenmeTix.Wpf.Converters
{
    [ValueConversion(typeof(bool), typeof(bool))]
    public class NegatingConverter : ConverterBase
    {
        public static NegatingConverter Instance { get => _instance.Value; }
        static readonly Lazy<NegatingConverter> _instance = new Lazy<NegatingConverter>();

        public override int GetAffinityForObjects(Type fromType, Type toType)
        {
            if (fromType == typeof(bool) && toType == typeof(bool))
            {
                return 1;
            }
            return -1;
        }

        public override bool TryConvert(object from, Type toType, object conversionHint, out object result)
        {
            result = null;
            // Unwrapping Nullable lets a bool? target take the negated value too.
            toType = Nullable.GetUnderlyingType(toType) ?? toType;

            // Any other source, including null, leaves the result null and returns false.
            if (from is bool && toType == typeof(bool))
            {
                result = !(bool)from;
                return true;
            }
            return false;
        }
    }
}
