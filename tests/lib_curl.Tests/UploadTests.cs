/*
 * Uploads a multipart form through CurUploadFile to an EchoServer on a free loopback port. It
 * checks the echoed request for the boundary, the field, the file part and its bytes, and checks
 * that upload progress ends at its total.
 */
using System;
using System.IO;
using System.Text;
using Xunit;

namespace lib_curl.Tests;

public class UploadTests
{
    static readonly string baseUrl = $"http://127.0.0.1:{EchoServer.EchoServer.Start(0)}";

    [Fact]
    public void upload_sends_fields_and_files_as_multipart_with_progress()
    {
        var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".bin");
        File.WriteAllBytes(path, Encoding.UTF8.GetBytes("file bytes 123"));
        long total = 0, sent = 0;
        using var upload = new CurUploadFile(baseUrl + "/upload")
            .SetProgressAction((t, now) => { total = t; sent = now; }, null);
        var form = new MultipartFormData();
        // The field value and the file name are non-ASCII, which checks that both reach the server
        // unchanged.
        form.appendParameter("title", "标题");
        form.appendFile("file", path, "文件.txt");
        var response = upload.UploadFile(form);

        var echo = response.contentString;
        Assert.True(response.isStatusOk);
        Assert.StartsWith("POST /upload HTTP/1.1\r\n", echo);
        Assert.Contains("Content-Type: multipart/form-data; boundary=", echo);
        Assert.Contains("Content-Disposition: form-data; name=\"title\"\r\n\r\n标题\r\n", echo);
        Assert.Contains("Content-Disposition: form-data; name=\"file\"; filename=\"文件.txt\"\r\n", echo);
        Assert.Contains("\r\n\r\nfile bytes 123\r\n", echo);
        Assert.True(total > 0);
        // The last report's count equals its total, which shows that progress was reported through
        // to the end of the upload.
        Assert.Equal(total, sent);
    }
}
