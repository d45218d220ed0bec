/*
 * Holds the outcome of a libcurl transfer and parses its raw header text on demand.
 * Response.response builds the result from the libcurl return code, status, timing, header block
 * and body, while Fail builds one for errors raised before any transfer. ResponseHeader turns
 * header lines into a case-insensitive dictionary and merges Set-Cookie values into an existing
 * cookie string.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace lib_curl.Model
{
    public class Response
    {
        public bool isSuccessFull = false;
        public long status = 0;
        public byte[] contentBytes;
        public bool isStatusOk
        {
            get
            {
                // Only status 200 counts; 204 or 301 do not.
                return status == 200;
            }
        }
        public double delayTime { get; set; } = 0;
        /// <summary>
        /// A resultcode of 0 marks success, yet errorMessage still receives the status text; a
        /// delayTime of 250 becomes 0.25, and zero or negative becomes 0.
        /// </summary>
        public static Response response(int resultcode, long status, double delayTime, string header, byte[] contentBytes) => new()
        {
            isSuccessFull = resultcode == 0,
            status = status,
            contentBytes = contentBytes!,
            errorMessage = resultcode != 0 ? ErrorHash.GetErrorMessage(resultcode) : $"访问错误,响应状态码:{status}",
            contentHeader = header ?? "",
            delayTime = delayTime > 0 ? delayTime / 1000.0 : 0
        };

        public static Response Fail(string errorMessage) => new()
        {
            isSuccessFull = false,
            status = 0,
            contentBytes = Array.Empty<byte>(),
            errorMessage = errorMessage,
            contentHeader = "",
            delayTime = 0
        };

        /// <summary>
        /// A null body decodes as an empty string.
        /// </summary>
        public string contentString => Encoding.UTF8.GetString(contentBytes ?? Array.Empty<byte>());

        /// <summary>
        /// The header text is parsed again on every read of this property.
        /// </summary>
        public ResponseHeader header => ResponseHeader.NewResponseHeader(contentHeader);

        public string errorMessage = string.Empty, contentHeader = "";
    }
    public class ResponseHeader : Dictionary<string, string>
    {
        /// <summary>
        /// Header names are case-insensitive in HTTP, and HTTP/2 sends them in lower case, so
        /// "set-cookie" is found as "Set-Cookie" too.
        /// </summary>
        public ResponseHeader() : base(StringComparer.OrdinalIgnoreCase)
        {
        }

        public static ResponseHeader NewResponseHeader(string contentHeader)
        {
            ResponseHeader item = new ResponseHeader();
            // Splits on CRLF or LF and drops blank lines, then skips the first line when it starts
            // with HTTP; status lines further on hold no colon and are dropped by the check below.
            string[] lines = contentHeader.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
            int start = (lines.Length > 0 && lines[0].StartsWith("HTTP", StringComparison.OrdinalIgnoreCase)) ? 1 : 0;
            for (int i = start; i < lines.Length; i++)
            {
                int colonIndex = lines[i].IndexOf(':');
                // Lines with no colon, or starting with one, are ignored.
                if (colonIndex > 0)
                {
                    string key = lines[i].Substring(0, colonIndex).Trim();
                    string value = lines[i].Substring(colonIndex + 1).Trim();
                    if (item.ContainsKey(key))
                    {
                        // Repeated names are joined with "; ", so Set-Cookie "a=1; Path=/" and
                        // then "b=2" give "a=1; Path=/; b=2".
                        item[key] = item[key] + "; " + value;
                    }
                    else
                    {
                        item[key] = value;
                    }
                }
            }
            return item;
        }

        public string getCookie()
        {
            if (!ContainsKey("Set-Cookie"))
            {
                return string.Empty;
            }
            else
            {
                return this["Set-Cookie"];
            }
        }

        public string getUpdateCookie(string oldCookie)
        {
            // New values replace old ones of the same name: old "a=1; b=2" with Set-Cookie "b=3;
            // Path=/" yields a=1, b=3 and Path=/, since attributes parse as pairs too.
            var oldDict = ParseCookie(oldCookie);
            var newDict = ParseCookie(getCookie());

            foreach (var kv in newDict)
            {
                oldDict[kv.Key] = kv.Value; // 更新
            }

            return DictToCookieString(oldDict);
        }


        private Dictionary<string, string> ParseCookie(string cookieStr)
        {
            var dict = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            if (string.IsNullOrWhiteSpace(cookieStr)) return dict;

            foreach (var part in cookieStr.Split(';', StringSplitOptions.RemoveEmptyEntries))
            {
                // Splitting at the first '=' only keeps values such as "x==" whole; parts with no
                // '=', such as HttpOnly, are dropped.
                var kv = part.Split('=', 2);
                if (kv.Length == 2)
                {
                    string key = kv[0].Trim();
                    string value = kv[1].Trim();
                    dict[key] = value; // 覆盖同名 key
                }
            }
            return dict;
        }
        private string DictToCookieString(Dictionary<string, string> dict)
        {
            List<string> parts = new();
            foreach (var kv in dict)
            {
                parts.Add($"{kv.Key}={kv.Value}");
            }
            return string.Join("; ", parts);
        }
    }
}
