/*
 * An image inline in the editor: a thumbnail of the picture, kept in the preview folder under the
 * MD5 name of the file; filepath is the picture itself.
 */
using RichTextBoxLib.utility;
using System.Windows.Controls;

namespace RichTextBoxLib.contentBox
{
    public class image : Image
    {
        public string filepath { get; private set; } = "";

        public void install(string path)
        {
            filepath = path;
            var preview = localPath.previewDIR + "\\" + FileUtility.getMD5Filename(path);
            // The picture itself is shown when no thumbnail could be written.
            Source = ImageUtility.filePathToGetBitmapImage(ImageUtility.setImageSize(path, preview) ? preview : path);
            Stretch = System.Windows.Media.Stretch.None;
        }
    }
}
