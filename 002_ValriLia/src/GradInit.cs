/*
 * Builds two fresh lists of preset gradients. Each preset is a MyStops wrapping an
 * ObservableCollection of MyStop color and offset pairs. InitStops returns eighteen color presets
 * and InitMaskStops returns six black and transparent mask presets. Both methods clear the static
 * UndoManager.IsUndoEnable flag before building and set it to true just before returning, so it
 * ends up true whatever it was on entry. Every call allocates new collections and stops, so each
 * caller gets presets that no other caller shares.
 */
using System.Collections.ObjectModel;
using System.Windows.Media;

namespace ValriLia
{
    /// <summary>
    /// Holds no state of its own; its two static methods are independent and can be called in any
    /// order.
    /// </summary>
    public class GradInit
    {
        /// <summary>
        /// In every preset the offsets rise from first stop to last and stay within 0 to 1. The
        /// presets at indices 9 to 17 are stop-for-stop copies of those at 0 to 8, so the list
        /// holds nine distinct gradients twice over.
        /// </summary>
        public static ObservableCollection<MyStops> InitStops()
        {
            // Cleared before the first MyStops is created and left off until every preset has been
            // added.
            UndoManager.IsUndoEnable = false;
            // Presets are appended in the order written below, so each one's index in this
            // collection is its position in the code, counting from zero.
            ObservableCollection<MyStops> myStopsList = new ObservableCollection<MyStops>();
            // Index 0: two stops, opaque white at offset 0 to opaque black at offset 1.
            myStopsList.Add(new MyStops
            {
                MyStopList = new ObservableCollection<MyStop>()
                {
                    new MyStop{Color=Colors.White,Offset=0},
                    new MyStop{Color=Colors.Black,Offset=1},
                }
            });
            // Index 1: Colors.Transparent, which is white with alpha 0, at offset 0 to opaque
            // black at offset 1, so both alpha and color change along the ramp.
            myStopsList.Add(new MyStops()
            {
                MyStopList = new ObservableCollection<MyStop>()
                {
                    new MyStop{Color=Colors.Transparent,Offset=0},
                    new MyStop{Color=Colors.Black,Offset=1},
                }
            });
            // Index 2: three stops with the same ARGB (255,255,110,2) at both ends and
            // (255,255,255,0) at 0.5, so the ramp is symmetric about its middle.
            myStopsList.Add(new MyStops()
            {
                MyStopList = new ObservableCollection<MyStop>()
                {
                    new MyStop{Color=Color.FromArgb(255,255,110,2),Offset=0},
                    new MyStop{Color=Color.FromArgb(255,255,255,0),Offset=0.5},
                    new MyStop{Color=Color.FromArgb(255,255,110,2),Offset=1},
                }
            });
            // Index 3: white at 0 to Colors.Orange at 1.
            myStopsList.Add(new MyStops()
            {
                MyStopList = new ObservableCollection<MyStop>()
                {
                    new MyStop{Color=Colors.White,Offset=0},
                    new MyStop{Color=Colors.Orange,Offset=1},
                }
            });
            // Index 4: white at 0 to Colors.Green at 1.
            myStopsList.Add(new MyStops()
            {
                MyStopList = new ObservableCollection<MyStop>()
                {
                    new MyStop{Color=Colors.White,Offset=0},
                    new MyStop{Color=Colors.Green,Offset=1},
                }
            });
            // Index 5: same layout as index 2, but the middle stop is opaque white
            // (255,255,255,255).
            myStopsList.Add(new MyStops()
            {
                MyStopList = new ObservableCollection<MyStop>()
                {
                    new MyStop{Color=Color.FromArgb(255,255,110,2),Offset=0},
                    new MyStop{Color=Color.FromArgb(255,255,255,255),Offset=0.5},
                    new MyStop{Color=Color.FromArgb(255,255,110,2),Offset=1},
                }
            });
            // Index 6: Colors.Yellow at 0 to Colors.Red at 1.
            myStopsList.Add(new MyStops()
            {
                MyStopList = new ObservableCollection<MyStop>()
                {
                    new MyStop{Color=Colors.Yellow,Offset=0},
                    new MyStop{Color=Colors.Red,Offset=1},
                }
            });
            // Index 7: six opaque stops with no stop at offset 0, because the first sits at 0.17.
            // Spacing is close to one sixth (0.17, 0.33, 0.5, 0.66, 0.83, 1), and each step flips
            // exactly one RGB channel between 0 and 255. For example, (255,255,0) to (0,255,0)
            // changes only red.
            myStopsList.Add(new MyStops()
            {
                MyStopList = new ObservableCollection<MyStop>()
                {
                    new MyStop{Color=Color.FromArgb(255,255,255,0),Offset=0.17},
                    new MyStop{Color=Color.FromArgb(255,0,255,0),Offset=0.33},
                    new MyStop{Color=Color.FromArgb(255,0,255,255),Offset=0.5},
                    new MyStop{Color=Color.FromArgb(255,0,0,255),Offset=0.66},
                    new MyStop{Color=Color.FromArgb(255,255,0,255),Offset=0.83},
                    new MyStop{Color=Color.FromArgb(255,255,0,0),Offset=1},
                }
            });
            // Index 8: ten stops whose alpha runs 0, 204 and then 255 through the middle, back to
            // 204 at 0.93 and 0 at 1. The two outer pairs at each end (0 and 0.07, 0.93 and 1)
            // keep the RGB of their inner neighbour and change only alpha, so both ends fade out
            // without a color shift.
            myStopsList.Add(new MyStops()
            {
                MyStopList = new ObservableCollection<MyStop>()
                {
                    new MyStop{Color=Color.FromArgb(0,255,0,0),Offset=0},
                    new MyStop{Color=Color.FromArgb(204,255,0,0),Offset=0.07},
                    new MyStop{Color=Color.FromArgb(255,255,0,0),Offset=0.12},
                    new MyStop{Color=Color.FromArgb(255,255,252,0),Offset=0.28},
                    new MyStop{Color=Color.FromArgb(255,1,180,57),Offset=0.45},
                    new MyStop{Color=Color.FromArgb(255,0,234,255),Offset=0.6},
                    new MyStop{Color=Color.FromArgb(255,0,3,144),Offset=0.75},
                    new MyStop{Color=Color.FromArgb(255,255,0,198),Offset=0.88},
                    new MyStop{Color=Color.FromArgb(204,255,0,198),Offset=0.93},
                    new MyStop{Color=Color.FromArgb(0,255,0,198),Offset=1},
                }
            });
            // Index 9 begins the repeated run as a copy of index 0; indices 10 to 17 follow,
            // matching 1 to 8 in the same order.
            myStopsList.Add(new MyStops()
            {
                MyStopList = new ObservableCollection<MyStop>()
                {
                    new MyStop{Color=Colors.White,Offset=0},
                    new MyStop{Color=Colors.Black,Offset=1},
                }
            });
            // Index 10, same stops as index 1.
            myStopsList.Add(new MyStops()
            {
                MyStopList = new ObservableCollection<MyStop>()
                {
                    new MyStop{Color=Colors.Transparent,Offset=0},
                    new MyStop{Color=Colors.Black,Offset=1},
                }
            });
            // Index 11, same stops as index 2.
            myStopsList.Add(new MyStops()
            {
                MyStopList = new ObservableCollection<MyStop>()
                {
                    new MyStop{Color=Color.FromArgb(255,255,110,2),Offset=0},
                    new MyStop{Color=Color.FromArgb(255,255,255,0),Offset=0.5},
                    new MyStop{Color=Color.FromArgb(255,255,110,2),Offset=1},
                }
            });
            // Index 12, same stops as index 3.
            myStopsList.Add(new MyStops()
            {
                MyStopList = new ObservableCollection<MyStop>()
                {
                    new MyStop{Color=Colors.White,Offset=0},
                    new MyStop{Color=Colors.Orange,Offset=1},
                }
            });
            // Index 13, same stops as index 4.
            myStopsList.Add(new MyStops()
            {
                MyStopList = new ObservableCollection<MyStop>()
                {
                    new MyStop{Color=Colors.White,Offset=0},
                    new MyStop{Color=Colors.Green,Offset=1},
                }
            });
            // Index 14, same stops as index 5.
            myStopsList.Add(new MyStops()
            {
                MyStopList = new ObservableCollection<MyStop>()
                {
                    new MyStop{Color=Color.FromArgb(255,255,110,2),Offset=0},
                    new MyStop{Color=Color.FromArgb(255,255,255,255),Offset=0.5},
                    new MyStop{Color=Color.FromArgb(255,255,110,2),Offset=1},
                }
            });
            // Index 15, same stops as index 6.
            myStopsList.Add(new MyStops()
            {
                MyStopList = new ObservableCollection<MyStop>()
                {
                    new MyStop{Color=Colors.Yellow,Offset=0},
                    new MyStop{Color=Colors.Red,Offset=1},
                }
            });
            // Index 16, same six stops as index 7, again starting at 0.17.
            myStopsList.Add(new MyStops()
            {
                MyStopList = new ObservableCollection<MyStop>()
                {
                    new MyStop{Color=Color.FromArgb(255,255,255,0),Offset=0.17},
                    new MyStop{Color=Color.FromArgb(255,0,255,0),Offset=0.33},
                    new MyStop{Color=Color.FromArgb(255,0,255,255),Offset=0.5},
                    new MyStop{Color=Color.FromArgb(255,0,0,255),Offset=0.66},
                    new MyStop{Color=Color.FromArgb(255,255,0,255),Offset=0.83},
                    new MyStop{Color=Color.FromArgb(255,255,0,0),Offset=1},
                }
            });
            // Index 17, same ten stops as index 8 and the last color preset.
            myStopsList.Add(new MyStops()
            {
                MyStopList = new ObservableCollection<MyStop>()
                {
                    new MyStop{Color=Color.FromArgb(0,255,0,0),Offset=0},
                    new MyStop{Color=Color.FromArgb(204,255,0,0),Offset=0.07},
                    new MyStop{Color=Color.FromArgb(255,255,0,0),Offset=0.12},
                    new MyStop{Color=Color.FromArgb(255,255,252,0),Offset=0.28},
                    new MyStop{Color=Color.FromArgb(255,1,180,57),Offset=0.45},
                    new MyStop{Color=Color.FromArgb(255,0,234,255),Offset=0.6},
                    new MyStop{Color=Color.FromArgb(255,0,3,144),Offset=0.75},
                    new MyStop{Color=Color.FromArgb(255,255,0,198),Offset=0.88},
                    new MyStop{Color=Color.FromArgb(204,255,0,198),Offset=0.93},
                    new MyStop{Color=Color.FromArgb(0,255,0,198),Offset=1},
                }
            });
            // Turned back on only after every preset exists; a caller that had the flag off before
            // the call finds it on afterwards.
            UndoManager.IsUndoEnable = true;
            // The list is returned to the caller and no reference to it is kept here.
            return myStopsList;
        }
        /// <summary>
        /// Returns six mask presets of exactly two stops each, one black and one
        /// Colors.Transparent, with the later stop always at offset 1.
        /// </summary>
        public static ObservableCollection<MyStops> InitMaskStops()
        {
            // Same switch-off as in InitStops, and again restored to true at the end regardless of
            // its earlier value.
            UndoManager.IsUndoEnable = false;
            ObservableCollection<MyStops> myStopsList = new ObservableCollection<MyStops>();
            // Indices 0 to 2: black at 0.2, 0.5 or 0.8, then transparent at 1. Moving the black
            // stop right shortens the fade: from 0.2 it spans 0.8 of the range, from 0.8 only 0.2.
            myStopsList.Add(new MyStops
            {
                MyStopList = new ObservableCollection<MyStop>()
                {
                    new MyStop{Color=Colors.Black,Offset=0.2},
                    new MyStop{Color=Colors.Transparent,Offset=1},
                }
            });
            myStopsList.Add(new MyStops()
            {
                MyStopList = new ObservableCollection<MyStop>()
                {
                    new MyStop{Color=Colors.Black,Offset=0.5},
                    new MyStop{Color=Colors.Transparent,Offset=1},
                }
            });
            myStopsList.Add(new MyStops()
            {
                MyStopList = new ObservableCollection<MyStop>()
                {
                    new MyStop{Color=Colors.Black,Offset=0.8},
                    new MyStop{Color=Colors.Transparent,Offset=1},
                }
            });
            // Indices 3 to 5 mirror 0 to 2 with the colors swapped, transparent at 0.2, 0.5 or 0.8
            // and black at 1.
            myStopsList.Add(new MyStops()
            {
                MyStopList = new ObservableCollection<MyStop>()
                {
                    new MyStop{Color=Colors.Transparent,Offset=0.2},
                    new MyStop{Color=Colors.Black,Offset=1},
                }
            });
            myStopsList.Add(new MyStops()
            {
                MyStopList = new ObservableCollection<MyStop>()
                {
                    new MyStop{Color=Colors.Transparent,Offset=0.5},
                    new MyStop{Color=Colors.Black,Offset=1},
                }
            });
            myStopsList.Add(new MyStops()
            {
                MyStopList = new ObservableCollection<MyStop>()
                {
                    new MyStop{Color=Colors.Transparent,Offset=0.8},
                    new MyStop{Color=Colors.Black,Offset=1},
                }
            });
            UndoManager.IsUndoEnable = true;
            // A new list on every call, independent of anything returned earlier.
            return myStopsList;
        }

    }
}
