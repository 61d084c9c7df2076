/*
 * Shows a placeholder in place of null, empty or whitespace text, and maps that placeholder back
 * to null when the binding writes back.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Elretra.Tools.Ui.Converters
{
    public class NotSetConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Non-string values fail the as cast and also show the placeholder.
            if (!string.IsNullOrWhiteSpace(value as string))
            {
                return value;
            }
            else
            {
                return NotSetValue;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only an exact, case-sensitive match with NotSetValue becomes null.
            if (NotSetValue == value as string)
            {
                return null;
            }
            else
            {
                return value;
            }
        }

        public string NotSetValue { get; set; } = "Not Set";
    }
}
