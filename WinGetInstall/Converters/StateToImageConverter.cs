/*
 * Picks an icon for an app's state in a WPF binding. The install states get a check image, and the
 * uninstall states get an uninstall image. Both are loaded from relative asset URIs.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace WinGetInstall.Converters
{
    public class StateToImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is AppState state)
            {
                switch (state)
                {
                    case AppState.Install:
                    case AppState.Installing:
                    case AppState.Finished:
                        // A new BitmapImage is created on each conversion.
                        return new BitmapImage(new Uri("/Assets/Check.png", UriKind.Relative));
                    case AppState.Uninstall:
                    case AppState.Uninstalling:
                    case AppState.UninstallFinished:
                        return new BitmapImage(new Uri("/Assets/Uninstall.png", UriKind.Relative));
                }
            }
            // UnsetValue, rather than null, lets the binding use its fallback or default value.
            // For example, Skip or Failed gets no image from here.
            return DependencyProperty.UnsetValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
