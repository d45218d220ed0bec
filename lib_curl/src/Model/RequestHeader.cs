/*
 * Collects request headers by name; a value added under an existing name is appended after a
 * semicolon, so "A","1" then "A","2" stores "1;2", and names match case-sensitively.
 */
using System.Collections.Generic;

namespace lib_curl.Model
{
    public class RequestHeader
    {
        public Dictionary<string, string> headers { get; private set; } = new Dictionary<string, string>();
        public void AppendHandel(string name, string value)
        {
            if (headers.ContainsKey(name))
            {
                headers[name] = headers[name] + ";" + value;
            }
            else
            {
                headers.Add(name, value);
            }
        }
    }
}
