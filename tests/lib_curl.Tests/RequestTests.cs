/*
 * Sends real requests through lib_curl to an EchoServer on a free loopback port. The server's body
 * echoes the request line, headers and body, so each test reads back what was sent from
 * contentString. The tests cover headers and user agent, POST across a 302, PUT and reuse of one
 * instance, progress callbacks, a download with speed, a proxy with credentials, and a refused
 * connection.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using lib_curl;
using Xunit;

namespace lib_curl.Tests;

public class RequestTests
{
    /// <summary>
    /// Port 0 makes Start pick a free port. Being static, the server starts once for this class.
    /// </summary>
    static readonly string baseUrl = $"http://127.0.0.1:{EchoServer.EchoServer.Start(0)}";

    [Fact]
    public void get_sends_headers_and_user_agent_and_reads_the_response()
    {
        var request = new CurlRequest(baseUrl + "/get?x=1");
        request.Header.AppendHandel("X-Test", "one");
        request.SetUserAgent("TestAgent/2.0");
        var response = request.SendGET();
        request.Dispose();
        // The second Dispose checks that freeing an already freed instance does nothing and does
        // not throw.
        request.Dispose();

        Assert.True(response.isSuccessFull);
        Assert.True(response.isStatusOk);
        Assert.StartsWith("GET /get?x=1 HTTP/1.1\r\n", response.contentString);
        Assert.Contains("\r\nX-Test: one\r\n", response.contentString);
        Assert.Contains("\r\nUser-Agent: TestAgent/2.0\r\n", response.contentString);
        // EchoServer names the cookie after the method, so "GET" here shows that the cookie came
        // back from this request.
        Assert.Equal("echo=GET; Path=/", response.header.getCookie());
        Assert.StartsWith("HTTP/1.1 200 OK", response.contentHeader);
        Assert.True(response.delayTime > 0);
    }

    [Fact]
    public void post_sends_the_exact_bytes_and_keeps_post_across_a_redirect()
    {
        // The zeros and the 255 in the body would expose any cut at a zero byte or change of
        // encoding. The server's 302 sends the request on to /target.
        byte[] body = { 1, 0, 2, 0, 255 };
        using var request = new CurlRequest(baseUrl + "/start?redirect=/target");
        var response = request.SendPOST(body);

        Assert.Equal(200, response.status);
        Assert.StartsWith("POST /target HTTP/1.1\r\n", response.contentString);
        Assert.Contains("\r\nContent-Length: 5\r\n", response.contentString);
        // The echo ends with the request body, so its last five bytes must be exactly what was
        // sent.
        Assert.Equal(body, response.contentBytes.TakeLast(body.Length));
    }

    [Fact]
    public void put_sends_method_put_and_the_bytes()
    {
        using var request = new CurlRequest(baseUrl + "/item");
        var response = request.SendPUT(Encoding.UTF8.GetBytes("put body"));

        Assert.StartsWith("PUT /item HTTP/1.1\r\n", response.contentString);
        Assert.EndsWith("\r\n\r\nput body", response.contentString);

        // the same instance again: each send has its own method, body and response
        Assert.StartsWith("POST /item HTTP/1.1\r\n", request.SendPOST(new byte[] { 1 }).contentString);
        var get = request.SendGET();
        Assert.StartsWith("GET /item HTTP/1.1\r\n", get.contentString);
        // After the POST, a GET on the same instance must send no body, so the echo ends right
        // after the head.
        Assert.EndsWith("\r\n\r\n", get.contentString);
    }

    [Fact]
    public void request_progress_reports_totals_and_counts()
    {
        long sentTotal = 0, sent = 0, downTotal = 0, down = 0;
        using var request = new CurlRequest(baseUrl + "/progress");
        request.SetProgressAction((total, now) => { sentTotal = total; sent = now; },
            (total, now) => { downTotal = total; down = now; });
        var response = request.SendPOST(new byte[5000]);

        Assert.Equal(5000, sentTotal);
        Assert.Equal(5000, sent);
        // Both the download total and the final count equal the echoed body's length, which
        // EchoServer gives as Content-Length.
        Assert.Equal(response.contentBytes.Length, downTotal);
        Assert.Equal(response.contentBytes.Length, down);
    }

    [Fact]
    public void download_streams_the_body_to_a_file_with_progress_and_speed()
    {
        // The GUID folder and "sub" do not exist yet, so DownloadFile has to create them.
        var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "sub", "file.bin");
        long lastTotal = 0, lastNow = 0;
        double speed = 0;
        // 300000 bytes at 200000 per second arrive as 15 chunks of 20000 bytes each, sent a tenth
        // of a second apart, which takes about 1.5 s.
        using var download = new CurlDownloadFile(baseUrl + "/file?bytes=300000&rate=200000")
            .SetProgressAction(null, (total, now) => { lastTotal = total; lastNow = now; }, s => speed = s);
        var response = download.DownloadFile(path);

        var data = File.ReadAllBytes(path);
        Assert.True(response.isSuccessFull);
        Assert.Equal(300000, data.Length);
        // EchoServer's body counts 0 to 255 over and over, so each byte is checked against its
        // index mod 256.
        Assert.All(Enumerable.Range(0, data.Length), i => Assert.Equal((byte)(i % 256), data[i]));
        Assert.Equal(300000, lastTotal);
        Assert.Equal(300000, lastNow);
        // about 0.19 MiB a second: a window's bytes are divided by its seconds
        Assert.InRange(speed, 0.1, 0.3);
    }

    [Fact]
    public void proxy_with_credentials_is_used_for_the_request()
    {
        // The host in this URL is only a name. The request reaches EchoServer because EchoServer
        // is set as the proxy, so the request line carries the full URL.
        using var request = new CurlRequest("http://origin.test/page");
        request.SetProxy(baseUrl, "user", "secret");
        request.SetDnsServers("127.0.0.1");
        // These settings are only checked not to stop the request from going through the proxy.
        request.SetDnsCacheTimeout(-5);
        request.setTimeOut(5);
        var response = request.SendGET();

        Assert.StartsWith("GET http://origin.test/page HTTP/1.1\r\n", response.contentString);
        var credentials = Convert.ToBase64String(Encoding.ASCII.GetBytes("user:secret"));
        // The credentials must arrive as Basic authentication, that is, Base64 of "name:password".
        Assert.Contains($"\r\nProxy-Authorization: Basic {credentials}\r\n", response.contentString);
    }

    [Fact]
    public void refused_connection_fails_with_the_error_text()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        // The listener is stopped right after taking a free port, so nothing listens on that port
        // when the request is sent.
        listener.Stop();

        using var request = new CurlRequest($"http://127.0.0.1:{port}/");
        var response = request.SendGET();

        Assert.False(response.isSuccessFull);
        // errorMessage is the curl error code name, a colon, and then a text.
        Assert.Equal("CURLE_COULDNT_CONNECT: 连接服务器失败", response.errorMessage);
        Assert.Empty(response.contentBytes);
    }
}
