// Stand-in: a small loopback HTTP server in place of the web servers that lib_curl talks to.
// It answers every request with 200, a Set-Cookie header, and a body that echoes the request line,
// the request headers and the request body. "?bytes=N" answers N bytes instead, sent at "rate"
// bytes per second when the query gives one; "?redirect=PATH" answers 302 to PATH.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;

namespace EchoServer;

public static class EchoServer
{
    public static void Main(string[] args)
    {
        var port = Start(args.Length > 0 ? int.Parse(args[0]) : 8080);
        Console.WriteLine($"echo server on http://127.0.0.1:{port}/");
        Thread.Sleep(Timeout.Infinite);
    }

    /// <summary>
    /// Listens on 127.0.0.1 (port 0 takes a free one) and returns the port.
    /// </summary>
    public static int Start(int port)
    {
        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Task.Run(async () =>
        {
            while (true)
            {
                var client = await listener.AcceptTcpClientAsync();
                _ = Task.Run(() => serve(client));
            }
        });
        return ((IPEndPoint)listener.LocalEndpoint).Port;
    }

    private static void serve(TcpClient client)
    {
        using (client)
        using (var stream = client.GetStream())
        {
            var head = readHead(stream);
            if (head == null) return;
            var lines = head.Split("\r\n");
            long length = 0;
            foreach (var line in lines)
            {
                if (line.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase))
                    length = long.Parse(line.Substring(15).Trim());
                if (line.StartsWith("Expect: 100-continue", StringComparison.OrdinalIgnoreCase))
                    write(stream, "HTTP/1.1 100 Continue\r\n\r\n");
            }
            var body = new byte[length];
            stream.ReadExactly(body);

            var target = lines[0].Split(' ')[1];
            var query = HttpUtility.ParseQueryString(target.Contains('?') ? target.Substring(target.IndexOf('?')) : "");
            if (query["redirect"] != null)
            {
                write(stream, $"HTTP/1.1 302 Found\r\nLocation: {query["redirect"]}\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
                return;
            }
            var answer = query["bytes"] != null ? pattern(long.Parse(query["bytes"]!)) : echo(head, body);
            write(stream, $"HTTP/1.1 200 OK\r\nSet-Cookie: echo={lines[0].Split(' ')[0]}; Path=/\r\n" +
                          $"Content-Type: application/octet-stream\r\nContent-Length: {answer.Length}\r\nConnection: close\r\n\r\n");
            long rate = query["rate"] != null ? long.Parse(query["rate"]!) : 0;
            // Sent in tenths of the rate, one a tenth of a second, when a rate is given.
            int chunk = rate > 0 ? (int)Math.Max(1, rate / 10) : answer.Length;
            for (int offset = 0; offset < answer.Length; offset += chunk)
            {
                stream.Write(answer, offset, Math.Min(chunk, answer.Length - offset));
                if (rate > 0) Thread.Sleep(100);
            }
        }
    }

    /// <summary>
    /// Reads up to the blank line that ends the request head.
    /// </summary>
    private static string? readHead(Stream stream)
    {
        var head = new MemoryStream();
        int b;
        while ((b = stream.ReadByte()) >= 0)
        {
            head.WriteByte((byte)b);
            var n = head.Length;
            if (n >= 4 && head.GetBuffer()[n - 4] == '\r' && head.GetBuffer()[n - 3] == '\n' &&
                head.GetBuffer()[n - 2] == '\r' && head.GetBuffer()[n - 1] == '\n')
                return Encoding.UTF8.GetString(head.GetBuffer(), 0, (int)n - 4);
        }
        return null;
    }

    private static byte[] echo(string head, byte[] body)
    {
        var text = Encoding.UTF8.GetBytes(head + "\r\n\r\n");
        var all = new byte[text.Length + body.Length];
        text.CopyTo(all, 0);
        body.CopyTo(all, text.Length);
        return all;
    }

    /// <summary>
    /// N bytes counting 0 to 255 over and over, so a download can be checked byte by byte.
    /// </summary>
    private static byte[] pattern(long n)
    {
        var data = new byte[n];
        for (long i = 0; i < n; i++) data[i] = (byte)(i % 256);
        return data;
    }

    private static void write(Stream stream, string text)
    {
        var bytes = Encoding.UTF8.GetBytes(text);
        stream.Write(bytes, 0, bytes.Length);
    }
}
