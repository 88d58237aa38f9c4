/*
 * A base view model that raises PropertyChanged for a named property and lists the extra types the
 * data contract serializer may meet.
 */
using System.ComponentModel;
using System.Runtime.Serialization;

namespace ValriLia
{
    [KnownType(typeof(TableSchemal))]
    [KnownType(typeof(ContainerBase))]
    [KnownType(typeof(DropShadowEffectData))]
    [DataContract]
    public class BaseViewModel : INotifyPropertyChanged
    {
        public virtual event PropertyChangedEventHandler PropertyChanged;

        public virtual void RaisePropertyChanged(string name)
        {
            // Exceptions thrown by subscribers are swallowed, so one failing handler doesn't break
            // the setter that raised the change.
            try
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(name));
                }
            }
            catch
            {
            }
        }
    }
}
