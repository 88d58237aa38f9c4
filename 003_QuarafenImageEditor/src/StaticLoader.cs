/*
 * View model with one IsBusy flag that raises a change notification on every assignment, even when
 * the value is unchanged.
 */
namespace Quarafen.ImageEditor
{
    public class StaticLoader : BaseViewModel
    {
        private bool _isBusy;

        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                _isBusy = value;
                RaisePropertyChanged("IsBusy");

            }
        }
    }
}
