/*
 * Runs an action once after a delay on the dispatcher thread. The action is stored on the timer
 * itself, so one static Tick handler serves every call.
 */
using System;
using System.Windows.Threading;

namespace Quarafen.ImageEditor
{
    public static class UIHelper
    {
        public static void SetTimeout(int milliseconds, Action func)
        {
            // Milliseconds above 999 are normalized by TimeSpan, so 1500 gives 1.5 seconds.
            var timer = new DispatcherTimerContainingAction
            {
                Interval = new TimeSpan(0, 0, 0, 0, milliseconds),
                Action = func
            };
            timer.Tick += _onTimeout;
            timer.Start();
        }

        static private void _onTimeout(object sender, EventArgs arg)
        {
            var timer = sender as DispatcherTimerContainingAction;
            // Stopping first makes the timer one-shot, and detaching the handler afterwards keeps
            // it from firing again.
            timer.Stop();
            // Invoke the timer's CallBack delegate
            timer.Action();
            timer.Tick -= _onTimeout;
        }
    }

    public class DispatcherTimerContainingAction : DispatcherTimer
    {
        public Action Action { get; set; }
    }
}
