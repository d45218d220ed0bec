/*
 * Sends a multipart/form-data request over the inherited easy handle and collects the reply body
 * in memory. UploadFile rebuilds the MIME form on every call, attaches it with MIMEPOST, installs
 * BodyCallbackToMemory as the write function and runs the blocking transfer. SetProgressAction,
 * called beforehand, adds an optional progress hook. The form lives in _mime across calls, so each
 * upload frees the previous form and Dispose frees the last one.
 */
using System;
using lib_curl.Model;
using static lib_curl.Model.NativeDll;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;


namespace lib_curl;

public class CurUploadFile : ECurl
{
    private bool _disposedUpload = false;

    /// <summary>
    /// Held in fields so the delegates passed to libcurl stay reachable, and are not collected,
    /// while native code holds their function pointers.
    /// </summary>
    NativeDll.WriteCallback? _body_callback;
    NativeDll.XferInfoCallback? _xferInfoCallback;

    private MemoryStream _responseBody = new MemoryStream();

    private IntPtr _mime = IntPtr.Zero;

    public CurUploadFile(string url) : base(url)
    {
    }

    /// <summary>
    /// Posts the form's fields and files as multipart/form-data; names, values and file names go as UTF-8.
    /// </summary>
    public Response UploadFile(MultipartFormData formData)
    {
        BuildHeader();
        _responseBody.SetLength(0);
        // The previous call's form is freed only here, because libcurl reads it during that
        // transfer; reusing the instance frees each earlier form in turn.
        if (_mime != IntPtr.Zero) curl_mime_free(_mime);
        _mime = curl_mime_init(easy);
        foreach (var parameter in formData.GetParameters())
        {
            var part = curl_mime_addpart(_mime);
            curl_mime_name(part, Encoding.UTF8.GetBytes(parameter.name + "\0"));
            var value = Encoding.UTF8.GetBytes(parameter.value);
            // The value goes with an explicit byte count, so no terminating zero is needed;
            // "héllo" is sent as 6 bytes.
            curl_mime_data(part, value, (nuint)value.Length);
        }
        foreach (var file in formData.GetMimeFromFiles())
        {
            var part = curl_mime_addpart(_mime);
            curl_mime_name(part, Encoding.UTF8.GetBytes(file.name + "\0"));
            curl_mime_filedata(part, file.file_path);
            curl_mime_filename(part, Encoding.UTF8.GetBytes(file.filename + "\0"));
        }
        curl_easy_setopt(easy, CURLOPT.MIMEPOST, _mime);
        _body_callback = BodyCallbackToMemory;
        curl_easy_setopt(easy, CURLOPT.WRITEFUNCTION, _body_callback);
        curl_easy_setopt(easy, CURLOPT.WRITEDATA, IntPtr.Zero);

        var curl_code = curl_easy_perform(easy);
        return Response.response(curl_code, GetStatusCode(), GetDelayTime(), responseHeaders.ToString(), _responseBody.ToArray());
    }

    public CurUploadFile SetProgressAction(Action<long, long>? sendProgressAction,
        Action<long, long>? downProgressAction)
    {
        if (sendProgressAction != null || downProgressAction != null)
        {
            curl_easy_setopt(easy, CURLOPT.NOPROGRESS, 0L);
            // Actions receive (total, now) for their direction; returning 0 lets libcurl continue,
            // while any other value would abort the transfer.
            _xferInfoCallback = (clientp, dltotal, dlnow, ultotal, ulnow) =>
            {
                if (sendProgressAction != null)
                    sendProgressAction(ultotal, ulnow);
                if (downProgressAction != null)
                    downProgressAction(dltotal, dlnow);
                return 0;
            };
            curl_easy_setopt(easy, CURLOPT.XFERINFOFUNCTION, _xferInfoCallback);
            curl_easy_setopt(easy, CURLOPT.XFERINFODATA, IntPtr.Zero);
        }

        return this;
    }
    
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
            // Returning the full count tells libcurl the chunk was consumed; the 0 returned when
            // the copy throws is less than the chunk, which makes libcurl stop with a write error.
            return (IntPtr)len;
        }
        catch
        {
            return IntPtr.Zero;
        }
    }

    /// <summary>
    /// Frees the MIME form and the body stream once, then the base releases the easy handle.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (_disposedUpload) return;

        try
        {
            // The form is native memory, so it is freed even on the finalizer path where disposing
            // is false.
            if (_mime != IntPtr.Zero)
            {
                curl_mime_free(_mime);
                _mime = IntPtr.Zero;
            }
            if (disposing)
            {
                _responseBody?.Dispose();
                _body_callback = null;
                _xferInfoCallback = null;
            }
        }
        finally
        {
            _disposedUpload = true;
            base.Dispose(disposing);
        }
    }
}
