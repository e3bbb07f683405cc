/*
 * Minimal INotifyPropertyChanged base that raises PropertyChanged by name.
 */
using System.ComponentModel;

namespace TiltShiftStudio.ViewModels
{
    public abstract class VMBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            // Local copy, so an unsubscribe between the check and the call cannot leave a null
            // delegate.
            var e_Handler = PropertyChanged;
            if (e_Handler != null)
            {
                e_Handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
