/*
 * Streams an HTTP response straight into a file and reports progress and download speed.
 * DownloadFile clears the target path, opens a FileStream and passes a GCHandle to it as the write
 * target, so bodyCallbackToFile can find the stream for each chunk. The handle is freed and the
 * stream closed once the blocking transfer returns. SetProgressAction has to be called before
 * DownloadFile to take effect; its change-detection counters and speed stopwatch live in fields
 * shared with the progress lambda.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.IO;
using lib_curl.Model;
using static lib_curl.Model.NativeDll;

namespace lib_curl;

public class CurlDownloadFile : ECurl
{
    NativeDll.WriteCallback? body_callback;
    NativeDll.XferInfoCallback? _xferInfoCallback;
    private bool _disposedDownload = false;
    private long old_upload_progress = 0;
    private long old_download_progress = 0;
    /// <summary>
    /// -2 marks that no content length has been read yet.
    /// </summary>
    private long download_file_size = -2;
    private Stopwatch _speedSw = new();
    private long _speedPrevBytes = 0;

    public CurlDownloadFile(string url) : base(url)
    {
    }

    public Response DownloadFile(string save_path)
    {
        BuildHeader();
        createDir(save_path);
        // Opening the file sits before the try, so a failure here reaches the caller as an
        // exception instead of the -200 response below.
        using var file_stream = new FileStream(save_path, FileMode.Create, FileAccess.Write, FileShare.None);
        var fileHandle = GCHandle.Alloc(file_stream);
        try
        {
            body_callback = bodyCallbackToFile;
            curl_easy_setopt(easy, CURLOPT.WRITEFUNCTION, body_callback);
            curl_easy_setopt(easy, CURLOPT.WRITEDATA, GCHandle.ToIntPtr(fileHandle));

            var curl_code = curl_easy_perform(easy);
            var http_code = GetStatusCode();
            var delayTime = GetDelayTime();

            // The body went to the file, so the response carries headers and codes but null for
            // its body.
            return Response.response(curl_code, http_code, delayTime, responseHeaders.ToString(),null);
        }
        catch (Exception e)
        {
            return new Response()
            {
                contentHeader = "",
                delayTime = 0,
                status = -200,
                errorMessage = "错误:[DOWNLOAD FILE ERR] :" + e.Message
            };
        }
        finally
        {
            // The handle is freed before the using declaration closes the stream at the end of the
            // method.
            if (fileHandle.IsAllocated)
                fileHandle.Free();
            body_callback = null;
        }
    }

    private IntPtr bodyCallbackToFile(IntPtr buffer, IntPtr size, IntPtr nmemb, IntPtr userdata)
    {
        try
        {
            var total = size.ToInt64() * nmemb.ToInt64();
            if (total <= 0 || buffer == IntPtr.Zero) return IntPtr.Zero;
            var len = (int)total;
            var data = new byte[len];
            Marshal.Copy(buffer, data, 0, len);

            var handle = GCHandle.FromIntPtr(userdata);
            // If the target is not a FileStream the chunk is still counted as consumed, so the
            // transfer goes on without writing it.
            if (handle.Target is FileStream fs)
            {
                fs.Write(data, 0, len);
            }

            return (IntPtr)len;
        }
        catch
        {
            return IntPtr.Zero;
        }
    }


    public CurlDownloadFile SetProgressAction(Action<long, long>? sendProgressAction,
        Action<long, long>? downProgressAction, Action<double>? speedAction = null)
    {
        _speedSw.Reset();
        // speedAction alone installs nothing; speed is only measured when at least one progress
        // action is given.
        if (sendProgressAction is not null || downProgressAction is not null)
        {
            curl_easy_setopt(easy, CURLOPT.NOPROGRESS, 0L);
            
            _xferInfoCallback = (clientp, dltotal, dlnow, ultotal, ulnow) =>
            {
                // Upload progress is reported only once a total is known and the byte count has
                // moved since the last callback.
                if (ultotal > 0)
                {
                    if (old_upload_progress != ulnow)
                    {
                        old_upload_progress = ulnow;
                        sendProgressAction?.Invoke(ultotal, ulnow);
                    }
                }
                if (old_download_progress != dlnow)
                {
                    old_download_progress = dlnow;
                    
                    // When bytes arrive but libcurl gives no total, the length is asked for; a
                    // positive answer is kept in download_file_size, otherwise the -2 stays and
                    // the query repeats on later changes. downProgressAction still receives
                    // dltotal.
                    if (dlnow > 0 && dltotal == 0 && download_file_size == -2)
                    {
                        long content_length = -1;
                        int code = curl_easy_getinfo(easy, CURLINFO.CONTENT_LENGTH_DOWNLOAD_T, out content_length);
                        if (code == 0 && content_length > 0)
                        {
                            download_file_size = content_length;
                        }
                    }
                    downProgressAction?.Invoke(dltotal, dlnow);
                    
                    if (speedAction != null)
                    {
                        // The first change only starts the clock and records the baseline byte
                        // count; no speed is reported until at least a second has passed.
                        if (!_speedSw.IsRunning)
                        {
                            _speedSw.Start();
                            _speedPrevBytes = dlnow;
                        }
                        else if (_speedSw.ElapsedMilliseconds >= 1000)
                        {
                            // Bytes since the last sample, in MiB, divided by the window's seconds;
                            // 3,145,728 bytes over a 1.5 s window gives 2.0.
                            double mbytesps = ((dlnow - _speedPrevBytes) / (1024.0 * 1024.0)) / _speedSw.Elapsed.TotalSeconds;
                            speedAction?.Invoke(mbytesps);
                            _speedPrevBytes = dlnow;
                            _speedSw.Restart();
                        }
                    }
                }
                return 0;
            };
            curl_easy_setopt(easy, CURLOPT.XFERINFOFUNCTION, _xferInfoCallback);
            curl_easy_setopt(easy, CURLOPT.XFERINFODATA, IntPtr.Zero);
        }

        return this;
    }


    private void createDir(string save_path)
    {
        try
        {
            // An existing file is removed first and all errors are swallowed, so if the directory
            // cannot be made it is the FileStream in DownloadFile that fails.
            if (File.Exists(save_path)) File.Delete(save_path);
            var dir = Path.GetDirectoryName(save_path);
            if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
        }
        catch
        {
        }
    }


    protected override void Dispose(bool disposing)
    {
        if (_disposedDownload) return;

        try
        {
            // Counters and the -2 marker return to their starting values only on explicit
            // disposal.
            if (disposing)
            {
                body_callback = null;
                _xferInfoCallback = null;
                old_upload_progress = 0;
                old_download_progress = 0;
                download_file_size = -2;
                _speedPrevBytes = 0;
                if (_speedSw != null && _speedSw.IsRunning) _speedSw.Reset();
            }
        }
        finally
        {
            _disposedDownload = true;
            base.Dispose(disposing);
        }
    }
}
