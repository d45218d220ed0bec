// RichTextBoxLib's example: a window with a RichTextBox joined to RichTextBoxHelp. Pasted files and
// images are inserted, double-clicked ones are opened, and two buttons add a divider and show the
// content as JSON. It runs on Windows.
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using RichTextBoxLib;

public static class Program
{
    [STAThread]
    public static void Main()
    {
        var richTextBox = new RichTextBox() { AcceptsTab = true };
        var help = new RichTextBoxHelp(richTextBox);
        help.onPastingFiles += files => files.ForEach(path => help.insert_file(path));
        help.onPastingImage += path => help.insert_image(path);
        help.onImageClick += open;
        help.onFileClick += open;

        var divider = new Button() { Content = "Divider" };
        divider.Click += (sender, e) => help.insert_split();
        var json = new Button() { Content = "JSON" };
        json.Click += (sender, e) => MessageBox.Show(help.getJsonFormatList().toJsonstring());

        var buttons = new StackPanel() { Orientation = Orientation.Horizontal };
        buttons.Children.Add(divider);
        buttons.Children.Add(json);
        var panel = new DockPanel();
        DockPanel.SetDock(buttons, Dock.Top);
        panel.Children.Add(buttons);
        panel.Children.Add(richTextBox);

        new Application().Run(new Window() { Title = "RichTextBoxExample", Width = 640, Height = 480, Content = panel });
    }

    private static void open(string path)
    {
        Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
    }
}
