/*
 * A file inline in the editor: its name and size in a frame; filepath is the file.
 */
using RichTextBoxLib.utility;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace RichTextBoxLib.contentBox
{
    // 'file' is a keyword in a type's declaration from C# 11 on, so it is escaped here only.
    public class @file : Border
    {
        public string filepath { get; private set; } = "";

        /// <summary>
        /// Shows file_name, or the name taken from the path when none is given.
        /// </summary>
        public void install(string path, string? file_name = null)
        {
            filepath = path;
            BorderBrush = Brushes.Gray;
            BorderThickness = new Thickness(1);
            Padding = new Thickness(4);
            var panel = new StackPanel();
            panel.Children.Add(new TextBlock() { Text = string.IsNullOrEmpty(file_name) ? FileUtility.getFileName(path) : file_name });
            panel.Children.Add(new TextBlock() { Text = FileUtility.FormatFileSize(FileUtility.GetFileSize(path)), Foreground = Brushes.Gray });
            Child = panel;
        }
    }
}
