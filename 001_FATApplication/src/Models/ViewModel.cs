/*
 * Base of the view models: property-change notification (DomainObject), an error text and a busy
 * flag, and the loaded/unloaded commands a view runs, which call the overridable InvokeViewLoaded and
 * InvokeViewUnloaded.
 */
using System.Windows.Input;

namespace FAT.Application.Models
{
    public class ViewModel : DomainObject
    {
        private string _error;

        private bool _isBusy;

        public ViewModel()
        {
            ViewLoadedCommand = new DelegateCommand(InvokeViewLoaded);
            ViewUnloadedCommand = new DelegateCommand(InvokeViewUnloaded);
        }

        public ICommand ViewLoadedCommand { get; private set; }

        public ICommand ViewUnloadedCommand { get; private set; }

        public string Error
        {
            get { return _error; }
            set
            {
                _error = value;
                RaisePropertyChanged(@"Error");
            }
        }

        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                _isBusy = value;
                RaisePropertyChanged(@"IsBusy");
            }
        }

        protected virtual void InvokeViewLoaded(object arg)
        {
        }

        protected virtual void InvokeViewUnloaded(object arg)
        {
        }
    }
}
