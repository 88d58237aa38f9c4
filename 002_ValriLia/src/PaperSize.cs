namespace ValriLia
{
    /// <summary>
    /// The paper of a printer setting, by the Windows DEVMODE paper codes (dmPaperSize).
    /// </summary>
    public enum PaperSize : short
    {
        DMPAPER_A3 = 8,
        DMPAPER_A4 = 9,
        DMPAPER_B5 = 13,
    }
}
