// Stands in for Silverlight 5's System.Windows.Automation.Peers and .Provider: the peers of buttons, whose
// IInvokeProvider.Invoke clicks the button as Silverlight's own peers do (no registry serves Silverlight).
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace System.Windows.Automation
{
    public class ElementNotEnabledException : InvalidOperationException
    {
        public ElementNotEnabledException() : base("The element is not enabled.") { }
    }
}

namespace System.Windows.Automation.Provider
{
    public interface IInvokeProvider
    {
        void Invoke();
    }
}

namespace System.Windows.Automation.Peers
{
    public enum AutomationEvents
    {
        ToolTipOpened, ToolTipClosed, MenuOpened, MenuClosed, AutomationFocusChanged, InvokePatternOnInvoked,
        SelectionItemPatternOnElementAddedToSelection, SelectionItemPatternOnElementRemovedFromSelection,
        SelectionItemPatternOnElementSelected, SelectionPatternOnInvalidated, TextPatternOnTextSelectionChanged,
        TextPatternOnTextChanged, AsyncContentLoaded, PropertyChanged, StructureChanged
    }

    public enum PatternInterface { Invoke, Selection, Value, RangeValue, Scroll, ScrollItem, ExpandCollapse, Grid, GridItem, MultipleView, Window, SelectionItem, Dock, Table, TableItem, Toggle, Transform, Text }

    public abstract class AutomationPeer : DependencyObject
    {
        /// <summary>No screen reader listens here: the event goes nowhere.</summary>
        public void RaiseAutomationEvent(AutomationEvents eventId) { }
        /// <summary>
        /// GetPattern is virtual here, so the button peers below override it directly. In
        /// Silverlight, GetPattern is not virtual: it calls the protected GetPatternCore, and peers
        /// override that instead.
        /// </summary>
        public virtual object GetPattern(PatternInterface patternInterface) { return null; }
    }

    public class FrameworkElementAutomationPeer : AutomationPeer
    {
        public FrameworkElementAutomationPeer(FrameworkElement owner)
        {
            if (owner == null) throw new ArgumentNullException("owner");
            Owner = owner;
        }
        public UIElement Owner { get; private set; }
    }

    public abstract class ButtonBaseAutomationPeer : FrameworkElementAutomationPeer
    {
        protected ButtonBaseAutomationPeer(ButtonBase owner) : base(owner) { }

        /// <summary>Clicks the button (an enabled one only, as in Silverlight).</summary>
        internal void Click()
        {
            var b = (ButtonBase)Owner;
            if (!b.IsEnabled) throw new ElementNotEnabledException();
            b.PerformClick();
        }
    }

    public class ButtonAutomationPeer : ButtonBaseAutomationPeer, IInvokeProvider
    {
        public ButtonAutomationPeer(Button owner) : base(owner) { }
        public override object GetPattern(PatternInterface patternInterface) { return patternInterface == PatternInterface.Invoke ? this : base.GetPattern(patternInterface); }
        void IInvokeProvider.Invoke() { Click(); }
    }

    public class HyperlinkButtonAutomationPeer : ButtonBaseAutomationPeer, IInvokeProvider
    {
        public HyperlinkButtonAutomationPeer(HyperlinkButton owner) : base(owner) { }
        public override object GetPattern(PatternInterface patternInterface) { return patternInterface == PatternInterface.Invoke ? this : base.GetPattern(patternInterface); }
        void IInvokeProvider.Invoke() { Click(); }
    }
}
