using System;
using lib_curl.Model;
using static lib_curl.Model.NativeDll;
using System.IO;
using System.Runtime;
using System.Runtime.InteropServices;


namespace lib_curl;

/// <summary>
/// Upload client whose response body is buffered in _responseBody.
/// </summary>
public class CurUploadFile : ECurl
{
    private bool _disposedUpload = false;

    NativeDll.WriteCallback? _body_callback;
    NativeDll.XferInfoCallback? _xferInfoCallback;

    private MemoryStream _responseBody = new MemoryStream();

    private IntPtr _mime = IntPtr.Zero;

    public CurUploadFile(string url) : base(url)
    {
    }

    public CurUploadFile SetProgressAction(Action<long, long>? sendProgressAction,
        Action<long, long>? downProgressAction)
    {
        if (sendProgressAction != null || downProgressAction != null)
        {
            curl_easy_setopt(easy, CURLOPT.NOPROGRESS, 0L);
            // Unlike the other clients, this reports every tick, including repeated unchanged
            // values.
            _xferInfoCallback = (clientp, dltotal, dlnow, ultotal, ulnow) =>
            {
                if (sendProgressAction != null)
                    sendProgressAction((long)ultotal, (long)ulnow);
                if (downProgressAction != null)
                    downProgressAction((long)dltotal, (long)dlnow);
                return 0;
            };
            curl_easy_setopt(easy, CURLOPT.XFERINFOFUNCTION, _xferInfoCallback);
            curl_easy_setopt(easy, CURLOPT.XFERINFODATA, IntPtr.Zero);
        }

        return this;
    }
    
    /// <summary>
    /// Must return the full byte count; 0 aborts the transfer with a write error.
    /// </summary>
    private IntPtr BodyCallbackToMemory(IntPtr buffer, IntPtr size, IntPtr nmemb, IntPtr userdata)
    {
        try
        {
            var total = size.ToInt64() * nmemb.ToInt64();
            if (total <= 0 || buffer == IntPtr.Zero) return IntPtr.Zero;
            var len = (int)total;
            var data = new byte[len];
            Marshal.Copy(buffer, data, 0, len);
            _responseBody.Write(data, 0, len);
            return (IntPtr)len;
        }
        catch
        {
            return IntPtr.Zero;
        }
    }
}
