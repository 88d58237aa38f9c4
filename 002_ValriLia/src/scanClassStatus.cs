namespace ValriLia
{
    /// <summary>
    /// The status sent to /Scan/DelScan for a scan code (scanClass): Normal restores a deleted or
    /// cleared code; Empty clears its content but keeps its ID. The row statuses the server
    /// reports (scanClass.status) are 0, 1, 2, 8 and 9, so Empty takes the next unused number.
    /// </summary>
    public enum scanClassStatus
    {
        Normal = 0,
        Empty = 3,
    }
}
