/*
 * One entry of the structured clipboard list, serialized by Newtonsoft.Json under the keys type,
 * value and name. For text items value holds the text, and for image and file items it holds a
 * path. The helpers take a bare file name from value or resolve a '|'-separated value against a
 * folder.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace RichTextBoxLib.model
{
    public class JsonFormatItem
    {
        /// <summary>
        /// The type decides which insert method setJsonStringValue calls for the item.
        /// </summary>
        [JsonProperty("type")]
        public ClipboardFormatType type;
        /// <summary>
        /// Any exception from the Path call gives an empty string; with the flag set the extension
        /// is dropped as well.
        /// </summary>
        public string toFilenameValue(bool 是否去除扩展名 = false)
        {
            string 文件名称 = value;
            if (是否去除扩展名)
            {
                try
                {
                    文件名称 = System.IO.Path.GetFileNameWithoutExtension(this.value);
                }
                catch
                {
                    return "";
                }
            }
            else
            {
                try
                {
                    文件名称 = System.IO.Path.GetFileName(this.value);
                }
                catch
                {
                    return "";
                }
            }
            return 文件名称;
        }
        private string toFilenameValue(string filename)
        {
            try
            {
                return System.IO.Path.GetFileName(filename);
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Each non-empty '|'-separated part is cut down to its file name and joined to rootDIR,
        /// and only files that exist are returned, in order. Example: value "a/x.png|y.jpg" with
        /// rootDIR "C:\img" checks C:\img\x.png and then C:\img\y.jpg. The chained replaces
        /// collapse the doubled backslashes left by the joins.
        /// </summary>
        public List<string> getValue_ImageList(string rootDIR)
        {
            List <string> result = new List<string>();
            foreach (var v in this.value.Split('|'))
            {
                if (v.Length > 0 && toFilenameValue(v).Length > 0)
                {
                    string path = rootDIR + "\\" + toFilenameValue(v).Replace("\n", "<br>").Replace("/", "\\");
                    path = path.Replace("/", "\\").Replace("\\\\", "\\").Replace("\\\\", "\\").Replace("\\\\", "\\");
                    if (System.IO.File.Exists(path))
                    {
                        result.Add(path);
                    }
                }
            }
            return result;
        }


        [JsonProperty("value")]
        public string value = "";
        /// <summary>
        /// For file items this is the display name; setJsonStringValue passes it to insert_file.
        /// </summary>
        [JsonProperty("name")]
        public string name = "";
    }
}
