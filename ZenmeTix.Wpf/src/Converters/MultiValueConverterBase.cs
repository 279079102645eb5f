/*
 * Base for multi-value converters that also works as a XAML markup extension: ProvideValue hands
 * back the instance itself, so a subclass can be written inline in a binding instead of declared
 * as a resource.
 */
using System;
using System.Windows.Data;
using System.Windows.Markup;

namespace ZenmeTix.Wpf.Converters
{
    public abstract class MultiValueConverterBase : MarkupExtension, IMultiValueConverter
    {
        // IMultiValueConverter Implementation
        public abstract object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture);
        public abstract object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture);
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
