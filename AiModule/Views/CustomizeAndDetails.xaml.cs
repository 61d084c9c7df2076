/*
 * Code-behind for the customize-and-details view. Pressing Return while the question box has focus
 * runs the view model's Ask command, but only when CanExecute allows it. Selecting the last list
 * item scrolls that item into view after a short delay.
 */
using PCmover.Infrastructure;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace AiModule.Views
{
    /// <summary>
    /// Interaction logic for CustomizeAndDetails.xaml
    /// </summary>
    public partial class CustomizeAndDetails : UserControl
    {
        private ViewModels.CustomizeAndDetailsViewModel _vm => DataContext as ViewModels.CustomizeAndDetailsViewModel;

        public CustomizeAndDetails()
        {
            this.InitializeComponent();
            KeyDown += CustomizeAndDetails_KeyDown;
        }

        private void CustomizeAndDetails_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return && tbQuestion.IsFocused && _vm.Ask.CanExecute())
            {
                _vm.Ask.Execute();
            }
        }
        
        private async void ListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (TheList.Items.Count > 0 && TheList.SelectedIndex == TheList.Items.Count - 1)
            {
                // The 100 ms await yields to the UI so the list can finish updating first. The
                // last item is read again after the wait, in case the list has grown.
                await Task.Delay(100);
                object item = TheList.Items[TheList.Items.Count - 1];
                TheList.ScrollIntoView(item);
            }
        }
    }
}
