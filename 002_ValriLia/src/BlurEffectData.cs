/*
 * Holds an undoable blur radius that starts at 5. A real change is recorded with AddUndo under the
 * name "Radius" before it is stored and announced.
 */
using System.Windows.Media.Effects;

namespace ValriLia
{
    public class BlurEffectData : UndoableViewModelBase<BlurEffectData>
    {   
        private double radius = 5;
        public double Radius
        {
            get { return radius; }
            set 
            {
                // An equal value returns here, so setting the same radius twice adds no undo entry
                // and raises no change notice.
                if (radius == value) return;
                AddUndo(this, "Radius", radius, value);
                radius = value;
                RaisePropertyChanged("Radius");
            }

        }
    }
}
