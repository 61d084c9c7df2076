/*
 * Translates the keys audio, video and image into resource text for display and returns any other
 * value unchanged; writing back always gives an empty string.
 */
using Elretra.Tools.Ui.Converters.Properties;
using System;
using System.Globalization;
using System.Windows.Data;

namespace Elretra.Tools.Ui.Converters
{
    public class PerceivedTypeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A non-string value makes the cast throw, and the empty catch then returns it as is;
            // null matches no case.
            try
            {
                switch (((string)value))
                {
                    case "audio": return Resources.PerceivedType_Audio;
                    case "video": return Resources.PerceivedType_Video;
                    case "image": return Resources.PerceivedType_Pictures;
                }
            }
            catch { }
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return string.Empty; 
        }
    }
}
