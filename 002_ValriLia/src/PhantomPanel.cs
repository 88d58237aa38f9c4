/*
 * A Panel subclass that adds no members or layout logic.
 */
using System.Windows.Controls;

namespace ValriLia
{
    public class PhantomPanel : Panel
    {
        public PhantomPanel()
        {
        }
    }
}
