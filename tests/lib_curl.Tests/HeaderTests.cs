/*
 * Checks how ResponseHeader parses a raw header block and builds cookie strings from it, and how
 * RequestHeader merges repeated names.
 */
using lib_curl.Model;
using Xunit;

namespace lib_curl.Tests;

public class HeaderTests
{
    [Fact]
    public void response_header_skips_the_status_line_and_joins_duplicate_keys()
    {
        var header = ResponseHeader.NewResponseHeader(
            "HTTP/1.1 200 OK\r\nSet-Cookie: a=1\r\nContent-Type: text/plain\r\n:bad\r\nno colon\r\nSet-Cookie: b=2; Path=/\r\n\r\n");

        // Only two entries remain. The status line, the line with an empty name and the line
        // without a colon are all skipped, and both Set-Cookie lines share one entry joined by ";
        // ".
        Assert.Equal(2, header.Count);
        Assert.Equal("text/plain", header["Content-Type"]);
        Assert.Equal("a=1; b=2; Path=/", header.getCookie());
        Assert.Equal(string.Empty, ResponseHeader.NewResponseHeader("HTTP/1.1 204 No Content").getCookie());
        // The lower-case set-cookie is still found, and with no Set-Cookie at all the result is
        // empty.
        Assert.Equal("a=1", ResponseHeader.NewResponseHeader("HTTP/2 200\r\nset-cookie: a=1\r\n").getCookie());
    }

    [Fact]
    public void update_cookie_replaces_names_case_insensitively_and_keeps_the_rest()
    {
        var header = ResponseHeader.NewResponseHeader("HTTP/1.1 200 OK\r\nSet-Cookie: SID=new\r\nSet-Cookie: token=x=y\r\n");

        // SID=new replaces sid=old but keeps the old name's case. "broken", which has no '=', is
        // dropped, and token is appended with its value split only at the first '='.
        Assert.Equal("sid=new; lang=en; token=x=y", header.getUpdateCookie("sid=old; lang=en; broken"));
    }

    [Fact]
    public void request_header_joins_repeated_names()
    {
        var header = new RequestHeader();
        header.AppendHandel("Accept", "a");
        header.AppendHandel("Accept", "b");
        header.AppendHandel("X-One", "1");

        // Repeated names are joined with ";" and no space.
        Assert.Equal("a;b", header.headers["Accept"]);
        Assert.Equal("1", header.headers["X-One"]);
    }
}
