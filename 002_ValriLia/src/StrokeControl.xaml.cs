/*
 * Pushes the dash-array text to its binding source on each key release, but only while the text is
 * a valid list.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Text.RegularExpressions;

namespace ValriLia
{
    public partial class StrokeControl : UserControl
    {
        /// <summary>
        /// Accepts comma-separated non-negative numbers such as 4,2 or 1.5,3; a trailing comma or
        /// an empty box fails.
        /// </summary>
        private string dashArrayPattern = @"^(\d+(\.\d+)?,)*\d+(\.\d+)?$";
        public StrokeControl()
        {
            InitializeComponent();
        }

        private void DashTXT_KeyUp(object sender, KeyEventArgs e)
        {
            // Full-width commas are read as ASCII commas when testing the text.
            string newtext = this.DashTXT.Text.Replace("，", ",");
            if (Regex.IsMatch(newtext, dashArrayPattern))
            {
                var be = DashTXT.GetBindingExpression(TextBox.TextProperty);
                if (be != null)
                {
                    be.UpdateSource();
                }
                
            }
        }
    }
}
