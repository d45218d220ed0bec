/*
 * Sends GET, POST and PUT requests over the inherited easy handle and gathers each reply body in
 * memory. Every send runs BuildHeader, empties responseBody, installs bodyCallback as the write
 * function and performs the blocking transfer, then passes the result code, GetStatusCode,
 * GetDelayTime, the collected headers and the body to Response.response. Because one handle serves
 * all sends, each send method sets or clears the method options that an earlier send of another
 * kind may have left. SetProgressAction and SetUserAgent change the handle for every later send
 * and return the instance for chaining.
 */
using System;
using System.Runtime.InteropServices;
using lib_curl.Model;
using static lib_curl.Model.NativeDll;
using System.Text;
using System.IO;

namespace lib_curl;

public class CurlRequest : ECurl
{
    /// <summary>
    /// Held in fields so the delegates stay reachable while libcurl holds their function pointers
    /// between setopt and perform.
    /// </summary>
    NativeDll.WriteCallback? _body_callback;
    NativeDll.XferInfoCallback? _xferInfoCallback;
    private bool _disposedRequest = false;
    private long old_upload_progress = 0;
    private long old_download_progress = 0;
    /// <summary>
    /// Emptied at the start of each send, so a response holds only its own request's body.
    /// </summary>
    private MemoryStream responseBody = new MemoryStream();

    public CurlRequest(string url) : base(url)
    {
    }

    public ECurl SetUserAgent(string value)
    {
        // libcurl reads a C string, so the byte array ends with a zero.
        curl_easy_setopt(easy, CURLOPT.USERAGENT, Encoding.UTF8.GetBytes(value + "\0"));
        return this;
    }

    public Response SendGET()
    {
        BuildHeader();
        responseBody.SetLength(0);
        // An earlier SendPOST or SendPUT on this handle left its method and freed body behind:
        // HTTPGET turns the request back into a GET, and a null CUSTOMREQUEST drops "PUT".
        curl_easy_setopt(easy, CURLOPT.HTTPGET, 1L);
        curl_easy_setopt(easy, CURLOPT.CUSTOMREQUEST, IntPtr.Zero);
        _body_callback = bodyCallback;
        curl_easy_setopt(easy, CURLOPT.WRITEFUNCTION, _body_callback);
        curl_easy_setopt(easy, CURLOPT.WRITEDATA, IntPtr.Zero);

        var curl_code = curl_easy_perform(easy);

        var data_array = responseBody.ToArray();
        return Response.response(curl_code, GetStatusCode(), GetDelayTime(), responseHeaders.ToString(), data_array);
    }


    /// <summary>
    ///     提交POST请求并传输数据
    /// </summary>
    /// <param name="postBytes"></param>
    /// <returns></returns>
    public Response SendPOST(byte[]? postBytes = null)
    {
        BuildHeader();
        responseBody.SetLength(0);
        // A "PUT" left by an earlier SendPUT on this handle is dropped.
        curl_easy_setopt(easy, CURLOPT.CUSTOMREQUEST, IntPtr.Zero);
        _body_callback = bodyCallback;
        curl_easy_setopt(easy, CURLOPT.WRITEFUNCTION, _body_callback);
        curl_easy_setopt(easy, CURLOPT.WRITEDATA, IntPtr.Zero);
        if (postBytes == null)
            postBytes = Array.Empty<byte>();
        // 重定向时保持 POST 方式
        curl_easy_setopt(easy, CURLOPT.POSTREDIR, 3L);
        // libcurl does not copy POSTFIELDS, so the body is held in unmanaged memory that is freed
        // in finally only after curl_easy_perform has returned.
        var ptr = Marshal.AllocHGlobal(postBytes.Length);
        try
        {
            Marshal.Copy(postBytes, 0, ptr, postBytes.Length);
            // 设置POST数据
            curl_easy_setopt(easy, CURLOPT.POSTFIELDS, ptr);
            // An explicit size lets the body contain zero bytes; without it libcurl would measure
            // the data as a C string.
            curl_easy_setopt(easy, CURLOPT.POSTFIELDSIZE, postBytes.Length);
            // 执行请求
            var curl_code = curl_easy_perform(easy);
            // 读取响应体
            var data_array = responseBody.ToArray();
            return Response.response(curl_code, GetStatusCode(), GetDelayTime(), responseHeaders.ToString(), data_array);
        }
        finally
        {
            Marshal.FreeHGlobal(ptr);
        }
    }

    /// <summary>
    ///     提交PUT请求并传输二进制数据
    /// </summary>
    /// <param name="putBytes"></param>
    /// <returns></returns>
    public Response SendPUT(byte[]? putBytes = null)
    {
        BuildHeader();
        responseBody.SetLength(0);
        _body_callback = bodyCallback;
        curl_easy_setopt(easy, CURLOPT.WRITEFUNCTION, _body_callback);
        curl_easy_setopt(easy, CURLOPT.WRITEDATA, IntPtr.Zero);
        if (putBytes == null)
            putBytes = Array.Empty<byte>();

        // 设置请求方式 PUT
        curl_easy_setopt(easy, CURLOPT.CUSTOMREQUEST, Encoding.ASCII.GetBytes("PUT\0"));

        // 设置请求体
        var ptr = Marshal.AllocHGlobal(putBytes.Length);
        try
        {
            Marshal.Copy(putBytes, 0, ptr, putBytes.Length);
            curl_easy_setopt(easy, CURLOPT.POSTFIELDS, ptr);
            curl_easy_setopt(easy, CURLOPT.POSTFIELDSIZE, putBytes.Length);

            // 执行请求
            var curl_code = curl_easy_perform(easy);

            // 读取响应体
            var data = responseBody.ToArray();
            return Response.response(curl_code, GetStatusCode(), GetDelayTime(), responseHeaders.ToString(),data);
        }
        finally
        {
            Marshal.FreeHGlobal(ptr);
        }
    }


    /// <summary>
    ///     响应体写入内存流回调
    /// </summary>
    /// <param name="buffer"></param>
    /// <param name="size"></param>
    /// <param name="nmemb"></param>
    /// <param name="userdata"></param>
    /// <returns></returns>
    private IntPtr bodyCallback(IntPtr buffer, IntPtr size, IntPtr nmemb, IntPtr userdata)
    {
        try
        {
            // For size 1 and nmemb 8192 the call appends 8192 bytes and returns 8192.
            var total = size.ToInt64() * nmemb.ToInt64();
            if (total <= 0 || buffer == IntPtr.Zero) return IntPtr.Zero;
            if (responseBody == null) return IntPtr.Zero;
            var len = (int)total;
            var data = new byte[len];
            Marshal.Copy(buffer, data, 0, len);
            responseBody.Write(data, 0, len);
            // Returning anything other than size × nmemb makes libcurl abort with a write error,
            // which is what the 0 from the null check or the catch does for a non-empty chunk.
            return (IntPtr)len;
        }
        catch
        {
            return IntPtr.Zero;
        }
    }


    public ECurl SetProgressAction(Action<long, long>? sendProgressAction,
        Action<long, long>? downProgressAction)
    {
        // Nothing is installed when both actions are null, and any earlier hook stays active.
        if (sendProgressAction != null || downProgressAction != null)
        {
            curl_easy_setopt(easy, CURLOPT.NOPROGRESS, 0L);
            _xferInfoCallback = (clientp, dltotal, dlnow, ultotal, ulnow) =>
            {
                // Each direction is reported only when its byte count changed since the last
                // callback, so repeated calls without progress are filtered out; unlike the
                // download class, upload is reported here even when ultotal is 0.
                if (old_upload_progress != ulnow)
                {
                    sendProgressAction?.Invoke(ultotal, ulnow);
                    old_upload_progress = ulnow;
                }
                if (old_download_progress != dlnow)
                {
                    downProgressAction?.Invoke(dltotal, dlnow);
                    old_download_progress = dlnow;
                }
                // Returning 0 keeps the transfer running; any other value would abort it.
                return 0;
            };
            curl_easy_setopt(easy, CURLOPT.XFERINFOFUNCTION, _xferInfoCallback);
            curl_easy_setopt(easy, CURLOPT.XFERINFODATA, IntPtr.Zero);
        }
        return this;
    }
    
    protected override void Dispose(bool disposing)
    {
        if (_disposedRequest) return;

        try
        {
            if (disposing)
            {
                responseBody?.Dispose();
                _body_callback = null;
                _xferInfoCallback = null;
            }
        }
        finally
        {
            _disposedRequest = true;
            base.Dispose(disposing);
        }
    }
}
