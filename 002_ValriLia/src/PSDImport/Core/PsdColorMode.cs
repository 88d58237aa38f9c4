namespace ValriLia.PSDImport.Core
{
    /// <summary>
    /// Colour mode of a PSD file, as the Int16 in the file header gives it.
    /// </summary>
    internal enum PsdColorMode : short
    {
        Bitmap = 0,
        Grayscale = 1,
        Indexed = 2,
        Rgb = 3,
        Cmyk = 4,
        Multichannel = 7,
        Duotone = 8,
        Lab = 9
    }
}
