/*
 * Holds one greeting string and notifies bindings on every assignment, even when the value is
 * unchanged.
 */
namespace Lanviro.Avalonia.Trayer.ViewModels
{
    public class MainWindowViewModel : ViewModelBase
    {
        private string _greeting;

        public string Greeting
        {
            get => _greeting;
            set
            {
                _greeting = value;
                RaisePropertyChanged();
            }
        }
    }
}
