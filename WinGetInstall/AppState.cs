/*
 * Lists the states an app moves through when it is installed or uninstalled, which the converters
 * map to text and images.
 */
namespace WinGetInstall
{
    public enum AppState
    {
        Unknown = 0,
        Install = 1,
        Installing = 2,
        Finished = 3,
        Failed = 4,
        AlreadyInstalled = 5,
        Skip = 6,
        NotAvailable = 7,
        NoInternet = 8,
        Uninstall = 9,
        SkipUninstall = 10,
        Uninstalling = 11,
        UninstallFinished = 12,
    }
}
