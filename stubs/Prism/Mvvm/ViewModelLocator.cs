// Stand-in for Prism 6's Prism.Mvvm.ViewModelLocator: the AutoWireViewModel attached property that gives
// a view (NS.Views.Name) its view-model (NS.ViewModels.NameViewModel, or NameModel for a name ending in View).
using System;
using System.ComponentModel;
using System.Windows;

namespace Prism.Mvvm
{
    public static class ViewModelLocator
    {
        /// <summary>Builds a view-model; the bootstrapper sets it to its container.</summary>
        public static Func<Type, object> ViewModelFactory { get; set; } = Activator.CreateInstance;

        public static readonly DependencyProperty AutoWireViewModelProperty = DependencyProperty.RegisterAttached(
            "AutoWireViewModel", typeof(bool), typeof(ViewModelLocator), new PropertyMetadata(false, OnAutoWireViewModelChanged));

        public static bool GetAutoWireViewModel(DependencyObject obj) => (bool)obj.GetValue(AutoWireViewModelProperty);

        public static void SetAutoWireViewModel(DependencyObject obj, bool value) => obj.SetValue(AutoWireViewModelProperty, value);

        private static void OnAutoWireViewModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(bool)e.NewValue || DesignerProperties.GetIsInDesignMode(d) || !(d is FrameworkElement view))
                return;
            var viewType = view.GetType();
            // Only this naming convention applies here; Prism also uses view-model types
            // registered with ViewModelLocationProvider.
            var name = viewType.FullName.Replace(".Views.", ".ViewModels.");
            name += name.EndsWith("View") ? "Model" : "ViewModel";
            var viewModelType = viewType.Assembly.GetType(name);
            if (viewModelType != null)
                view.DataContext = ViewModelFactory(viewModelType);
        }
    }
}
