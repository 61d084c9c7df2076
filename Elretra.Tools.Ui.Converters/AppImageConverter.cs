/*
 * Supplies a fallback image path when the bound app image is null, and turns that fallback back
 * into null when the binding writes back.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Elretra.Tools.Ui.Converters
{
    public class AppImageConverter : IValueConverter
    {
        static string _defaultAppImage = "/WizardModule;component/Assets/DefaultAppImage.png";
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value ?? _defaultAppImage;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only an exact match with the fallback path becomes null, so the default is never
            // stored as a real image.
            if ((string)value == _defaultAppImage)
            {
                return null;
            }
            return value;
        }
    }
}
