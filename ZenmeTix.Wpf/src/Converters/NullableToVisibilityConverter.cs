/*
 * Maps null to NullValue, Collapsed by default, and any other value to NotNullValue, which
 * defaults to Visible as the enum's default member.
 */
using System;
using System.Windows;

namespace ZenmeTix.Wpf.Converters
{
    public class NullableToVisibilityConverter: ConverterBase
    {
        public  Visibility NullValue { get; set; } = Visibility.Collapsed;
        public Visibility NotNullValue { get; set; }
        


        public override int GetAffinityForObjects(Type value, Type targetType)
        {
            // Reports affinity 1 for every type pair, and TryConvert always succeeds.
            return 1;
        }

        public override bool TryConvert(object value, Type targetType, object conversionHint, out object result)
        {

            result = NotNullValue;

            if (value == null)
                result = NullValue;
            return true;

        }



    }
}
