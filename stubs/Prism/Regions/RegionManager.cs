// Stand-in for Prism 6's Prism.Regions (IRegionManager, RegionManager, IRegion, INavigationAware,
// NavigationContext, NavigationParameters): named regions that hold views, views registered with a
// region, and navigation to a view by its type name. Views are held as objects: no WPF type here.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Microsoft.Practices.Unity;

namespace Prism.Regions
{
    public interface IRegionManager
    {
        IRegionCollection Regions { get; }
        IRegionManager RegisterViewWithRegion(string regionName, Type viewType);
        IRegionManager RegisterViewWithRegion(string regionName, Func<object> getContentDelegate);
        void RequestNavigate(string regionName, Uri source);
    }

    public interface IRegionCollection
    {
        /// <summary>The named region; it is made, with the views registered for it, on first use.</summary>
        IRegion this[string regionName] { get; }
    }

    public interface IRegion
    {
        string Name { get; }
        IEnumerable<object> Views { get; }
        void Add(object view);
        void Remove(object view);
    }

    public interface INavigationAware
    {
        bool IsNavigationTarget(NavigationContext navigationContext);
        void OnNavigatedTo(NavigationContext navigationContext);
        void OnNavigatedFrom(NavigationContext navigationContext);
    }

    public class NavigationContext
    {
        public NavigationContext(IRegion region, Uri uri)
        {
            Region = region;
            Uri = uri;
            Parameters = NavigationParameters.FromQuery(uri);
        }

        public IRegion Region { get; }
        public Uri Uri { get; }
        public NavigationParameters Parameters { get; }
    }

    /// <summary>Named navigation values (those of the target's query string, "?name=value&amp;...").</summary>
    public class NavigationParameters
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        /// <summary>The value of that name, or null when there is none.</summary>
        public object this[string name] => _values.TryGetValue(name, out var value) ? value : null;

        public void Add(string name, object value) => _values[name] = value;

        internal static NavigationParameters FromQuery(Uri uri)
        {
            var parameters = new NavigationParameters();
            var text = uri.OriginalString;
            var q = text.IndexOf('?');
            if (q < 0) return parameters;
            foreach (var pair in text.Substring(q + 1).Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var eq = pair.IndexOf('=');
                var name = Uri.UnescapeDataString(eq < 0 ? pair : pair.Substring(0, eq));
                parameters.Add(name, eq < 0 ? string.Empty : Uri.UnescapeDataString(pair.Substring(eq + 1)));
            }
            return parameters;
        }
    }

    public class Region : IRegion
    {
        private readonly ObservableCollection<object> _views = new ObservableCollection<object>();

        public Region(string name) { Name = name; }

        public string Name { get; }
        public IEnumerable<object> Views => _views;

        public void Add(object view)
        {
            if (view == null) throw new ArgumentNullException(nameof(view));
            if (!_views.Contains(view)) _views.Add(view);
        }

        public void Remove(object view)
        {
            if (!_views.Remove(view))
                throw new ArgumentException($"The view is not in region {Name}.", nameof(view));
        }
    }

    public class RegionManager : IRegionManager, IRegionCollection
    {
        private readonly IUnityContainer _container;
        private readonly Dictionary<string, Region> _regions = new Dictionary<string, Region>();
        private readonly Dictionary<string, List<Func<object>>> _registered = new Dictionary<string, List<Func<object>>>();

        public RegionManager() { }

        /// <summary>Views registered by type are built through this container.</summary>
        public RegionManager(IUnityContainer container) { _container = container; }

        public IRegionCollection Regions => this;

        IRegion IRegionCollection.this[string regionName]
        {
            get
            {
                lock (_regions)
                {
                    if (_regions.TryGetValue(regionName, out var region)) return region;
                    region = new Region(regionName);
                    _regions.Add(regionName, region);
                    if (_registered.TryGetValue(regionName, out var views))
                        foreach (var getView in views) region.Add(getView());
                    return region;
                }
            }
        }

        public IRegionManager RegisterViewWithRegion(string regionName, Type viewType) =>
            RegisterViewWithRegion(regionName, () => _container != null ? _container.Resolve(viewType) : Activator.CreateInstance(viewType));

        /// <summary>The view is made when the region is first used, or now if the region is in use already.</summary>
        public IRegionManager RegisterViewWithRegion(string regionName, Func<object> getContentDelegate)
        {
            lock (_regions)
            {
                if (!_registered.TryGetValue(regionName, out var views))
                    _registered.Add(regionName, views = new List<Func<object>>());
                views.Add(getContentDelegate);
                if (_regions.TryGetValue(regionName, out var region))
                    region.Add(getContentDelegate());
            }
            return this;
        }

        /// <summary>Finds the region's view whose type name is the target's path and tells it (or its view-model) it was navigated to.</summary>
        public void RequestNavigate(string regionName, Uri source)
        {
            var region = Regions[regionName];
            var text = source.OriginalString;
            var name = text.Split('?')[0];
            var view = region.Views.FirstOrDefault(v => v.GetType().Name == name);
            if (view == null) return;
            var context = new NavigationContext(region, source);
            var dataContext = view.GetType().GetProperty("DataContext")?.GetValue(view);
            var target = view as INavigationAware ?? dataContext as INavigationAware;
            target?.OnNavigatedTo(context);
        }
    }
}
