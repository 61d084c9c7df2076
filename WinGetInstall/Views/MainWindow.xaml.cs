/*
 * Main window code-behind that defers to MainWindowViewModel. On load it awaits the view model's
 * initialization, and on closing it lets the view model either veto the close or run its close
 * handling.
 */
using Prism.Modularity;
using System;
using System.ComponentModel;
using System.Windows;
using WinGetInstall.ViewModels;

namespace WinGetInstall.Views
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();

            this.Closing += MainWindow_Closing;
        }

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.DataContext is MainWindowViewModel vm)
            {
                await vm.InitializeAsync();
            }
        }

        private void MainWindow_Closing(object sender, CancelEventArgs e)
        {
           // If DataContext is not a MainWindowViewModel, the window closes without any check.
           if (this.DataContext is MainWindowViewModel vm)
            {
                if (vm.CanClose())
                {
                    vm.OnClose();
                }
                else
                {
                    e.Cancel = true;
                }
            }
        }
    }
}
