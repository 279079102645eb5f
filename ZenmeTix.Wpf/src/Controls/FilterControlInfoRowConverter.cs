/*
 * Converts an ExpandDirection value into a boxed integer. Vertical directions give 0 and
 * horizontal directions give 1, which is the reverse grouping of the column converter's values.
 * Any other input fails without throwing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ZenmeTix.Wpf.Converters;

namespace ZenmeTix.Wpf.Controls
{
    public class FilterControlInfoRowConverter : ConverterBase
    {
        public override bool TryConvert(
            object value, 
            Type targetType, 
            object conversionHint, 
            out object result)
        {
            ExpandDirection expandDirection;
            // A null value or any non-ExpandDirection object gives false with a null result, so
            // the caller sees a failed conversion.
            if (value is ExpandDirection)
            {
                expandDirection = (ExpandDirection)value;
            }
            else
            {
                result = null;
                return false;
            }

            // For example, Down yields 0 and Right yields 1. Both results are boxed ints.
            switch (expandDirection)
            {
                case ExpandDirection.Down:
                    result = 0;
                    break;

                case ExpandDirection.Up:
                    result = 0;
                    break;

                case ExpandDirection.Left:
                    result = 1;
                    break;

                case ExpandDirection.Right:
                    result = 1;
                    break;

                // Catches undefined numeric enum values cast to ExpandDirection.
                default:
                    result = null;
                    return false;
            }
            return true;
        }
    }
}
