namespace lib_curl.Model;

internal enum CurlInfoType
{
    /// <summary>
    /// Values follow the native debug callback type argument, starting at 0.
    /// </summary>
    CURLINFO_TEXT = 0,      // 普通调试文本
    CURLINFO_HEADER_IN,     // 收到的 Header
    CURLINFO_HEADER_OUT,    // 发出的 Header
    CURLINFO_DATA_IN,       // 收到的数据
    CURLINFO_DATA_OUT,      // 发出的数据
    CURLINFO_SSL_DATA_IN,   // 收到的 SSL 数据
    CURLINFO_SSL_DATA_OUT,  // 发出的 SSL 数据
    CURLINFO_END
}
