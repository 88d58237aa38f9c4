// Stands in for Silverlight 5's System.Windows.VisualStateManager, VisualStateGroup and VisualState: GoToState finds the
// state in the groups of the control's template root (or of a UserControl's content) and begins its storyboard
// (no registry serves Silverlight).
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace System.Windows
{
    public sealed class VisualState : DependencyObject
    {
        public string Name { get; set; }
        public Storyboard Storyboard { get; set; }
    }

    public sealed class VisualStateGroup : DependencyObject
    {
        readonly List<VisualState> states = new List<VisualState>();
        public string Name { get; set; }
        public IList States { get { return states; } }
        public VisualState CurrentState { get; internal set; }
    }

    public class VisualStateManager : DependencyObject
    {
        public static readonly DependencyProperty VisualStateGroupsProperty = DependencyProperty.RegisterAttached("VisualStateGroups", typeof(IList), typeof(VisualStateManager), null);

        public static IList GetVisualStateGroups(FrameworkElement obj)
        {
            var list = (IList)obj.GetValue(VisualStateGroupsProperty);
            if (list == null) { list = new List<VisualStateGroup>(); obj.SetValue(VisualStateGroupsProperty, list); }
            return list;
        }

        /// <summary>
        /// useTransitions is ignored, so no VisualTransition ever runs and no CurrentStateChanging
        /// or CurrentStateChanged event is raised. Silverlight plays the group's transitions and
        /// raises both events.
        /// </summary>
        public static bool GoToState(Control control, string stateName, bool useTransitions)
        {
            if (control == null) throw new ArgumentNullException("control");
            var root = control.VisualChildren.OfType<FrameworkElement>().FirstOrDefault();
            var u = control as UserControl;
            if (u != null && u.Content is FrameworkElement) root = (FrameworkElement)u.Content;
            if (root == null) return false;
            foreach (var g in GetVisualStateGroups(root).OfType<VisualStateGroup>())
                foreach (VisualState s in g.States)
                {
                    if (s.Name != stateName) continue;
                    if (g.CurrentState == s) return true;
                    if (g.CurrentState != null && g.CurrentState.Storyboard != null) g.CurrentState.Storyboard.Stop();
                    g.CurrentState = s;
                    if (s.Storyboard != null) s.Storyboard.Begin();
                    return true;
                }
            return false;
        }
    }
}
