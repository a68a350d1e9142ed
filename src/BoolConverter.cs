/*
 * WPF binding converter that turns a bool into its negation for display; only one-way binding
 * works, since ConvertBack throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace ExplicitRungeKuttaSolver
{
    public class BoolConverter : IValueConverter
    {
        public object? Convert(object? value, Type targetType, object parameter, CultureInfo culture)
        {
            // Unboxing throws if value is null or is not a bool.
            return (bool)value! ? false : true;
        }
        public object ConvertBack(object? value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

    }
}
