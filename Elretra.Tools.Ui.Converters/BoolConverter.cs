/*
 * Maps nullable booleans to display strings and back. The base class holds the three configurable
 * strings, and two IValueConverter subclasses adapt it for bindings. BoolToStringConverter passes
 * values straight through, while ReverseBoolToStringConverter negates in both directions; null
 * maps to NullValue either way.
 */
using Elretra.Tools.Ui.Converters.Properties;
using System.Globalization;
using System.Windows.Data;

namespace Elretra.Tools.Ui.Converters
{
    public class BoolConverter
    {
        public BoolConverter()
        {
            // Defaults come from the YES and NO resource strings, and null shows as an empty
            // string.
            TrueValue = Resources.YES;
            FalseValue = Resources.NO;
            NullValue = string.Empty;
        }
        public string NullValue { get; set; }
        public string FalseValue { get; set; }
        public string TrueValue { get; set; }

        public string Convert(bool? value)
        {
            if (value == null)
            {
                return NullValue;
            }
            else if (value.Value == false)
            {
                return FalseValue;
            }
            else
            {
                return TrueValue;
            }
        }
        /// <summary>
        /// Convert a string to a nullable bool
        /// </summary>

        public bool? ConvertBack(string sValue)
        {
            if (sValue == null)
            {
                return null;
            }
            // Comparisons ignore case, and with the default NullValue an empty input gives null.
            if (string.Compare(sValue, NullValue, true) == 0)
            {
                return null;
            }

            // Any string that is neither NullValue nor TrueValue yields false, so "maybe" gives
            // false rather than null.
            return string.Compare(sValue, TrueValue, true) == 0;
        }
    }

    /// <summary>
    /// Binary converter
    /// </summary>
    public class BoolToStringConverter : BoolConverter, IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            // A non-bool value becomes null through the as cast and so shows NullValue.
            return Convert(value as bool?);
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            return ConvertBack(value?.ToString());
        }

    }
    /// <summary>
    /// reversed binary converter
    /// </summary>
    public class ReverseBoolToStringConverter : BoolConverter, IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            var val = value as bool?;
            if (val == null)
            {
                return Convert(val);
            }
            else
            {
                return Convert(val == null ? (bool?)null : !(bool)val);
            }
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            var val = ConvertBack(value?.ToString());
            // Null passes through unchanged; otherwise the parsed result is negated, so TrueValue
            // text binds back as false.
            return val == null ? val : !(bool)val;
        }
    }
}
