using System;

namespace ValriLia
{
    /// <summary>
    /// What a Report hands to the handlers of BeginBuildReportItem and BeginBuildReportFooter.
    /// </summary>
    public class PrintingEventArgs : EventArgs
    {
    }
}
