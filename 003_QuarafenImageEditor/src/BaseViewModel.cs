/*
 * Gives view models a PropertyChanged event that subclasses raise by property name so that bound
 * views can refresh.
 */
using System.ComponentModel;

namespace Quarafen.ImageEditor
{
    public class BaseViewModel: INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        public void RaisePropertyChanged(string name)
        {
            // This is skipped when no handler is subscribed, since invoking a null event would
            // throw NullReferenceException.
            if (this.PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
