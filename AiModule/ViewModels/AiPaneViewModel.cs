/*
 * Keeps the AI pane's tab region and app-info region in step with events published through the
 * Prism event aggregator. The constructor subscribes every handler with ThreadOption.UIThread, so
 * region changes and the bound IsAppInfoVisible flag are only touched on the UI thread. The enable
 * events add a view to a region only when no view of that type name is already there. The disable
 * event removes the matching view if one is found. Requesting the customize-and-details screen
 * hides the app-info panel and navigates the tab region to it, while the close event only hides
 * the panel.
 */
using Elretra.Tools.Helpers;
using Elretra.Tools.Popups;
using Microsoft.Practices.Unity;
using PCmover.Infrastructure;
using PCmover.Infrastructure.Events;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using System;
using System.Linq;
using System.Reflection;

namespace AiModule.ViewModels
{
    public class AiPaneViewModel : BindableBase
    {
        IRegionManager _RegionManager;
        IUnityContainer _Container;
        /// <summary>
        /// Starts false, so the app-info panel stays hidden until an AiRequestApplicationInfo event
        /// arrives.
        /// </summary>
        bool _IsAppInfoVisible = false;

        public AiPaneViewModel(IEventAggregator eventAggregator, IRegionManager regionManager, IUnityContainer container, AiModuleData aiModuleData)
        {
            _RegionManager = regionManager;
            _Container = container;
            ModuleData = aiModuleData;
            eventAggregator.GetEvent<AiRequestApplicationInfo>().Subscribe(OnAiRequestApplicationInfo, ThreadOption.UIThread);
            eventAggregator.GetEvent<AiCloseApplicationInfo>().Subscribe(OnCloseApplicationInfo, ThreadOption.UIThread);
            eventAggregator.GetEvent<AiEnableCustomizeAndDetailsScreen>().Subscribe(OnEnableCustomizeAndDetailsScreen, ThreadOption.UIThread);
            eventAggregator.GetEvent<AiDisableCustomizeAndDetailsScreen>().Subscribe(OnDisableCustomizeAndDetailsScreen, ThreadOption.UIThread);
            eventAggregator.GetEvent<AiRequestCustomizeAndDetailsScreen>().Subscribe(OnRequestCustomizeAndDetailsScreen, ThreadOption.UIThread);
            eventAggregator.GetEvent<AiEnablePcmoverHelpScreen>().Subscribe(OnEnablePcmoverHelpScreen, ThreadOption.UIThread);
            eventAggregator.GetEvent<AiEnableAppInfoScreen>().Subscribe(OnEnableAppInfoScreen, ThreadOption.UIThread);
        }

        public bool IsAppInfoVisible
        {
            get => _IsAppInfoVisible;
            // SetProperty raises PropertyChanged only when the value really changes, so a repeated
            // show or hide event causes no extra binding update.
            set => SetProperty(ref _IsAppInfoVisible, value);
        }

        private AiModuleData ModuleData { get; }
        private LlTraceSource Ts => ModuleData.Ts;


        /// <summary>
        /// The ApplicationInfo payload is not read here; the event only makes the panel visible.
        /// </summary>
        private void OnAiRequestApplicationInfo(ApplicationInfo info)
        {
            IsAppInfoVisible = true;
        }

        private void OnEnableCustomizeAndDetailsScreen()
        {
            // Views are matched by their runtime type name against the region-name constant, so
            // publishing the enable event several times still registers the view only once.
            if (!_RegionManager.Regions[RegionNames.AiTabRegion].Views.Any(x => x.GetType().Name == RegionNames.AiCustomizeAndDetailsScreen))
            {
                Ts.TraceInformation($"Registering {RegionNames.AiCustomizeAndDetailsScreen} view");
                _RegionManager.RegisterViewWithRegion(RegionNames.AiTabRegion, typeof(Views.CustomizeAndDetails));
            }
        }

        private void OnDisableCustomizeAndDetailsScreen()
        {
            // If no view with that type name is in the region, nothing is removed and the event
            // has no effect.
            var view = _RegionManager.Regions[RegionNames.AiTabRegion].Views.FirstOrDefault(x => x.GetType().Name == RegionNames.AiCustomizeAndDetailsScreen);
            if (view != null)
            {
                Ts.TraceInformation($"Removing {RegionNames.AiCustomizeAndDetailsScreen} view");
                _RegionManager.Regions[RegionNames.AiTabRegion].Remove(view);
            }
        }

        private void OnEnablePcmoverHelpScreen()
        {
            if (!_RegionManager.Regions[RegionNames.AiTabRegion].Views.Any(x => x.GetType().Name == RegionNames.AiPcmoverHelpScreen))
            {
                Ts.TraceInformation($"Registering {RegionNames.AiPcmoverHelpScreen} view");
                _RegionManager.RegisterViewWithRegion(RegionNames.AiTabRegion, typeof(Views.PcmoverHelp));
            }
        }

        private void OnEnableAppInfoScreen()
        {
            if (!_RegionManager.Regions[RegionNames.AiAppInfoRegion].Views.Any(x => x.GetType().Name == nameof(Views.AppInfo)))
            {
                Ts.TraceInformation($"Registering {RegionNames.AiAppInfoRegion} view");
                // Unlike the tab views, which are registered by type, AppInfo is built through a
                // factory that resolves it from the Unity container together with its constructor
                // dependencies.
                _RegionManager.RegisterViewWithRegion(RegionNames.AiAppInfoRegion, () => _Container.Resolve<Views.AppInfo>());
            }
        }

        private void OnRequestCustomizeAndDetailsScreen()
        {
            // The app-info panel is hidden before the tab region is switched to the
            // customize-and-details view.
            IsAppInfoVisible = false;
            _RegionManager.RequestNavigate(RegionNames.AiTabRegion, new Uri(RegionNames.AiCustomizeAndDetailsScreen, UriKind.Relative));
        }

        private void OnCloseApplicationInfo()
        {
            IsAppInfoVisible = false;
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
        }
    }
}
