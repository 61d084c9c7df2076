// Stand-in for Prism 6's Prism.Unity.UnityBootstrapper: starts a WPF program on the Unity container
// (container, event aggregator, region manager, module catalog, shell, then the catalogued modules).
using System.Windows;
using Microsoft.Practices.Unity;
using Prism.Events;
using Prism.Modularity;
using Prism.Mvvm;
using Prism.Regions;

namespace Prism.Unity
{
    public abstract class UnityBootstrapper
    {
        public IUnityContainer Container { get; protected set; }
        protected DependencyObject Shell { get; set; }
        protected ModuleCatalog ModuleCatalog { get; set; }

        /// <summary>
        /// Unlike Prism's Run, this has no ConfigureContainer hook and sets no region manager on
        /// the shell. Modules are initialized in catalogue order without a module manager.
        /// </summary>
        public void Run()
        {
            Container = new UnityContainer();
            ModuleCatalog = new ModuleCatalog();
            Container.RegisterInstance(ModuleCatalog);
            Container.RegisterInstance<IEventAggregator>(new EventAggregator());
            Container.RegisterInstance<IRegionManager>(new RegionManager(Container));
            ViewModelLocator.ViewModelFactory = Container.Resolve;

            ConfigureModuleCatalog();
            Shell = CreateShell();
            if (Shell != null)
                InitializeShell();

            foreach (var moduleType in ModuleCatalog.Modules)
                ((IModule)Container.Resolve(moduleType)).Initialize();
        }

        protected virtual void ConfigureModuleCatalog() { }

        protected abstract DependencyObject CreateShell();

        protected virtual void InitializeShell() { }
    }
}
