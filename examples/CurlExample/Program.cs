// lib_curl's example: a GET, a POST, a PUT, a download and an upload against the server given as the argument.
using System;
using System.IO;
using System.Text;
using lib_curl;
using lib_curl.Model;

// The trailing slash is trimmed so that "/get" and the other paths below are not doubled. The
// default address matches EchoServer's default port.
var baseUrl = args.Length > 0 ? args[0].TrimEnd('/') : "http://127.0.0.1:8080";

void print(string what, Response response)
{
    // getCookie shows the Set-Cookie values the server sent, which EchoServer sets to the request
    // method.
    Console.WriteLine($"== {what}: status {response.status}, ok {response.isSuccessFull}, delay {response.delayTime}s, cookie {response.header.getCookie()}");
    Console.WriteLine(response.isSuccessFull ? response.contentString : response.errorMessage);
}

// Each request sits in its own using block, so its native handle is freed before the next one
// starts.
using (var get = new CurlRequest(baseUrl + "/get?name=value"))
{
    get.Header.AppendHandel("X-Example", "lib_curl");
    get.SetUserAgent("CurlExample/1.0");
    print("GET", get.SendGET());
}

using (var post = new CurlRequest(baseUrl + "/post"))
{
    post.Header.AppendHandel("Content-Type", "application/json");
    print("POST", post.SendPOST(Encoding.UTF8.GetBytes("{\"hello\":\"world\"}")));
}

using (var put = new CurlRequest(baseUrl + "/put"))
{
    print("PUT", put.SendPUT(Encoding.UTF8.GetBytes("put body")));
}

var path = Path.Combine(Path.GetTempPath(), "CurlExample", "download.bin");
// 3145728 bytes at a rate of 1048576 per second is 3 MiB at 1 MiB/s. EchoServer sends it in
// 104857-byte chunks, one every tenth of a second, so the transfer takes about 3 s.
using (var download = new CurlDownloadFile(baseUrl + "/file?bytes=3145728&rate=1048576"))
{
    // The first argument, null, leaves upload progress unreported. The "\r" makes each report
    // overwrite the same console line.
    download.SetProgressAction(null, (total, now) => Console.Write($"\rdownloaded {now} of {total} bytes"),
        speed => Console.WriteLine($"  speed {speed:F2} MiB/s"));
    var response = download.DownloadFile(path);
    Console.WriteLine();
    Console.WriteLine($"== download: status {response.status}, ok {response.isSuccessFull}, {path} is {new FileInfo(path).Length} bytes");
}

var uploadPath = Path.Combine(Path.GetTempPath(), "CurlExample", "upload.txt");
// File.WriteAllText does not create folders, so this relies on DownloadFile above having already
// created the CurlExample folder for download.bin.
File.WriteAllText(uploadPath, "file content to upload");
using (var upload = new CurUploadFile(baseUrl + "/upload"))
{
    var form = new MultipartFormData();
    form.appendParameter("title", "example");
    form.appendFile("file", uploadPath, "upload.txt");
    // An empty upload callback is given and a null download callback.
    upload.SetProgressAction((total, now) => { }, null);
    print("upload", upload.UploadFile(form));
}
