namespace RichTextBoxLib.model
{
    /// <summary>
    /// Kind of one JsonFormatItem.
    /// </summary>
    public enum ClipboardFormatType
    {
        text,
        image,
        file,
        splitLine
    }
}
