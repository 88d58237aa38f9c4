/*
 * Declares Log, a class with no members beyond an empty constructor.
 */
using System.Windows.Controls;

namespace ValriLia
{
    public class Log
    {
        public Log()
        {
        }
    }
}
