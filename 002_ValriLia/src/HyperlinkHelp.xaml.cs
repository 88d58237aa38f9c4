using System;
using System.Windows;
using System.Windows.Controls;

namespace ValriLia
{
    public partial class HyperlinkHelp : UserControl
    {
        public HyperlinkHelp(string title, string content, string hyperlinkcontent, string hypelinkURI)
        {
            InitializeComponent();
            // An empty title or content leaves that element in its markup visibility.
            if (title != "")
            {
                this.ti.Text = title;
                this.ti.Visibility = Visibility.Visible;
            }
            if (content != "")
            {
                helpcontnet.Text = content;
                helpcontnet.Visibility = Visibility.Visible;
            }
            // The link is shown if either the text or the address is non-empty; an empty address
            // leaves the link without a target.
            if (hypelinkURI != "" || hyperlinkcontent != "")
            {
                if (hypelinkURI != "")
                    link.NavigateUri = new Uri(hypelinkURI);
                link.Content = hyperlinkcontent;
                link.Visibility = Visibility.Visible;
            }
        }
    }
}
