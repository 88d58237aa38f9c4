namespace ValriLia
{
    /// <summary>
    /// Script of a font (FontClass.FontType; 0 means not yet known).
    /// </summary>
    public enum FontTypeEnum
    {
        CHINESE_TRADITIONAL = 1,
        Latin = 2
    }
}
