// Stands in for Silverlight 5's System.Windows.Documents.FontSource (no registry serves Silverlight).
using System.IO;

namespace System.Windows.Documents
{
    public class FontSource
    {
        public FontSource(Stream stream) { Stream = stream; }
        internal Stream Stream { get; private set; }
    }
}
