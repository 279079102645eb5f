/*
 * Lets component-model type conversion turn strings into DataPath instances and DataPath instances
 * back into their full text, deferring every other case to the base TypeConverter.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace ZenmeTix.MonteCarlo
{
    public class DataPathConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            if (sourceType == typeof(string))
                return true;

            return base.CanConvertFrom(context, sourceType);
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            if (destinationType == typeof(string))
                return true;

            return base.CanConvertTo(context, destinationType);
        }

        public override object ConvertFrom(
            ITypeDescriptorContext context,
            CultureInfo culture,
            object value)
        {
            // Null converts to null rather than to the default root path.
            if (value is null)
                return null;

            // An empty or whitespace string becomes the default root path through the DataPath
            // constructor.
            if (value is string strValue)
                return new DataPath(strValue);

            return base.ConvertFrom(context, culture, value);
        }

        public override object ConvertTo(
            ITypeDescriptorContext context,
            CultureInfo culture,
            object value,
            Type destinationType)
        {
            value = value ?? null;

            // Values that are not DataPath go to the base converter unchanged.
            if (!(value is DataPath nValue))
                return base.ConvertTo(context, culture, value, destinationType);

            if (destinationType == typeof(string))
                return nValue.ToString();

            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
