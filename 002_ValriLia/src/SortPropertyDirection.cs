/*
 * Pairs a property path with a sort direction and display text. ToString returns Text, or the
 * default type-name text when Text is null.
 */
using System.ComponentModel;

namespace ValriLia
{
    public sealed class SortPropertyDirection
    {
        public string PropertyPath
        {
            get;
            set;
        }
        public ListSortDirection Direction
        {
            get;
            set;
        }
        public string Text
        {
            get;
            set;
        }

        public override string ToString()
        {
            return Text ?? base.ToString();
        }
    }
}
