/*
 * Turns an AppState into the localized detail text shown for an app. The static lookup is shared
 * with the WPF binding converter. Only five states map to text; every other state, and any value
 * that is not an AppState, yields an empty string.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace WinGetInstall.Converters
{
    public class AppDetailConverter : IValueConverter
    {
        public static string GetDetailString(AppState State)
        {
            switch (State)
            {
                case AppState.NotAvailable: return Properties.Resources.ManualInstallRequired;
                case AppState.Finished: return Properties.Resources.SuccessfullyInstalled;
                case AppState.NoInternet: return Properties.Resources.NoInternet;
                // A failed install shows a retry message, since Start can run failed installs
                // again.
                case AppState.Failed: return Properties.Resources.WillRetry;
                case AppState.UninstallFinished: return Properties.Resources.UninstallFinished;
                // Unknown, Skip and the in-progress states all fall through to here.
                default: return string.Empty;
            }
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is AppState state)
            {
                return GetDetailString(state);
            }
            return string.Empty;
        }

        /// <summary>
        /// The binding is one-way; converting back throws.
        /// </summary>
        public virtual object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
