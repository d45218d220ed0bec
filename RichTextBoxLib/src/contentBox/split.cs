/*
 * A divider in the editor: a horizontal line across the document.
 */
using System.Windows.Controls;

namespace RichTextBoxLib.contentBox
{
    public class split : Separator
    {
    }
}
