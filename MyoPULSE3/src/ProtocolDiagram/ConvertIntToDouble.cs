/*
 * WPF one-way binding converter: a boxed int becomes a double when the target type is double. Null
 * or any other target type passes through unchanged, and a boxed value that is not exactly an int
 * yields DependencyProperty.UnsetValue.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace ProtocolDiagram
{
    [ValueConversion(typeof(int), typeof(double))]
    public class ConvertIntToDouble : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                if (targetType == typeof(double) && value != null)
                    return (double)(int)value;
            }
            catch (InvalidCastException)
            {
                return DependencyProperty.UnsetValue;
            }

            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Target-to-source updates are never applied.
            return DependencyProperty.UnsetValue;
        }
    }
}
