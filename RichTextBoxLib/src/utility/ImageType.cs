namespace RichTextBoxLib.utility
{
    /// <summary>
    /// Image kinds that ImageUtility tells apart by their first two bytes.
    /// </summary>
    public enum ImageType
    {
        None,
        BMP,
        JPG,
        GIF,
        PCX,
        PNG,
        PSD,
        RAS,
        SGI,
        TIFF
    }
}
