// Stands in for Silverlight 5's System.Windows.Media.Animation: Timeline, Storyboard and DoubleAnimation. Nothing moves on
// screen: Begin completes through the dispatcher, setting each animation's end value on its target and raising Completed;
// a storyboard that repeats forever stays active until Stop (no registry serves Silverlight).
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Windows.Threading;

namespace System.Windows.Media.Animation
{
    /// <summary>
    /// Offers only the constructors, Forever, equality and ToString; Silverlight's RepeatBehavior
    /// also exposes Count, Duration, HasCount and HasDuration, which this stub lacks.
    /// </summary>
    public struct RepeatBehavior
    {
        readonly double count;
        readonly TimeSpan duration;
        readonly int kind; // 0 count, 1 duration, 2 forever

        public RepeatBehavior(double count) { this.count = count; duration = TimeSpan.Zero; kind = 0; }
        public RepeatBehavior(TimeSpan duration) { count = 0; this.duration = duration; kind = 1; }
        RepeatBehavior(int kind) { count = 0; duration = TimeSpan.Zero; this.kind = kind; }

        public static RepeatBehavior Forever { get { return new RepeatBehavior(2); } }

        public static bool operator ==(RepeatBehavior a, RepeatBehavior b) { return a.kind == b.kind && a.count == b.count && a.duration == b.duration; }
        public static bool operator !=(RepeatBehavior a, RepeatBehavior b) { return !(a == b); }
        public override bool Equals(object o) { return o is RepeatBehavior && this == (RepeatBehavior)o; }
        public override int GetHashCode() { return kind ^ count.GetHashCode() ^ duration.GetHashCode(); }
        public override string ToString() { return kind == 2 ? "Forever" : kind == 1 ? duration.ToString() : count.ToString(CultureInfo.InvariantCulture) + "x"; }
    }

    /// <summary>
    /// Duration is stored but never read in this stub, so an animation's end value lands one
    /// dispatcher pass after Begin however long its Duration is; Silverlight's Timeline also has
    /// BeginTime, AutoReverse, FillBehavior and SpeedRatio, which are absent here.
    /// </summary>
    public abstract class Timeline : DependencyObject
    {
        public static readonly DependencyProperty DurationProperty = DependencyProperty.Register("Duration", typeof(Duration), typeof(Timeline), new PropertyMetadata(Duration.Automatic));
        public static readonly DependencyProperty RepeatBehaviorProperty = DependencyProperty.Register("RepeatBehavior", typeof(RepeatBehavior), typeof(Timeline), new PropertyMetadata(new RepeatBehavior(1)));

        public Duration Duration { get { return (Duration)GetValue(DurationProperty); } set { SetValue(DurationProperty, value); } }
        public RepeatBehavior RepeatBehavior { get { return (RepeatBehavior)GetValue(RepeatBehaviorProperty); } set { SetValue(RepeatBehaviorProperty, value); } }

        public event EventHandler Completed;

        internal void RaiseCompleted()
        {
            var h = Completed;
            if (h != null) h(this, EventArgs.Empty);
        }

        /// <summary>The value the animation leaves on its target, given the value the target had before.</summary>
        internal virtual object EndValue(object baseValue) { return baseValue; }
    }

    public sealed class TimelineCollection : PresentationFrameworkCollection<Timeline> { }

    public sealed class DoubleAnimation : Timeline
    {
        public static readonly DependencyProperty FromProperty = DependencyProperty.Register("From", typeof(double?), typeof(DoubleAnimation), null);
        public static readonly DependencyProperty ToProperty = DependencyProperty.Register("To", typeof(double?), typeof(DoubleAnimation), null);
        public static readonly DependencyProperty ByProperty = DependencyProperty.Register("By", typeof(double?), typeof(DoubleAnimation), null);
        public double? From { get { return (double?)GetValue(FromProperty); } set { SetValue(FromProperty, value); } }
        public double? To { get { return (double?)GetValue(ToProperty); } set { SetValue(ToProperty, value); } }
        public double? By { get { return (double?)GetValue(ByProperty); } set { SetValue(ByProperty, value); } }

        internal override object EndValue(object baseValue)
        {
            double b = baseValue is double ? (double)baseValue : 0;
            double start = From ?? b;
            return To.HasValue ? To.Value : By.HasValue ? start + By.Value : b;
        }
    }

    /// <summary>
    /// Only Begin and Stop are offered; Silverlight's Storyboard also has Pause, Resume, Seek,
    /// SkipToFill, GetCurrentState and GetCurrentTime.
    /// </summary>
    public sealed class Storyboard : Timeline
    {
        public static readonly DependencyProperty TargetNameProperty = DependencyProperty.RegisterAttached("TargetName", typeof(string), typeof(Storyboard), null);
        public static readonly DependencyProperty TargetPropertyProperty = DependencyProperty.RegisterAttached("TargetProperty", typeof(PropertyPath), typeof(Storyboard), null);

        // what each animation changed, to be put back on Stop
        readonly List<KeyValuePair<Action<object>, object>> changed = new List<KeyValuePair<Action<object>, object>>();
        bool active;
        int run;

        public Storyboard() { Children = new TimelineCollection(); }

        public TimelineCollection Children { get; private set; }

        /// <summary>The element whose name scope TargetName is looked up in (the XAML reader sets it to the root it builds).</summary>
        internal FrameworkElement NameScope { get; set; }

        public static void SetTargetName(Timeline element, string name) { element.SetValue(TargetNameProperty, name); }
        public static string GetTargetName(Timeline element) { return (string)element.GetValue(TargetNameProperty); }
        public static void SetTargetProperty(Timeline element, PropertyPath path) { element.SetValue(TargetPropertyProperty, path); }
        public static PropertyPath GetTargetProperty(Timeline element) { return (PropertyPath)element.GetValue(TargetPropertyProperty); }

        public void Begin()
        {
            Undo();
            active = true;
            int thisRun = ++run;
            if (RepeatBehavior == RepeatBehavior.Forever) return;
            foreach (var c in Children) if (c.RepeatBehavior == RepeatBehavior.Forever) return;
            Dispatcher.Main.BeginInvoke(() =>
            {
                if (thisRun != run || !active) return;
                Complete(this, GetTargetName(this), GetTargetProperty(this));
                RaiseCompleted();
            });
        }

        public void Stop()
        {
            run++;
            active = false;
            Undo();
        }

        void Undo()
        {
            for (int i = changed.Count - 1; i >= 0; i--) changed[i].Key(changed[i].Value);
            changed.Clear();
        }

        /// <summary>Sets the end value of each animation under timeline (targets inherit from the storyboards above) and raises their Completed.</summary>
        void Complete(Timeline timeline, string targetName, PropertyPath path)
        {
            targetName = GetTargetName(timeline) ?? targetName;
            path = GetTargetProperty(timeline) ?? path;
            var sb = timeline as Storyboard;
            if (sb != null)
            {
                foreach (var c in sb.Children) Complete(c, targetName, path);
            }
            else
            {
                // Silverlight's Begin throws when TargetName names no element; this stub skips
                // such an animation without error.
                DependencyObject target = targetName == null ? null : FindTarget(targetName);
                Action<object> set;
                Func<object> get;
                // a target or property that cannot be resolved here is left alone
                if (target != null && path != null && Resolve(target, path.Path, out get, out set))
                {
                    object before = get();
                    set(timeline.EndValue(before));
                    changed.Add(new KeyValuePair<Action<object>, object>(set, before));
                }
            }
            if (timeline != this) timeline.RaiseCompleted();
        }

        DependencyObject FindTarget(string name)
        {
            object found = NameScope == null ? null : NameScope.FindName(name);
            var root = Application.Current == null ? null : Application.Current.RootVisual as FrameworkElement;
            if (found == null && root != null) found = root.FindName(name);
            return found as DependencyObject;
        }

        /// <summary>Follows a property path such as "Opacity", "(Canvas.Left)", "(UIElement.RenderTransform).(RotateTransform.Angle)"
        /// or "(UIElement.RenderTransform).(TransformGroup.Children)[1].(ScaleTransform.ScaleX)" to its last property.</summary>
        static bool Resolve(object obj, string path, out Func<object> get, out Action<object> set)
        {
            get = null; set = null;
            var steps = new List<string>();
            int depth = 0, startAt = 0;
            for (int i = 0; i <= path.Length; i++)
            {
                char ch = i < path.Length ? path[i] : '.';
                if (ch == '(') depth++;
                else if (ch == ')') depth--;
                else if ((ch == '.' || ch == '[') && depth == 0)
                {
                    if (i > startAt) steps.Add(path.Substring(startAt, i - startAt));
                    if (ch == '[') { int close = path.IndexOf(']', i); steps.Add(path.Substring(i, close - i + 1)); i = close; }
                    startAt = i + 1;
                }
            }
            for (int s = 0; s < steps.Count; s++)
            {
                string step = steps[s];
                bool last = s == steps.Count - 1;
                if (obj == null) return false;
                if (step.StartsWith("["))
                {
                    int index = int.Parse(step.Trim('[', ']'), CultureInfo.InvariantCulture);
                    var list = (IList)obj;
                    if (last) { get = () => list[index]; set = v => list[index] = v; return true; }
                    obj = list[index];
                    continue;
                }
                string owner = null, name = step.Trim('(', ')');
                int dot = name.LastIndexOf('.');
                if (dot >= 0) { owner = name.Substring(0, dot); name = name.Substring(dot + 1); }
                var d = obj as DependencyObject;
                DependencyProperty dp = d == null ? null : DependencyProperty.Find(obj.GetType(), name);
                if (dp == null && d != null && owner != null)
                {
                    // an attached property (Canvas.Left) of a stand-in type
                    foreach (var t in typeof(Storyboard).Assembly.GetTypes())
                        if (t.Name == owner && (dp = DependencyProperty.Find(t, name)) != null) break;
                }
                if (dp != null)
                {
                    if (last) { get = () => d.GetValue(dp); set = v => d.SetValue(dp, v); return true; }
                    obj = d.GetValue(dp);
                    continue;
                }
                PropertyInfo p = obj.GetType().GetProperty(name);
                if (p == null) return false;
                object target = obj;
                if (last) { get = () => p.GetValue(target, null); set = v => p.SetValue(target, v, null); return true; }
                obj = p.GetValue(obj, null);
            }
            return false;
        }
    }
}
