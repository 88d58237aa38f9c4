using System;
using System.Windows;
using System.Windows.Controls;

namespace ValriLia
{
    /// <summary>
    /// Shows an error that an operation with the server ended with: the generic text, and the exception's message and
    /// stack trace as the details.
    /// </summary>
    public partial class ErrorWindow : ChildWindow
    {
        protected ErrorWindow(Exception exception)
        {
            InitializeComponent();
            Title = ErrorResources.ErrorWindowTitle;
            IntroductoryText.Text = ErrorResources.ErrorWindowGenericError;
            LabelText.Text = ErrorResources.ErrorWindowErrorDetails;
            ErrorTextBox.Text = exception == null ? "" : exception.Message + Environment.NewLine + Environment.NewLine + exception.StackTrace;
        }

        public static void CreateNew(Exception exception)
        {
            new ErrorWindow(exception).Show();
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
