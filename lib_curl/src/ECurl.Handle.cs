using lib_curl.Model;
using System;
using static lib_curl.Model.NativeDll;

namespace lib_curl
{
    /// <summary>
    /// Lib_curl wrapper: the easy handle's life, from the URL to Dispose.
    /// </summary>
    public partial class ECurl
    {
        public ECurl(string url)
        {
            CurlGlobal.Initialize();
            this.url = url;
            Header = new RequestHeader();
            easy = curl_easy_init();
            curl_easy_setopt(easy, CURLOPT.URL, url);
            curl_easy_setopt(easy, CURLOPT.SHARE, CurlGlobal.ShareHandle);
            header_callback = headerCallback;
            curl_easy_setopt(easy, CURLOPT.HEADERFUNCTION, header_callback);
            // 跟随重定向
            curl_easy_setopt(easy, CURLOPT.FOLLOWLOCATION, 1L);
        }

        /// <summary>
        /// Sets Header's entries as "name: value" lines; a list from an earlier send is freed first,
        /// and the response headers an earlier send gathered are cleared.
        /// </summary>
        protected void BuildHeader()
        {
            responseHeaders.Clear();
            if (headerSlist != IntPtr.Zero)
            {
                curl_slist_free_all(headerSlist);
                headerSlist = IntPtr.Zero;
            }
            foreach (var item in Header.headers)
            {
                headerSlist = curl_slist_append(headerSlist, $"{item.Key}: {item.Value}");
            }
            curl_easy_setopt(easy, CURLOPT.HTTPHEADER, headerSlist);
        }

        /// <summary>
        /// Frees the easy handle and then the header list it points at, once.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed) return;
            if (easy != IntPtr.Zero)
            {
                curl_easy_cleanup(easy);
                easy = IntPtr.Zero;
            }
            if (headerSlist != IntPtr.Zero)
            {
                curl_slist_free_all(headerSlist);
                headerSlist = IntPtr.Zero;
            }
            _disposed = true;
        }
    }
}
