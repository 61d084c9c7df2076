/*
 * A Prism module that the bootstrapper adds to the catalog; it keeps the container and region
 * manager it is given, and its Initialize does nothing.
 */
using Microsoft.Practices.Unity;
using Prism.Modularity;
using Prism.Regions;
using WinGetInstall.Views;

namespace WinGetInstall
{
    public class ContentModule : IModule
    {
        private readonly IUnityContainer container;
        private readonly IRegionManager regionManager;

        public ContentModule(IUnityContainer container, RegionManager regionManager)
        {
            this.container = container;
            this.regionManager = regionManager;
        }

        public void Initialize()
        {
        }
    }
}
