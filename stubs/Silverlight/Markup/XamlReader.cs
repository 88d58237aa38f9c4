// Stands in for Silverlight 5's XAML reader (no registry serves Silverlight): XamlReader.Load and XamlParseException.
namespace System.Windows.Markup
{
    public static class XamlReader
    {
        /// <summary>Builds the objects of a XAML string and returns its root.</summary>
        public static object Load(string xaml)
        {
            return XamlLoader.Load(xaml);
        }
    }

    public class XamlParseException : Exception
    {
        public XamlParseException() { }
        public XamlParseException(string message) : base(message) { }
        public XamlParseException(string message, Exception innerException) : base(message, innerException) { }
        public XamlParseException(string message, int lineNumber, int linePosition, Exception innerException)
            : base(message + " [Line: " + lineNumber + " Position: " + linePosition + "]", innerException)
        {
            LineNumber = lineNumber; LinePosition = linePosition;
        }
        public int LineNumber { get; private set; }
        public int LinePosition { get; private set; }
    }
}
