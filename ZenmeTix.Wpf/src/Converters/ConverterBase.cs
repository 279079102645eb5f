using System;
using System.Windows.Data;
using System.Windows.Markup;
using ReactiveUI;
using Splat;

namespace ZenmeTix.Wpf.Converters
{
    /// <summary>
    /// Base for converters usable by both WPF bindings and ReactiveUI; both directions route to the
    /// same TryConvert, which receives the binding's target type.
    /// </summary>
    public abstract class ConverterBase : MarkupExtension, IValueConverter, IBindingTypeConverter, IEnableLogger
    {
        /// <summary>
        /// Tries to convert.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetType">The target type.</param>
        /// <param name="conversionHint">The conversion hint.</param>
        /// <param name="result">The result.</param>
        /// <returns>True if that was successful.</returns>
        public abstract bool TryConvert(object value, Type targetType, object conversionHint, out object result);

        /// <summary>
        /// Gets the affinity for objects.
        /// </summary>
        /// <param name="fromType">The type of the from.</param>
        /// <param name="toType">The type of to.</param>
        /// <returns>The <see cref="int"/>.</returns>
        public virtual int GetAffinityForObjects(Type fromType, Type toType)
        {
            // Default negative affinity means subclasses are never picked automatically unless
            // they override this.
            return -1;
        }

        // IValueConverter Implementation
        public virtual object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            object result;
            // The success flag is ignored; whatever result TryConvert set goes straight to the
            // binding, including null.
            TryConvert(value, targetType, parameter, out result);
            return result;
        }
        public virtual object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            object result;
            TryConvert(value, targetType, parameter, out result);
            return result;
        }
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
