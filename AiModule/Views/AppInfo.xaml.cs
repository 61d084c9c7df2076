using AiModule.ViewModels;
using System.Windows.Controls;

namespace AiModule.Views
{
    /// <summary>
    /// Interaction logic for AppInfo.xaml: the AI's answer about one application.
    /// </summary>
    public partial class AppInfo : UserControl
    {
        public AppInfo(AppInfoViewModel viewModel)
        {
            InitializeComponent();
            // The view model is supplied by whoever builds the view.
            DataContext = viewModel;
        }
    }
}
