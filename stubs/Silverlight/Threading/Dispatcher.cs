// Stands in for Silverlight 5's System.Windows.Threading.Dispatcher, DispatcherTimer and DispatcherSynchronizationContext:
// work queued here is run by the host's loop (RunUntilIdle), as the plug-in's UI thread ran it, and the loop's thread posts
// the completions of async calls (WebClient's) here; Pending counts the work on other threads that will queue more.
using System.Collections.Generic;

namespace System.Windows.Threading
{
    public class DispatcherOperation { }

    public class Dispatcher
    {
        public static readonly Dispatcher Main = new Dispatcher();
        readonly Queue<Action> queue = new Queue<Action>();
        internal readonly List<DispatcherTimer> Timers = new List<DispatcherTimer>();

        static int pending;

        public bool CheckAccess() { return true; }

        /// <summary>The thread that runs the loop (the plug-in's UI thread).</summary>
        internal static global::System.Threading.Thread LoopThread;

        /// <summary>Work running off the queue (a download on a worker) that queues its result here when it ends: while it
        /// is above 0 the host's loop waits for more.</summary>
        public static int Pending { get { return global::System.Threading.Volatile.Read(ref pending); } }

        internal static void WorkStarted() { global::System.Threading.Interlocked.Increment(ref pending); }
        internal static void WorkEnded() { global::System.Threading.Interlocked.Decrement(ref pending); }

        public DispatcherOperation BeginInvoke(Action a)
        {
            lock (queue) queue.Enqueue(a);
            return new DispatcherOperation();
        }

        public DispatcherOperation BeginInvoke(Delegate d, params object[] args)
        {
            return BeginInvoke(() =>
            {
                try { d.DynamicInvoke(args); }
                catch (System.Reflection.TargetInvocationException e) when (e.InnerException != null)
                {
                    System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                }
            });
        }

        /// <summary>Runs one piece of work; what it throws goes to Application.UnhandledException, as on the plug-in's
        /// UI thread, and on out of the loop unless a handler marks it handled.</summary>
        internal static void Run(Action a)
        {
            try { a(); }
            catch (Exception e) when (Application.Current != null && Application.Current.RaiseUnhandledException(e)) { }
        }

        /// <summary>Runs the queued work (and what it queues) until nothing is left; returns how many items ran.</summary>
        public int RunUntilIdle(int maxItems = 100000)
        {
            LoopThread = global::System.Threading.Thread.CurrentThread;
            if (!(global::System.Threading.SynchronizationContext.Current is DispatcherSynchronizationContext))
                global::System.Threading.SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(this));
            int n = 0;
            while (n < maxItems)
            {
                Action a;
                lock (queue)
                {
                    if (queue.Count == 0) break;
                    a = queue.Dequeue();
                }
                Run(a);
                n++;
            }
            return n;
        }

        /// <summary>Ticks every started timer whose interval has passed, once; returns how many ticked.</summary>
        public int TickTimers()
        {
            int n = 0;
            DispatcherTimer[] timers;
            lock (Timers) timers = Timers.ToArray();
            foreach (var t in timers)
                if (t.IsEnabled && DateTime.UtcNow - t.LastTick >= t.Interval) { Run(t.RaiseTick); n++; }
            return n;
        }
    }

    /// <summary>The UI thread's context: what is posted to it runs on the dispatcher's loop, and an async call made there
    /// (WebClient's) counts as Pending until its completion is posted.</summary>
    public class DispatcherSynchronizationContext : global::System.Threading.SynchronizationContext
    {
        readonly Dispatcher dispatcher;
        public DispatcherSynchronizationContext(Dispatcher dispatcher) { this.dispatcher = dispatcher; }
        public override void Post(global::System.Threading.SendOrPostCallback d, object state) { dispatcher.BeginInvoke(() => d(state)); }
        public override void OperationStarted() { Dispatcher.WorkStarted(); }
        public override void OperationCompleted() { Dispatcher.WorkEnded(); }
    }

    public class DispatcherTimer
    {
        public TimeSpan Interval { get; set; }
        public bool IsEnabled { get; private set; }
        internal DateTime LastTick;
        public event EventHandler Tick;

        public void Start()
        {
            IsEnabled = true;
            LastTick = DateTime.UtcNow;
            lock (Dispatcher.Main.Timers) if (!Dispatcher.Main.Timers.Contains(this)) Dispatcher.Main.Timers.Add(this);
        }

        public void Stop()
        {
            IsEnabled = false;
            lock (Dispatcher.Main.Timers) Dispatcher.Main.Timers.Remove(this);
        }

        internal void RaiseTick()
        {
            LastTick = DateTime.UtcNow;
            var h = Tick;
            if (h != null) h(this, EventArgs.Empty);
        }
    }
}
