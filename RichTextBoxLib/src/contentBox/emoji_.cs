/*
 * An emoji inline in the editor, shown as its text; emojiName is that text.
 */
using System.Windows.Controls;

namespace RichTextBoxLib.contentBox
{
    public class emoji_ : TextBlock
    {
        public string emojiName { get; private set; } = "";

        public void install(string name)
        {
            emojiName = name;
            Text = name;
        }
    }
}
