/*
 * Routes paste, copy, cut and text drag-and-drop on the RichTextBox through the structured
 * clipboard format. Copy and cut serialize the selection with getJsonFormatList and publish it as
 * plain text and as JSON under RTF_FORMAT. Paste tries that JSON first, then a file list, then
 * plain text, then a bitmap. Files and bitmaps are not inserted here but handed to the host
 * through onPastingFiles and onPastingImage, which receive the file paths or the path of the saved
 * image.
 */
using RichTextBoxLib.model;
using RichTextBoxLib.utility;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace RichTextBoxLib
{
    public class RichTextBoxHelp : MRichTextBoxUtl
    {
        public event OnPastingImage? onPastingImage;
        public event OnPastingFiles? onPastingFiles;
        public RichTextBoxHelp(RichTextBox richTextBox) : base(richTextBox)
        {
            // Command bindings on the control itself are checked before the RichTextBox's built-in
            // class handlers, so these handlers take over the paste, copy and cut commands routed
            // to it.
            richTextBox.CommandBindings.Add(new CommandBinding(ApplicationCommands.Paste, CommandBinding_Paste));
            richTextBox.CommandBindings.Add(new CommandBinding(ApplicationCommands.Copy, CommandBinding_Copy));
            richTextBox.CommandBindings.Add(new CommandBinding(ApplicationCommands.Cut, CommandBinding_Cut));
            
            richTextBox.PreviewDragOver += RichTextBox_PreviewDragOver;
            // The tunnelling PreviewDrop, because the control's own handler marks the bubbling
            // Drop as handled before any instance handler sees it.
            richTextBox.PreviewDrop += RichTextBox_Drop;
        }

        /// <summary>
        /// Drags without a string payload show the no-drop effect; Handled is set in every case so
        /// the control's own drag-over handling does not overwrite Effects.
        /// </summary>
        private void RichTextBox_PreviewDragOver(object? sender, DragEventArgs e)
        {
            try
            {
                if (!e.Data.GetDataPresent(DataFormats.StringFormat))
                {
                    e.Effects = DragDropEffects.None;
                }
                e.Handled = true;
            }
            catch { }
        }

        /// <summary>
        /// Only string data is inserted, through insert_text so emoji become controls, and the drop
        /// is then marked handled so the control does not insert the text a second time; other
        /// dropped data is ignored.
        /// </summary>
        private void RichTextBox_Drop(object? sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.StringFormat))
            {
                string? dropText = e.Data.GetData(DataFormats.StringFormat) as string;
                if (dropText != null)
                {
                    this.insert_text(dropText);
                    e.Handled = true;
                }
            }
        }


        private void CommandBinding_Paste(object sender, ExecutedRoutedEventArgs e)
        {
            // A non-empty selection is deleted first so the pasted content replaces it.
            if (richTextBox.Selection.IsEmpty == false)
            {
                new TextRange(richTextBox.Selection.Start, richTextBox.Selection.End).Text = string.Empty;
                richTextBox.Focus();
            }
            // The order matters: copy here also writes plain text, so reading text before the JSON
            // would lose the images, files and dividers.
            var datastr = getClipboard_Jsonstring();
            if (datastr != null)
            {
                setJsonStringValue(JsonFormatList.stringToJsonFormatList(datastr));
                return;
            }
            var strs = getClipboard_FilePaths();
            if (strs != null && strs.Count > 0)
            {
                onPastingFiles?.Invoke(strs);
                return;
            }
            var str = getClipboard_TextValue();
            if (str != null)
            {
                this.insert_text(str);
                return;
            }
            var img = getClipboard_ImageBytes();
            if(img != null)
            {
                var file_name = ImageUtility.getImageMD5name(img);
                if(file_name != null)
                {
                    // The name is the MD5 of the bytes plus an extension for the detected type, so
                    // pasting the same image again reuses the existing file. Bytes of an
                    // unrecognised type get no name and nothing is saved or raised.
                    string path = localPath.temp_dir + "\\" + file_name;
                    if (System.IO.File.Exists(path) == false)
                    {
                        System.IO.File.WriteAllBytes(path, img);
                    }
                    onPastingImage?.Invoke(path);
                }
                return;
            }
        }

        private void CommandBinding_Copy(object sender, ExecutedRoutedEventArgs e)
        {
            var jsonFormat = getJsonFormatList(true);

            DataObject dataObj = new DataObject();
            dataObj.SetData(DataFormats.Text, jsonFormat.getTextValue());
            dataObj.SetData(DataFormats.UnicodeText, jsonFormat.getTextValue());
            dataObj.SetData(RTF_FORMAT, jsonFormat.toJsonstring());
            // copy=true keeps the data on the clipboard after the application exits; 5 retries 100
            // ms apart cover a clipboard briefly held by another process.
            System.Windows.Forms.Clipboard.SetDataObject(dataObj, true, 5, 100);
        }

        private void CommandBinding_Cut(object sender, ExecutedRoutedEventArgs e)
        {
            // The list is captured before the cut, while the selection still exists.
            var jsonFormat = getJsonFormatList(true);

            DataObject dataObj = new DataObject();
            dataObj.SetData(DataFormats.Text, jsonFormat.getTextValue());
            dataObj.SetData(DataFormats.UnicodeText, jsonFormat.getTextValue());
            dataObj.SetData(RTF_FORMAT, jsonFormat.toJsonstring());
            // The control's own Cut removes the selection and fills the clipboard; Clear and
            // SetDataObject then replace that with the structured data captured above.
            richTextBox.Cut();
            System.Windows.Forms.Clipboard.Clear();
            System.Windows.Forms.Clipboard.SetDataObject(dataObj, true, 5, 100);
            richTextBox.Focus();
        }
    }
}
