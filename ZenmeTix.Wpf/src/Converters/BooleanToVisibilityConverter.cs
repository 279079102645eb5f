using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace ZenmeTix.Wpf.Converters
{
    /// <summary>
    /// Converts a <see cref="bool"/> to a <see cref="Visibility"/>.
    /// </summary>
    public class BooleanToVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// Gets or sets the value that makes the element hidden or collapsed.
        /// </summary>
        public bool TriggerValue
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value that indicates whether the UI wants the element to be invisible and still take up the space in the layout.
        /// </summary>
        public bool IsHidden
        {
            get;
            set;
        }

        /// <summary>
        /// Retrieves the standard visibility state corresponding to the value of the specified <see cref="System.Windows.DependencyProperty"/>.
        /// </summary>
        /// <param name="dependencyPropertyValueToConvert">The value of the <see cref="System.Windows.DependencyProperty"/> to convert to a <see cref="Visibility"/> value.</param>
        /// <returns>Returns <see cref="Visibility.Collapsed"/> or <see cref="Visibility.Hidden"/>, depending on the state of <see cref="IsHidden"/>, if the specified value equals <see cref="TriggerValue"/>; otherwise, it returns <see cref="Visibility.Visible"/>. Returns <see cref="DependencyProperty.UnsetValue"/> for values that are not a <see cref="bool"/>.</returns>
        private object GetVisibility(object dependencyPropertyValueToConvert)
        {
            // Non-bool input, including null, yields UnsetValue so the binding falls back to its
            // default.
            if (!(dependencyPropertyValueToConvert is bool))
            {
                return DependencyProperty.UnsetValue;
            }

            var value = (bool)dependencyPropertyValueToConvert;

            // Handle double-true or double-false scenarios.
            if ((value && TriggerValue && IsHidden) || (!value && !TriggerValue && IsHidden))
            {
                return Visibility.Hidden;
            }
            else if ((value && TriggerValue && !IsHidden) || (!value && !TriggerValue && !IsHidden))
            {
                return Visibility.Collapsed;
            }

            // Reached only when value differs from TriggerValue.
            return Visibility.Visible;
        }

        #region IValueConverter Implementation

        /// <summary>
        /// Converts a bool to a <see cref="Visibility"/>.
        /// </summary>
        /// <param name="dependencyPropertyValueToConvert">The dependency property value to convert. Expected to be a <see cref="bool"/>.</param>
        /// <param name="targetType">The type of the target property (always the same as the return type).</param>
        /// <param name="parameter">A parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns>A visibility value indicating if the dependency property is visible or not.</returns>
        public object Convert(object dependencyPropertyValueToConvert, System.Type targetType, object parameter, CultureInfo culture)
        {
            return GetVisibility(dependencyPropertyValueToConvert);
        }

        /// <summary>
        /// Does no functionality except throw <see cref="System.NotImplementedException"/>
        /// </summary>
        /// <param name="visibilityValueToConvert">The visibility value to convert.</param>
        /// <param name="targetType">The type of the target property (always the same as the return type).</param>
        /// <param name="parameter">A parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns>Nothing.</returns>
        public object ConvertBack(object visibilityValueToConvert, System.Type targetType, object parameter, CultureInfo culture)
        {
            // One-way only; binding back from Visibility throws.
            throw new System.NotImplementedException();
        }
        #endregion
    }
}
