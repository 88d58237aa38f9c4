/*
 * Runs an action once after a delay on the dispatcher. SetTimeout starts a timer that carries the
 * action, and the shared tick handler stops that timer, invokes the action and unhooks itself.
 */
using System;
using System.Windows.Threading;

namespace ValriLia
{
    public static class UIHelper
    {
        public static void SetTimeout(int milliseconds, Action func)
        {
            var dispatcheraction = new DispatcherTimerContainingAction
                                       {
                                           Interval = new TimeSpan(0, 0, 0, 0, milliseconds),
                                           Action = func
                                       };
            dispatcheraction.Tick += _onTimeout;
            dispatcheraction.Start();
        }

        private static void _onTimeout(object sender, EventArgs arg)
        {
            var dispatcheraction = sender as DispatcherTimerContainingAction;
            // Stopping before invoking keeps the timer from ticking again, so the action runs
            // once. If the action throws, the handler stays attached.
            dispatcheraction.Stop();
            dispatcheraction.Action.Invoke();
            dispatcheraction.Tick -= _onTimeout;
        }
    }

    /// <summary>
    /// A DispatcherTimer that carries the action to run, so one static handler can serve every
    /// pending timeout.
    /// </summary>
    public class DispatcherTimerContainingAction : DispatcherTimer
    {
        ~DispatcherTimerContainingAction()
        {
            Action = null;
        }

        public Action Action
        {
            get;
            set;
        }
    }
}
