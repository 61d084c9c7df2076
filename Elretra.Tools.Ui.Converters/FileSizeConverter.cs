/*
 * Formats a byte count as a readable size in 1024 steps. The double and long overloads take the
 * absolute value and funnel into the ulong version, which the binding converter also calls.
 * Converting back is not supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Elretra.Tools.Ui.Converters
{
    public class FileSizeConverter : IValueConverter
    {
        static string[] _sizeSuffixes = { "bytes", "KB", "MB", "GB", "TB", "PB", "EB" };
        public static string ToString(ulong bytes)
        {
            // The order is the whole number of 1024 powers and indexes the suffix table: 1536
            // gives order 1 and prints 1.5 KB, while anything under 1024 stays in plain bytes.
            int order = bytes == 0 ? 0 : (int)Math.Log(bytes, 1024);
            if (order == 0)
            {
                return string.Format("{0} bytes", bytes);
            }
            double num = Math.Round((bytes / Math.Pow(1024, order)), 1);
            return string.Format("{0:n1} {1}", num, _sizeSuffixes[order]);
        }
        public static string ToString(double dblBytes)
        {
            return ToString(System.Convert.ToUInt64(Math.Abs(dblBytes)));
        }
        public static string ToString(long lngBytes)
        {
            return ToString((ulong)Math.Abs(lngBytes));
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ToString(System.Convert.ToUInt64(value));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
