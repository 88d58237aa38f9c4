/*
 * Start page control whose image click opens a fixed web address after a delay. It does so by
 * invoking a HyperlinkButton through its automation peer instead of placing one on the page.
 */
using System;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace ValriLia
{
    public partial class startpage : UserControl
    {
        public startpage()
        {
            InitializeComponent();
        }

        private void Image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Waits 2100 ms, without blocking the calling thread, before the link is opened.
            System.Windows.Threading.DispatcherTimer timer = new System.Windows.Threading.DispatcherTimer() { Interval = TimeSpan.FromMilliseconds(2100) };
            timer.Tick += (s, args) =>
            {
                // Stopped at once so the link opens a single time per click.
                timer.Stop();
                HyperlinkButtonAutomationPeer peer = new HyperlinkButtonAutomationPeer(new HyperlinkButton() { NavigateUri = new Uri("https://www.product.example", UriKind.Absolute) });
                peer.RaiseAutomationEvent(AutomationEvents.InvokePatternOnInvoked);
                // The as-cast yields null if the peer does not offer IInvokeProvider, and then
                // nothing opens.
                IInvokeProvider provider = peer as IInvokeProvider;
                if (provider != null)
                    provider.Invoke();
            };
            timer.Start();
        }

    
    }
}
