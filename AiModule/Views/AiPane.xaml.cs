using AiModule.ViewModels;
using PCmover.Infrastructure;
using Prism.Regions;
using System.Windows.Controls;

namespace AiModule.Views
{
    /// <summary>
    /// Interaction logic for AiPane.xaml: the AI tabs and the application info over them.
    /// </summary>
    public partial class AiPane : UserControl
    {
        public AiPane(AiPaneViewModel viewModel, IRegionManager regionManager)
        {
            InitializeComponent();
            DataContext = viewModel;
            // Both controls show the region's view collections directly, so views registered in
            // these regions appear without code here.
            Tabs.ItemsSource = regionManager.Regions[RegionNames.AiTabRegion].Views;
            AppInfoHost.ItemsSource = regionManager.Regions[RegionNames.AiAppInfoRegion].Views;
        }
    }
}
