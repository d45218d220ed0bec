/*
 * The editor content as a list of JsonFormatItem, in document order, and its JSON form: what copy
 * and cut put on the clipboard and what setJsonStringValue restores.
 */
using Newtonsoft.Json;
using RichTextBoxLib.utility;
using System.Collections.Generic;
using System.Text;

namespace RichTextBoxLib.model
{
    public class JsonFormatList : List<JsonFormatItem>
    {
        public static JsonFormatList stringToJsonFormatList(string json)
        {
            return JsonConvert.DeserializeObject<JsonFormatList>(json) ?? new JsonFormatList();
        }

        public string toJsonstring()
        {
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// The plain text of the list: text items as they are and a line break for each divider;
        /// images and files have no text.
        /// </summary>
        public string getTextValue()
        {
            var sb = new StringBuilder();
            foreach (var item in this)
            {
                if (item.type == ClipboardFormatType.text)
                {
                    sb.Append(item.value);
                }
                if (item.type == ClipboardFormatType.splitLine)
                {
                    sb.Append('\n');
                }
            }
            return sb.ToString();
        }

        public void appendText(string text)
        {
            Add(new JsonFormatItem() { type = ClipboardFormatType.text, value = text });
        }

        public void appendImage(string path)
        {
            Add(new JsonFormatItem() { type = ClipboardFormatType.image, value = path });
        }

        public void appendFile(string path)
        {
            Add(new JsonFormatItem() { type = ClipboardFormatType.file, value = path, name = FileUtility.getFileName(path) });
        }

        public void appendSplitLine()
        {
            Add(new JsonFormatItem() { type = ClipboardFormatType.splitLine });
        }
    }
}
