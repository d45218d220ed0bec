/*
 * Gives names to the libcurl option and info numbers that ECurl passes to curl_easy_setopt and
 * curl_easy_getinfo. Each is a const int, so its value is compiled into every place that uses it.
 */
namespace lib_curl.Model
{
    /// <summary>
    /// libcurl's CURLOPT_* numbers, passed as the int option of curl_easy_setopt.
    /// </summary>
    internal static class CURLOPT
    {
        public const int URL = NativeDll.CURLOPT_URL;
        public const int SHARE = NativeDll.CURLOPT_SHARE;
        public const int FOLLOWLOCATION = NativeDll.CURLOPT_FOLLOWLOCATION;
        public const int HEADERFUNCTION = NativeDll.CURLOPT_HEADERFUNCTION;
        public const int HTTPHEADER = NativeDll.CURLOPT_HTTPHEADER;
        public const int USERAGENT = NativeDll.CURLOPT_USERAGENT;
        public const int WRITEFUNCTION = NativeDll.CURLOPT_WRITEFUNCTION;
        public const int WRITEDATA = NativeDll.CURLOPT_WRITEDATA;
        public const int POSTFIELDS = NativeDll.CURLOPT_POSTFIELDS;
        public const int POSTFIELDSIZE = NativeDll.CURLOPT_POSTFIELDSIZE;
        /// <summary>
        /// Most entries take their value from NativeDll, but this one is written as a literal. It
        /// has to equal libcurl's own number, because curl_easy_setopt acts on whatever int it is
        /// given.
        /// </summary>
        public const int POSTREDIR = 161;
        public const int CUSTOMREQUEST = NativeDll.CURLOPT_CUSTOMREQUEST;
        public const int HTTPGET = NativeDll.CURLOPT_HTTPGET;
        public const int MIMEPOST = NativeDll.CURLOPT_MIMEPOST;
        public const int NOPROGRESS = NativeDll.CURLOPT_NOPROGRESS;
        public const int XFERINFOFUNCTION = NativeDll.CURLOPT_XFERINFOFUNCTION;
        public const int XFERINFODATA = NativeDll.CURLOPT_XFERINFODATA;
        public const int CONNECTTIMEOUT = NativeDll.CURLOPT_CONNECTTIMEOUT;
        public const int DNS_SERVERS = NativeDll.CURLOPT_DNS_SERVERS;
        public const int DNS_CACHE_TIMEOUT = NativeDll.CURLOPT_DNS_CACHE_TIMEOUT;
        /// <summary>
        /// PROXY and the two proxy credential options are literals as well, like POSTREDIR and
        /// SSL_OPTIONS. A wrong number here would quietly set a different option instead of failing
        /// to compile.
        /// </summary>
        public const int PROXY = 10004;
        public const int PROXYUSERNAME = 10175;
        public const int PROXYPASSWORD = 10176;
        public const int SSL_OPTIONS = 216;
    }

    /// <summary>
    /// libcurl's CURLINFO_* numbers, passed as the int info of curl_easy_getinfo.
    /// </summary>
    internal static class CURLINFO
    {
        public const int RESPONSE_CODE = NativeDll.CURLINFO_RESPONSE_CODE;
        /// <summary>
        /// The _T names are the infos that libcurl reports as 64-bit integers rather than as
        /// doubles.
        /// </summary>
        public const int STARTTRANSFER_TIME_T = NativeDll.CURLINFO_STARTTRANSFER_TIME_T;
        public const int CONTENT_LENGTH_DOWNLOAD_T = NativeDll.CURLINFO_CONTENT_LENGTH_DOWNLOAD_T;
    }
}
