/*
 * WPF binding converter between an int source and its text.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace ExplicitRungeKuttaSolver
{
    public class IntToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ((int)value).ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int intValue = 0;
            // Commas become dots first; NumberStyles.Any with the binding culture then decides
            // what parses, and a failed parse returns 0.
            int.TryParse(value.ToString()?.Replace(',', '.'), System.Globalization.NumberStyles.Any, culture, out intValue);
            return intValue;
        }
    }
}
