// Stands in for Silverlight 5's System.Windows.Printing: there is no printer here, so Print raises BeginPrint, PrintPage
// (until the handler leaves HasMorePages false) and EndPrint, and the pages' visuals are kept in PrintedPages.
using System.Collections.Generic;

namespace System.Windows.Printing
{
    public sealed class BeginPrintEventArgs : EventArgs { }

    public sealed class EndPrintEventArgs : EventArgs
    {
        public Exception Error { get; internal set; }
    }

    public sealed class PrintPageEventArgs : EventArgs
    {
        internal PrintPageEventArgs(Size printableArea) { PrintableArea = printableArea; }
        public UIElement PageVisual { get; set; }
        public bool HasMorePages { get; set; }
        public Size PrintableArea { get; private set; }
        /// <summary>
        /// Always zero here, whereas Silverlight reports the margins of the printer in use.
        /// </summary>
        public Thickness PageMargins { get { return new Thickness(0); } }
    }

    public enum PrinterFallbackSettingsOption { Default }

    public class PrinterFallbackSettings
    {
        public bool ForceVector { get; set; }
        public double OpacityThreshold { get; set; }
    }

    public class PrintDocument : DependencyObject
    {
        /// <summary>An A4 page at 96 dpi.</summary>
        static readonly Size pageSize = new Size(793.7, 1122.5);

        public event EventHandler<BeginPrintEventArgs> BeginPrint;
        public event EventHandler<PrintPageEventArgs> PrintPage;
        public event EventHandler<EndPrintEventArgs> EndPrint;

        public int PrintedPageCount { get; private set; }

        /// <summary>The visuals of the pages printed by the last Print.</summary>
        public List<UIElement> PrintedPages { get; private set; }

        public void Print(string documentName) { Print(documentName, null, false); }
        public void Print(string documentName, PrinterFallbackSettings printerFallbackSettings) { Print(documentName, printerFallbackSettings, false); }

        /// <summary>
        /// No print dialog is shown and no printer is chosen, unlike Silverlight, which asks the
        /// user unless useDefaultPrinter is set; the fallback settings and useDefaultPrinter are
        /// ignored.
        /// </summary>
        public void Print(string documentName, PrinterFallbackSettings printerFallbackSettings, bool useDefaultPrinter)
        {
            PrintedPages = new List<UIElement>();
            PrintedPageCount = 0;
            var end = new EndPrintEventArgs();
            try
            {
                if (BeginPrint != null) BeginPrint(this, new BeginPrintEventArgs());
                PrintPageEventArgs page;
                do
                {
                    page = new PrintPageEventArgs(pageSize);
                    if (PrintPage != null) PrintPage(this, page);
                    PrintedPages.Add(page.PageVisual);
                    PrintedPageCount++;
                } while (page.HasMorePages);
            }
            catch (Exception ex) { end.Error = ex; }
            if (EndPrint != null) EndPrint(this, end);
        }

        public void PrintBitmap(string documentName) { Print(documentName); }
    }
}
