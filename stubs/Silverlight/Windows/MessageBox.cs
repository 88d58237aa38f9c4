// Stands in for Silverlight 5's System.Windows.MessageBox: there is no user here, so the text goes to the error output
// and the answer is OK, or the one a test set in NextResult (no registry serves Silverlight).
namespace System.Windows
{
    public enum MessageBoxButton { OK = 0, OKCancel = 1 }
    public enum MessageBoxResult { None = 0, OK = 1, Cancel = 2, Yes = 6, No = 7 }

    public static class MessageBox
    {
        /// <summary>The answer of the next Show (then back to OK); a test sets Cancel to take the other path.</summary>
        public static MessageBoxResult? NextResult { get; set; }

        public static MessageBoxResult Show(string messageBoxText) { return Show(messageBoxText, "", MessageBoxButton.OK); }

        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            Console.Error.WriteLine("MessageBox: " + (string.IsNullOrEmpty(caption) ? "" : caption + ": ") + messageBoxText);
            var r = NextResult ?? MessageBoxResult.OK;
            NextResult = null;
            if (button == MessageBoxButton.OK) r = MessageBoxResult.OK;
            return r;
        }
    }

    public static class Clipboard
    {
        static string text = "";
        public static void SetText(string text) { Clipboard.text = text ?? ""; }
        public static string GetText() { return text; }
        public static bool ContainsText() { return text.Length > 0; }
    }
}
