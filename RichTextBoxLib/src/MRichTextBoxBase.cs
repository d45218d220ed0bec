/*
 * Wraps a WPF RichTextBox and reads the system clipboard in four forms: the custom structured
 * format stored under RTF_FORMAT as a string, the dropped-file list filtered to files that still
 * exist, a bitmap re-encoded as JPEG bytes, and plain text. Each reader returns null when its
 * format is absent, and the first two and the bitmap reader also return null when reading throws,
 * so a caller can try them in turn and fall through to the next. The constructor turns on
 * IsDocumentEnabled so UI elements embedded in the document stay interactive. The delegates at the
 * end give the signatures for the paste and double-click events raised by the derived classes.
 */
using RichTextBoxLib.model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Imaging;

namespace RichTextBoxLib
{
    public class MRichTextBoxBase
    {
        /// <summary>
        /// Name of a custom clipboard format, not real RTF; copy and cut write the serialized JSON
        /// list under this name and getClipboard_Jsonstring reads it back.
        /// </summary>
        protected const string RTF_FORMAT = "COPY_VALUE_FROM";
        protected RichTextBox richTextBox;
        protected MRichTextBoxBase(RichTextBox richTextBox)
        {
            this.richTextBox = richTextBox;
            this.richTextBox.IsDocumentEnabled = true;
        }

        protected string? getClipboard_Jsonstring()
        {
            try
            {
                // Clipboard calls can throw, so both the presence check and the read sit inside
                // the try, and any failure reads as having no structured data.
                if (Clipboard.ContainsData(RTF_FORMAT) == false)
                {
                    return null;
                }
                // The 'as string' cast yields null for any non-string payload, which the paste
                // handler treats the same as an absent format.
                return Clipboard.GetData(RTF_FORMAT) as string;
            }
            catch
            {
                return null;
            }
        }
        protected List<string>? getClipboard_FilePaths()
        {
            try
            {
                if (Clipboard.ContainsData(DataFormats.FileDrop) == false)
                {
                    return null;
                }
                List<string> files = new List<string>();
                var filesArray = Clipboard.GetFileDropList();
                foreach (string filename in filesArray)
                {
                    // Entries missing on disk are dropped; if none remain the result is an empty
                    // list rather than null, so callers must also check Count.
                    if (filename != null && File.Exists(filename))
                    {
                        files.Add(filename);
                    }
                }
                return files;
            }
            catch
            {
                return null;
            }
        }
        protected byte[]? getClipboard_ImageBytes()
        {
            try
            {
                if (Clipboard.ContainsData(DataFormats.Bitmap) == true)
                {
                    // A null image makes BitmapFrame.Create throw, and the catch below turns that
                    // into a null result.
                    var image = Clipboard.GetImage();
                    // QualityLevel 100 is the encoder's top setting; the image is always
                    // re-encoded as JPEG whatever form it had on the clipboard.
                    var encoder = new JpegBitmapEncoder() { QualityLevel = 100 };
                    using (var memStream = new MemoryStream())
                    {
                        encoder.Frames.Add(BitmapFrame.Create(image));
                        encoder.Save(memStream);
                        return memStream.ToArray();
                    }
                }
            }
            catch (Exception)
            {
                return null;
            }
            return null;
        }
        protected string? getClipboard_TextValue()
        {
            if (Clipboard.ContainsData(DataFormats.Text))
            {
                return Clipboard.GetText();
            }
            return null;
        }
        public delegate void OnPastingFiles(List<string> files);
        public delegate void OnPastingImage(string path);
        public delegate void imageOnDbClick(string path);


    }
}
