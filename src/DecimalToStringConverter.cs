/*
 * WPF binding converter between a decimal source and its text. Convert formats with the current
 * thread's culture, while ConvertBack parses with the binding's culture.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace ExplicitRungeKuttaSolver
{
    public class DecimalToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ((decimal)value).ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            decimal decimalValue = default(decimal);
            // Commas become dots before parsing, and text that still fails to parse yields 0
            // rather than an error.
            decimal.TryParse(value.ToString()?.Replace(',', '.'), System.Globalization.NumberStyles.Any, culture, out decimalValue);
            return decimalValue;
        }
    }
}
