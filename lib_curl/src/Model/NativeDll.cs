/*
 * Declares P/Invoke bindings to the native libcurl library: option and info numbers, the global,
 * easy, share, mime and slist entry points, and the delegate shapes libcurl calls back into. A
 * caller initializes libcurl globally, creates an easy handle, sets each option through the
 * overload that matches that option's C type, performs the transfer, reads results with
 * curl_easy_getinfo, then frees the handle and any header list or mime structure attached to it.
 * Share handles let several easy handles reuse DNS entries, TLS sessions and connections, with the
 * lock and unlock callbacks guarding that data across threads.
 */
using System;
using System.Runtime.InteropServices;

namespace lib_curl.Model
{
    internal class NativeDll
    {
        public const int CURLOPT_VERBOSE = 41;
        /// <summary>
        /// libcurl calls the debug function only while CURLOPT_VERBOSE is on; it is set through the
        /// DebugCallback overload, and the CURLOPT_DEBUGDATA pointer reaches it as userptr.
        /// </summary>
        public const int CURLOPT_DEBUGFUNCTION = 20094;
        public const int CURLOPT_DEBUGDATA = 10095;
        public const int CURLOPT_SHARE = 10100;
        /// <summary>
        /// The DNS cache timeout is given in seconds.
        /// </summary>
        public const int CURLOPT_DNS_CACHE_TIMEOUT = 92;
        /// <summary>
        /// An info id is a type base plus an index, and the base decides the out overload to read
        /// it with: OFF_T ids use out long and DOUBLE ids use out double.
        /// </summary>
        public const int CURLINFO_OFF_T = 0x600000;
        public const int CURLINFO_DOUBLE = 0x300000;
        /// <summary>
        /// Info type base for C long results; a C long is 32 bits on Windows but 64 on Linux, so
        /// these are read through the out long overload.
        /// </summary>
        public const int CURLINFO_LONG = 0x200000;
        public const int CURLSHOPT_SHARE = 1;
        /// <summary>
        /// These lock data kinds are passed with CURLSHOPT_SHARE, and the same numbers arrive as
        /// the data argument of LockCallback and UnlockCallback.
        /// </summary>
        public const int CURL_LOCK_DATA_DNS = 3;
        public const int CURL_LOCK_DATA_SSL_SESSION = 4;
        public const int CURL_LOCK_DATA_CONNECT = 5;
        public const int CURLOPT_DNS_SERVERS = 10211;
        /// <summary>
        /// With NOSIGNAL set, libcurl does not use signals for timeouts, which matters when
        /// transfers run on several threads.
        /// </summary>
        public const int CURLOPT_NOSIGNAL = 99;
        /// <summary>
        /// Constants may refer to ones declared later, so this evaluates to 1 | 2 = 3.
        /// </summary>
        public const int CURL_GLOBAL_ALL = CURL_GLOBAL_SSL | CURL_GLOBAL_WIN32;
        public const int CURL_GLOBAL_SSL = 1;
        public const int CURL_GLOBAL_WIN32 = 2;
        public const int CURLSHOPT_LOCKFUNC = 3;
        public const int CURLSHOPT_UNLOCKFUNC = 4;
        public const int CURLSHOPT_USERDATA = 5;

        /// <summary>
        /// CURLSHoption numbers for curl_share_setopt.
        /// </summary>
        public static class CURLSHoption
        {
            /// <summary>
            /// Aliases of the CURLSHOPT constants above, so both names give the same option
            /// numbers.
            /// </summary>
            public const int SHARE = CURLSHOPT_SHARE;
            public const int LOCKFUNC = CURLSHOPT_LOCKFUNC;
            public const int UNLOCKFUNC = CURLSHOPT_UNLOCKFUNC;
            public const int USERDATA = CURLSHOPT_USERDATA;
        }
        public const int CURLOPT_SSL_VERIFYPEER = 64;
        public const int CURLOPT_SSL_VERIFYHOST = 81;
        public const int CURLOPT_PROXY_SSL_VERIFYPEER = 248;
        public const int CURLOPT_PROXY_SSL_VERIFYHOST = 249;
        /// <summary>
        /// CURLOPT_MAXREDIRS limits how many redirects FOLLOWLOCATION will follow.
        /// </summary>
        public const int CURLOPT_FOLLOWLOCATION = 52;
        public const int CURLOPT_MAXREDIRS = 68;
        public const int CURLOPT_CUSTOMREQUEST = 10036;
        public const int CURLOPT_CONNECTTIMEOUT = 78;
        public const int CURLOPT_NOBODY = 44;
        public const int CURLOPT_HEADER = 42;
        /// <summary>
        /// With FAILONERROR on, a response status of 400 or more makes curl_easy_perform return an
        /// error code instead of CURLE_OK.
        /// </summary>
        public const int CURLOPT_FAILONERROR = 45;
        public const int CURLOPT_HTTPGET = 80;
        /// <summary>
        /// The OFF_T base plus index 0xf; libcurl reports -1 here when the size is unknown.
        /// </summary>
        public const int CURLINFO_CONTENT_LENGTH_DOWNLOAD_T = 0x60000f;
        public const int CURLOPT_URL = 10002;
        /// <summary>
        /// In libcurl's numbering, options from 10000 take a pointer and options from 20000 take a
        /// function pointer, so WRITEFUNCTION goes through the WriteCallback overload and WRITEDATA
        /// through the IntPtr overload, reaching the callback as userdata.
        /// </summary>
        public const int CURLOPT_WRITEFUNCTION = 20011;
        public const int CURLOPT_WRITEDATA = 10001;
        public const int CURLOPT_HEADERFUNCTION = 20079;
        public const int CURLOPT_HEADERDATA = 10029;
        public const int CURLOPT_HTTPHEADER = 10023;
        public const int CURLOPT_POST = 47;
        /// <summary>
        /// libcurl keeps the POSTFIELDS pointer without copying the data, so the buffer must stay
        /// valid until the transfer ends; POSTFIELDSIZE gives its length when the data is not a
        /// zero-terminated string.
        /// </summary>
        public const int CURLOPT_POSTFIELDS = 10015;
        public const int CURLOPT_POSTFIELDSIZE = 60;
        /// <summary>
        /// NOPROGRESS must be 0 for the XFERINFOFUNCTION callback to be called.
        /// </summary>
        public const int CURLOPT_NOPROGRESS = 43;
        public const int CURLOPT_XFERINFOFUNCTION = 20219;
        public const int CURLOPT_XFERINFODATA = 10057;
        /// <summary>
        /// The long base plus index 2.
        /// </summary>
        public const int CURLINFO_RESPONSE_CODE = 0x200002;
        /// <summary>
        /// The DOUBLE base plus index 0x11 reports seconds as a double; the _T form below is the
        /// OFF_T base plus 0x36 and reports microseconds through out long.
        /// </summary>
        public const int CURLINFO_STARTTRANSFER_TIME = 0x300011;
        public const int CURLINFO_STARTTRANSFER_TIME_T = 0x600036;
        public const int CURLOPT_USERAGENT = 10018;
        public const string dll_name = "libcurl.dll";
        /// <summary>
        /// MIMEPOST takes a handle from curl_mime_init, passed through the IntPtr overload.
        /// </summary>
        public const int CURLOPT_MIMEPOST = 10269;

        /// <summary>
        /// Returns a pointer to a static string inside libcurl, readable with
        /// Marshal.PtrToStringAnsi and never freed by the caller.
        /// </summary>
        [DllImport(dll_name, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr curl_version();

        [DllImport(dll_name, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr curl_share_init();

        /// <summary>
        /// CURLSHOPT_SHARE takes a lock data kind as a number, LOCKFUNC and UNLOCKFUNC take the
        /// delegate overloads, and USERDATA takes the IntPtr overload.
        /// </summary>
        [DllImport(dll_name, CallingConvention = CallingConvention.Cdecl)]
        public static extern int curl_share_setopt(IntPtr share, int option, long data);

        [DllImport(dll_name, CallingConvention = CallingConvention.Cdecl)]
        public static extern int curl_share_setopt(IntPtr share, int option, int data);

        [DllImport(dll_name, CallingConvention = CallingConvention.Cdecl)]
        public static extern int curl_share_setopt(IntPtr share, int option, LockCallback callback);

        [DllImport(dll_name, CallingConvention = CallingConvention.Cdecl)]
        public static extern int curl_share_setopt(IntPtr share, int option, UnlockCallback callback);

        [DllImport(dll_name, CallingConvention = CallingConvention.Cdecl)]
        public static extern int curl_share_setopt(IntPtr share, int option, IntPtr data);

        /// <summary>
        /// Global init must run once before any handle is created, and curl_global_cleanup once
        /// after every handle is gone.
        /// </summary>
        [DllImport(dll_name, CallingConvention = CallingConvention.Cdecl)]
        public static extern int curl_global_init(long flags);

        [DllImport(dll_name, CallingConvention = CallingConvention.Cdecl)]
        public static extern int curl_global_init(int flags);

        [DllImport(dll_name, CallingConvention = CallingConvention.Cdecl)]
        public static extern void curl_global_cleanup();

        /// <summary>
        /// libcurl keeps only the native function pointer, so the delegate must stay referenced
        /// from managed code for as long as the handle may call it, or the garbage collector can
        /// reclaim it.
        /// </summary>
        [DllImport(dll_name, CallingConvention = CallingConvention.Cdecl)]
        public static extern int curl_easy_setopt(IntPtr curl, int option, XferInfoCallback callback);

        [DllImport(dll_name, CallingConvention = CallingConvention.Cdecl)]
        public static extern int curl_easy_setopt(IntPtr curl, int option, DebugCallback callback);

        [DllImport(dll_name, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr curl_easy_init();

        /// <summary>
        /// Strings are marshaled as zero-terminated ANSI text; libcurl copies string options during
        /// the call, except POSTFIELDS.
        /// </summary>
        [DllImport(dll_name, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern int curl_easy_setopt(IntPtr curl, int option, string value);

        [DllImport(dll_name, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern int curl_easy_setopt(IntPtr curl, int option, byte[] value);

        /// <summary>
        /// The long and int overloads differ only in the width of the last argument, so use the one
        /// that matches the C type the option expects on the target platform.
        /// </summary>
        [DllImport(dll_name, CallingConvention = CallingConvention.Cdecl)]
        public static extern int curl_easy_setopt(IntPtr curl, int option, long value);

        [DllImport(dll_name, CallingConvention = CallingConvention.Cdecl)]
        public static extern int curl_easy_setopt(IntPtr curl, int option, int value);

        [DllImport(dll_name, CallingConvention = CallingConvention.Cdecl)]
        public static extern int curl_easy_setopt(IntPtr curl, int option, ReadCallback callback);

        [DllImport(dll_name, CallingConvention = CallingConvention.Cdecl)]
        public static extern int curl_easy_setopt(IntPtr curl, int option, WriteCallback callback);

        /// <summary>
        /// Used for pointer options such as a header list, a mime handle, a share handle or user
        /// data.
        /// </summary>
        [DllImport(dll_name, CallingConvention = CallingConvention.Cdecl)]
        public static extern int curl_easy_setopt(IntPtr curl, int option, IntPtr dataPtr);

        /// <summary>
        /// Returns a CURLcode, with CURLE_OK meaning success.
        /// </summary>
        [DllImport(dll_name, CallingConvention = CallingConvention.Cdecl)]
        public static extern int curl_easy_perform(IntPtr curl);

        [DllImport(dll_name, CallingConvention = CallingConvention.Cdecl)]
        public static extern void curl_easy_cleanup(IntPtr curl);

        /// <summary>
        /// Pass IntPtr.Zero to start a list and the returned head on each later call; IntPtr.Zero
        /// comes back on failure.
        /// </summary>
        [DllImport(dll_name, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern IntPtr curl_slist_append(IntPtr list, string header);

        /// <summary>
        /// The out type must match the base of the info id.
        /// </summary>
        [DllImport(dll_name, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern int curl_easy_getinfo(IntPtr curl, int info, out long pValue);

        [DllImport(dll_name, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern int curl_easy_getinfo(IntPtr curl, int info, out int pValue);

        /// <summary>
        /// A string result points into memory owned by the easy handle and stays valid only until
        /// curl_easy_cleanup.
        /// </summary>
        [DllImport(dll_name, CallingConvention = CallingConvention.Cdecl)]
        public static extern int curl_easy_getinfo(IntPtr curl, int info, out IntPtr pStr);

        /// <summary>
        /// A list set with CURLOPT_HTTPHEADER is not copied by libcurl, so it is freed only after
        /// the transfer that uses it has finished.
        /// </summary>
        [DllImport(dll_name, CallingConvention = CallingConvention.Cdecl)]
        public static extern void curl_slist_free_all(IntPtr list);

        [DllImport(dll_name, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern int curl_easy_getinfo(IntPtr curl, int info, out double pValue);

        /// <summary>
        /// A mime structure is not released by curl_easy_cleanup and needs its own curl_mime_free
        /// after the transfer.
        /// </summary>
        [DllImport(dll_name, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr curl_mime_init(IntPtr curl);

        [DllImport(dll_name, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr curl_mime_addpart(IntPtr mime);

        [DllImport(dll_name, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern int curl_mime_name(IntPtr part, string name);

        /// <summary>
        /// The byte[] overloads pass the bytes as they are, so text names must end with a zero
        /// byte.
        /// </summary>
        [DllImport(dll_name, CallingConvention = CallingConvention.Cdecl)]
        public static extern int curl_mime_name(IntPtr part, byte[] name);

        /// <summary>
        /// The file is read at transfer time, and its path also supplies the part's file name.
        /// </summary>
        [DllImport(dll_name, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern int curl_mime_filedata(IntPtr part, string filename);

        [DllImport(dll_name, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern int curl_mime_filename(IntPtr part, string filename);

        [DllImport(dll_name, CallingConvention = CallingConvention.Cdecl)]
        public static extern int curl_mime_filename(IntPtr part, byte[] filename);

        [DllImport(dll_name, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern int curl_mime_type(IntPtr part, string mimetype);

        [DllImport(dll_name, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern int curl_mime_data(IntPtr part, string data, ulong length);

        [DllImport(dll_name, CallingConvention = CallingConvention.Cdecl)]
        public static extern int curl_mime_data(IntPtr part, byte[] data, ulong length);

        /// <summary>
        /// The nuint overloads match the width of C size_t in the running process, while the ulong
        /// overloads always pass 64 bits.
        /// </summary>
        [DllImport(dll_name, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern int curl_mime_data(IntPtr part, string data, nuint length);

        [DllImport(dll_name, CallingConvention = CallingConvention.Cdecl)]
        public static extern int curl_mime_data(IntPtr part, byte[] data, nuint length);

        [DllImport(dll_name, CallingConvention = CallingConvention.Cdecl)]
        public static extern void curl_mime_free(IntPtr mime);

        /// <summary>
        /// Fails while any easy handle still uses the share, so those handles are cleaned up first.
        /// </summary>
        [DllImport(dll_name, CallingConvention = CallingConvention.Cdecl)]
        public static extern int curl_share_cleanup(IntPtr share);

        // 线程锁回调
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void LockCallback(IntPtr handle, int data, int access, IntPtr userptr);

        // 线程解锁回调
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void UnlockCallback(IntPtr handle, int data, IntPtr userptr);

        // 进度回调
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int XferInfoCallback(IntPtr clientp, long dltotal, long dlnow, long ultotal, long ulnow);

        // 调试回调
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int DebugCallback(IntPtr handle, int type, IntPtr data, IntPtr size, IntPtr userptr);
        // 读数据回调
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate IntPtr ReadCallback(IntPtr buffer, IntPtr size, IntPtr nmemb, IntPtr userdata);

        // 写回调
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate IntPtr WriteCallback(IntPtr buffer, IntPtr size, IntPtr nmemb, IntPtr userdata);

        /// <summary>
        /// Result code for success from curl_easy_perform, setopt and getinfo calls.
        /// </summary>
        public const int CURLE_OK = 0;
    }
}
