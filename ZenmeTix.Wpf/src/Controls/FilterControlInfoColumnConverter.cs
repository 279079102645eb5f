/*
 * Converts an ExpandDirection value into a boxed integer. Vertical directions give 2 and
 * horizontal directions give 0. Any other input fails through the TryConvert contract instead of
 * throwing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ZenmeTix.Wpf.Converters;

namespace ZenmeTix.Wpf.Controls
{
    public class FilterControlInfoColumnConverter : ConverterBase
    {
        /// <summary>
        /// The targetType and conversionHint arguments are ignored, so the same integer is returned
        /// whatever type the binding asks for.
        /// </summary>
        public override bool TryConvert(
            object value, 
            Type targetType, 
            object conversionHint, 
            out object result)
        {
            ExpandDirection expandDirection;
            // A null value or any non-ExpandDirection object fails here with a null result.
            if (value is ExpandDirection)
            {
                expandDirection = (ExpandDirection)value;
            }
            else
            {
                result = null;
                return false;
            }

            // For example, Up yields 2 and Left yields 0, stored as a boxed int.
            switch (expandDirection)
            {
                case ExpandDirection.Down:
                    result = 2;
                    break;

                case ExpandDirection.Up:
                    result = 2;
                    break;

                case ExpandDirection.Left:
                    result = 0;
                    break;

                case ExpandDirection.Right:
                    result = 0;
                    break;

                // Reached only by an integer cast to ExpandDirection that matches none of the four
                // named members.
                default:
                    result = null;
                    return false;
            }
            return true;
        }
    }
}
