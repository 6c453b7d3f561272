/*
 * Binding converter that returns the logical negation of its input, first converting non-bool
 * values with Convert.ToBoolean; ConvertBack negates the same way, so the mapping is its own
 * inverse.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace LaserControls
{
    /// <summary>
    /// Boolean 类型的转换取反
    /// </summary>
    [ValueConversion(typeof(bool), typeof(bool))]
    public class NegateConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool ? !(bool)value : !System.Convert.ToBoolean(value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Convert(value, targetType, parameter, culture);
        }
    }
}
