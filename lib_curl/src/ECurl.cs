using lib_curl.Model;
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using static lib_curl.Model.NativeDll;

namespace lib_curl
{
    /// <summary>
    /// Lib_curl wrapper
    /// </summary>
    public partial class ECurl : IDisposable
    {
        private bool _disposed;

        #region 属性

        protected string url;

        /// <summary>
        /// curl_easy fd
        /// </summary>
        protected IntPtr easy;
        protected IntPtr headerSlist;
        /// <summary>
        /// Held in a field so the delegate stays reachable while native code can still call it.
        /// </summary>
        private WriteCallback header_callback;

        protected StringBuilder responseHeaders = new StringBuilder();

        public RequestHeader Header;

        #endregion

        /// <summary>
        /// disable cert revoke check
        /// </summary>
        /// <returns></returns>
        public ECurl DisableCertRevokeCheck()
        {
            curl_easy_setopt(easy, CURLOPT.SSL_OPTIONS, 2L);
            return this;
        }

        protected long GetStatusCode()
        {
            // libcurl writes a C long: 8 bytes on Linux, so an int would be overrun. On Windows it
            // fills the low 4 bytes of the zeroed long.
            long code = 0;
            // On failure the CURLcode itself is returned instead of an HTTP status.
            int result = curl_easy_getinfo(easy, CURLINFO.RESPONSE_CODE, out code);
            if (result != 0)
            {
                return result;
            }
            return code;
        }

        protected double GetDelayTime()
        {
            long delay_microseconds = 0;
            int result = curl_easy_getinfo(easy, CURLINFO.STARTTRANSFER_TIME_T, out delay_microseconds);
            if (result != 0)
            {
                // A failed query reports zero delay.
                return 0;
            }
            // A raw value of 1500 yields 1.5.
            return delay_microseconds / 1000.0;
        }

        /// <summary>
        /// Set DNS servers for curl
        /// </summary>
        /// <param name="dnsServers">DNS servers list separated by commas</param>
        /// <returns></returns>
        public ECurl SetDnsServers(string dnsServers = "8.8.8.8,8.8.4.4")
        {
            if (!string.IsNullOrEmpty(dnsServers))
            {
                curl_easy_setopt(easy, CURLOPT.DNS_SERVERS, dnsServers);
            }
            return this;
        }

        /// <summary>
        /// Set DNS cache timeout in seconds
        /// </summary>
        /// <param name="seconds">DNS cache timeout in seconds (0 to disable caching)</param>
        /// <returns></returns>
        public ECurl SetDnsCacheTimeout(int seconds)
        {
            // Negative values are clamped to 0, which turns caching off.
            if (seconds < 0) seconds = 0;
            curl_easy_setopt(easy, CURLOPT.DNS_CACHE_TIMEOUT, seconds);
            return this;
        }

        public void setTimeOut(long contentTimeOut = 0)
        {
            // Zero or negative leaves the current connect timeout unchanged.
            if (contentTimeOut > 0)
            {
                curl_easy_setopt(easy, CURLOPT.CONNECTTIMEOUT, contentTimeOut);
            }
        }

        /// <summary>
        /// 设置代理服务器
        /// </summary>
        /// <param name="proxyUrl">代理URL (格式: http://host:port 或 socks5://host:port)</param>
        /// <param name="username">代理用户名 (可选)</param>
        /// <param name="password">代理密码 (可选)</param>
        public void SetProxy(string proxyUrl, string username = null, string password = null)
        {
            // 设置代理URL
            curl_easy_setopt(easy, CURLOPT.PROXY, proxyUrl);
            
            // 如果提供了认证信息
            if (!string.IsNullOrEmpty(username) && !string.IsNullOrEmpty(password))
            {
                curl_easy_setopt(easy, CURLOPT.PROXYUSERNAME, username);
                curl_easy_setopt(easy, CURLOPT.PROXYPASSWORD, password);
            }
        }

        /// <summary>
        /// Called by libcurl once per header line. libcurl treats any return other than size*nmemb
        /// as an error and aborts the transfer, so a full line must report its whole length, while
        /// an empty or null buffer returns zero.
        /// </summary>
        private IntPtr headerCallback(IntPtr buffer, IntPtr size, IntPtr nmemb, IntPtr userdata)
        {
            long count = size.ToInt64() * nmemb.ToInt64();
            if (count <= 0 || buffer == IntPtr.Zero) return IntPtr.Zero;

            int length = (int)count;
            byte[] bytes = new byte[length];
            Marshal.Copy(buffer, bytes, 0, length);
            responseHeaders.Append(Encoding.UTF8.GetString(bytes));
            return (IntPtr)length;
        }

        // Finalizer releasing unmanaged resources
        ~ECurl()
        {
            Dispose(false);
        }

        // Public Dispose method following the standard pattern
        public void Dispose()
        {
            Dispose(true);
            // Resources are already released, so the finalizer need not run.
            GC.SuppressFinalize(this);
        }
    }
}
