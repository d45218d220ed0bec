/*
 * Checks ImageUtility and FileUtility with fixed inputs. It covers the image kind read from the
 * leading bytes, MD5 names for image data, size text in steps of 1024, and MD5 names of files on
 * disk, which depend only on their content.
 */
using System;
using System.IO;
using RichTextBoxLib.utility;
using Xunit;

namespace RichTextBoxLib.Tests;

public class UtilityTests
{
    [Theory]
    [InlineData(new byte[] { 0x89, 0x50, 0x4E, 0x47 }, ImageType.PNG)]
    [InlineData(new byte[] { 0xFF, 0xD8, 0xFF, 0xE0 }, ImageType.JPG)]
    [InlineData(new byte[] { 0x47, 0x49, 0x46, 0x38 }, ImageType.GIF)]
    [InlineData(new byte[] { 0x42, 0x4D, 0x00 }, ImageType.BMP)]
    [InlineData(new byte[] { 0x00, 0x00 }, ImageType.None)]
    [InlineData(new byte[] { 0x89 }, ImageType.None)]
    public void image_type_comes_from_the_first_two_bytes(byte[] bytes, ImageType type)
    {
        Assert.Equal(type, ImageUtility.getImageFileType(bytes));
    }

    [Fact]
    public void png_jpg_and_gif_get_md5_names_and_other_data_none()
    {
        Assert.Equal("3bdaf5969285188ac756c339f69f5c79.png", ImageUtility.getImageMD5name(new byte[] { 0x89, 0x50, 0x4E, 0x47 }));
        Assert.Equal("d03d864b7f43db9ce34df5f720509d0e.jpg", ImageUtility.getImageMD5name(new byte[] { 0xFF, 0xD8, 0xFF, 0xE0 }));
        Assert.Equal("c607700607116d8645949b3a05b6a4a9.gif", ImageUtility.getImageMD5name(new byte[] { 0x47, 0x49, 0x46, 0x38 }));
        // Data of a kind other than png, jpg or gif gets null instead of a name, and so does data
        // of no kind.
        Assert.Null(ImageUtility.getImageMD5name(new byte[] { 0x42, 0x4D, 0x00 }));
        Assert.Null(ImageUtility.getImageMD5name(new byte[] { 0x89 }));
    }

    [Fact]
    public void file_size_is_formatted_in_steps_of_1024()
    {
        Assert.Equal("500 B", FileUtility.FormatFileSize(500));
        // 1536 / 1024 = 1.5 KB and 2415919104 / 1024³ = 2.25 GB. A whole result such as 1 MB is
        // shown without decimals.
        Assert.Equal("1.5 KB", FileUtility.FormatFileSize(1536));
        Assert.Equal("1 MB", FileUtility.FormatFileSize(1048576));
        Assert.Equal("2.25 GB", FileUtility.FormatFileSize(2415919104));
    }

    [Fact]
    public void md5_file_name_depends_on_content_and_keeps_the_extension()
    {
        var dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        File.WriteAllText(Path.Combine(dir, "a.txt"), "abc");
        File.WriteAllText(Path.Combine(dir, "b.txt"), "abc");

        // Two files with different names but the same content get the same name: the content's MD5
        // plus the original extension. A missing file gives null.
        Assert.Equal("900150983cd24fb0d6963f7d28e17f72.txt", FileUtility.getMD5Filename(Path.Combine(dir, "a.txt")));
        Assert.Equal("900150983cd24fb0d6963f7d28e17f72.txt", FileUtility.getMD5Filename(Path.Combine(dir, "b.txt")));
        Assert.Null(FileUtility.getMD5Filename(Path.Combine(dir, "missing.txt")));
    }
}
