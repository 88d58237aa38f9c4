/*
 * A named size with a unit suffix (DW, "px" by default) and a visibility. ToString builds its
 * display text from these.
 */
using System.Windows;

namespace ValriLia
{
    public class SettedSize
    {
        public SettedSize(double width, double height, string name, Visibility visibility = Visibility.Visible, string dw = "px")
        {
            Width = width;
            Height = height;
            Name = name;
            Visibility = visibility;
            DW = dw;
        }

        public Visibility Visibility
        {
            get;
            set;
        }
        public string DW
        {
            get;
            set;
        }
        public string Name
        {
            get;
            set;
        }
        public double Width
        {
            get;
            set;
        }
        public double Height
        {
            get;
            set;
        }

        public override string ToString()
        {
            // Collapsed entries show only their name.
            if (Visibility == Visibility.Collapsed)
                return Name;
            // For example, A4 with 793, "px" and 1122 gives "A4 793px×1122px". Other units give
            // the same pattern plus a trailing space.
            if (DW == "px")
                return string.Format("{0} {1}{2}×{3}{2}", Name, Width, DW, Height);
            return string.Format("{0} {1}{2}×{3}{2} ", Name, Width, DW, Height);
        }
    }
}
