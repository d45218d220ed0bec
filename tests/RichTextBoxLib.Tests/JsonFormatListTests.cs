/*
 * Checks JsonFormatList in two ways: a list holding every ClipboardFormatType must survive JSON in
 * order with its values and file name, and getTextValue must keep only text and dividers.
 */
using RichTextBoxLib.model;
using Xunit;

namespace RichTextBoxLib.Tests;

public class JsonFormatListTests
{
    [Fact]
    public void list_round_trips_through_json_with_every_item_type()
    {
        var list = new JsonFormatList();
        // The emoji and the "\n" check that the JSON round trip keeps non-ASCII and control
        // characters unchanged.
        list.appendText("hello 😀\nworld");
        list.appendImage("C:\\img\\a.png");
        list.appendFile("C:\\docs\\report.pdf");
        list.appendSplitLine();
        list.appendText("end");

        var back = JsonFormatList.stringToJsonFormatList(list.toJsonstring());

        Assert.Equal(5, back.Count);
        Assert.Equal(new[] { ClipboardFormatType.text, ClipboardFormatType.image, ClipboardFormatType.file,
            ClipboardFormatType.splitLine, ClipboardFormatType.text }, back.ConvertAll(item => item.type));
        Assert.Equal("hello 😀\nworld", back[0].value);
        Assert.Equal("C:\\img\\a.png", back[1].value);
        Assert.Equal("C:\\docs\\report.pdf", back[2].value);
        // appendFile takes the name from the path, and that name survives the round trip as well.
        Assert.Equal("report.pdf", back[2].name);
        Assert.Equal("end", back[4].value);
    }

    [Fact]
    public void text_value_keeps_text_and_breaks_at_dividers()
    {
        var list = new JsonFormatList();
        list.appendText("above");
        list.appendImage("a.png");
        list.appendFile("b.txt");
        list.appendSplitLine();
        list.appendText("below");

        // The image and the file add nothing, so the result is "above", then "\n" for the divider,
        // then "below".
        Assert.Equal("above\nbelow", list.getTextValue());
    }
}
