/*
 * Bindable record of one package: its display name, the Id passed to winget, and its State. Each
 * setter goes through SetProperty, so bound views see the State changes WinGet makes, including
 * those from its background output-reading task.
 */
using Prism.Mvvm;

namespace WinGetInstall
{
    public class InstallableApp : BindableBase
    {
        private string _name;
        private string _id;
        private AppState _state;

        public string Name
        {
            get { return _name; }
            set
            {
                _ = SetProperty(ref _name, value);
            }
        }

        public string Id
        {
            get { return _id; }
            set
            {
                _ = SetProperty(ref _id, value);
            }
        }

        public AppState State
        {
            get { return _state; }
            set
            {
                _ = SetProperty(ref _state, value);
            }
        }
    }
}
