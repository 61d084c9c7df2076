// Stand-in for the PCmover application's message box (Elretra.Tools.Popups): the host shows its own
// popup through its event aggregator; here the WPF MessageBox shows the message on the UI thread.
// WPF does not run under Mono: paths through it are built and read, not run.
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Practices.Unity;
using Prism.Events;

namespace Elretra.Tools.Popups
{
    public static class PopupEvents
    {
        public enum MBType
        {
            OK,
            YesNo,
        }
    }

    public static class WPFMessageBox
    {
        public static Task<MessageBoxResult> ShowDialogAsync(IUnityContainer container, IEventAggregator eventAggregator, string message, string title,
            PopupEvents.MBType type = PopupEvents.MBType.OK)
        {
            var button = type == PopupEvents.MBType.YesNo ? MessageBoxButton.YesNo : MessageBoxButton.OK;
            var dispatcher = Application.Current?.Dispatcher ?? Dispatcher.CurrentDispatcher;
            return dispatcher.InvokeAsync(() => MessageBox.Show(message, title, button)).Task;
        }
    }
}
