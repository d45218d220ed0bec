/*
 * Performs one-time process setup for libcurl: it places libcurl.dll beside the application if
 * absent, runs curl_global_init and builds a share handle for DNS cache, TLS sessions and
 * connections. Initialize runs under a static lock and returns early once _initialized is set;
 * that flag is set only at the end, so a throw leaves it false and the next call repeats the whole
 * setup. ShareLock and ShareUnlock are the share handle's lock hooks: each receives a GCHandle to
 * the per-type lock dictionary and enters or exits the matching monitor.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using lib_curl.Model;

namespace lib_curl;

internal static class CurlGlobal
{
    private static readonly object _lock = new();
    private static bool _initialized;

    // 共享数据类型：DNS 缓存、SSL 会话、连接池
    private const int LockDataDns = NativeDll.CURL_LOCK_DATA_DNS;
    private const int LockDataSslSession = NativeDll.CURL_LOCK_DATA_SSL_SESSION;
    private const int LockDataConnect = NativeDll.CURL_LOCK_DATA_CONNECT;

    // 全局共享句柄（DNS 缓存 + SSL 会话池）,用共享 SSL Session 铺垫
    internal static IntPtr ShareHandle = IntPtr.Zero;

    // 共享句柄的回调与数据
    private static NativeDll.LockCallback? _shareLockCb;
    private static NativeDll.UnlockCallback? _shareUnlockCb;
    /// <summary>
    /// Keeps the lock dictionary reachable and gives native code a stable pointer to it as the
    /// share USERDATA.
    /// </summary>
    private static GCHandle _shareUserDataHandle;
    // 每类数据专属的锁对象（减少竞争）
    private static System.Collections.Generic.Dictionary<int, object>? _shareLocks;

    public static void Initialize()
    {
        lock (_lock)
        {
            if (_initialized) return;
            // 安装 DLL（如果不存在）
            InstallDllIfMissing();
            var global_code = NativeDll.curl_global_init(NativeDll.CURL_GLOBAL_ALL);
            // 获取版本信息
            var version = Marshal.PtrToStringAnsi(NativeDll.curl_version());
            if (global_code != 0)
            {
                throw new InvalidOperationException($"Global init failed: {global_code}");
            }
            // 创建全局共享句柄
            ShareHandle = NativeDll.curl_share_init();
            if (ShareHandle == IntPtr.Zero)
            {
                throw new InvalidOperationException("创建 CURLSH 共享句柄失败");
            }

            // 初始化每类数据的锁对象
            _shareLocks = new System.Collections.Generic.Dictionary<int, object>
            {
                [LockDataDns]        = new object(),
                [LockDataSslSession] = new object(),
                [LockDataConnect]    = new object()
            };
            // 将锁集合包装到 GCHandle 中，供回调读取
            _shareUserDataHandle = GCHandle.Alloc(_shareLocks);

            var userdata = GCHandle.ToIntPtr(_shareUserDataHandle);
            // 保存回调委托以防止 GC
            _shareLockCb = ShareLock;
            _shareUnlockCb = ShareUnlock;
            // 设置共享锁函数
            NativeDll.curl_share_setopt(ShareHandle, NativeDll.CURLSHoption.LOCKFUNC, _shareLockCb);
            NativeDll.curl_share_setopt(ShareHandle, NativeDll.CURLSHoption.UNLOCKFUNC, _shareUnlockCb);
            NativeDll.curl_share_setopt(ShareHandle, NativeDll.CURLSHoption.USERDATA, userdata);
            // 设置共享数据类型（DNS、SSL 会话、连接池），Cookie / HSTS 不跨句柄共享
            NativeDll.curl_share_setopt(ShareHandle, NativeDll.CURLSHoption.SHARE, LockDataDns);
            NativeDll.curl_share_setopt(ShareHandle, NativeDll.CURLSHoption.SHARE, LockDataSslSession);
            NativeDll.curl_share_setopt(ShareHandle, NativeDll.CURLSHoption.SHARE, LockDataConnect);
            _initialized = true;
        }
    }
    
    // ---- 共享句柄锁回调（跨线程串行化）----
    private static void ShareLock(IntPtr handle, int data, int access, IntPtr userptr)
    {
        try
        {
            var gch = GCHandle.FromIntPtr(userptr);
            // A handle whose target is not the dictionary makes the call do nothing.
            if (gch.Target is not System.Collections.Generic.Dictionary<int, object> locks) return;

            // Any data type libcurl locks that has no entry of its own falls back to the DNS lock
            // object, so it is serialised together with DNS access.
            if (!locks.TryGetValue(data, out var lockObj))
            {
                lockObj = locks[LockDataDns];
            }

            // access is not read, so shared and exclusive requests alike take the monitor
            // exclusively; Monitor ownership belongs to the calling thread, so ShareUnlock has to
            // run on the thread that locked.
            System.Threading.Monitor.Enter(lockObj);
        }
        catch
        {
        }
    }

    private static void ShareUnlock(IntPtr handle, int data, IntPtr userptr)
    {
        try
        {
            var gch = GCHandle.FromIntPtr(userptr);
            if (gch.Target is not System.Collections.Generic.Dictionary<int, object> locks) return;

            if (!locks.TryGetValue(data, out var lockObj))
            {
                lockObj = locks[LockDataDns];
            }

            System.Threading.Monitor.Exit(lockObj);
        }
        catch
        {
        }
    }

    public static void InstallDllIfMissing()
    {
        try
        {
            // 检查 DLL 是否已存在
            var current_directory = AppContext.BaseDirectory;
            var dll_path = Path.Combine(current_directory, "libcurl.dll");
            // An existing DLL is never replaced, so a libcurl.dll already beside the app is used
            // instead of the embedded copy.
            if (File.Exists(dll_path))
                return;
            // 根据进程位数选择 DLL
            var arch = Environment.Is64BitProcess ? "x64" : "x86";
            // 尝试从嵌入资源复制 ————使用 embedded resource
            var asm = Assembly.GetExecutingAssembly();
            // 查找匹配的资源名称
            string? embedded = null;
            foreach (var name in asm.GetManifestResourceNames())
            {
                // Resource names carry a namespace prefix, so only the suffix is matched,
                // case-insensitively; in a 64-bit process it must end ".Assets.x64.libcurl.dll",
                // and the first match wins.
                if (name.EndsWith(".Assets." + arch + ".libcurl.dll", StringComparison.OrdinalIgnoreCase))
                {
                    embedded = name;
                    break;
                }
            }
            // 尝试从嵌入资源中提取 DLL
            if (!string.IsNullOrEmpty(embedded))
            {
                using var s = asm.GetManifestResourceStream(embedded);
                if (s != null)
                {
                    // Writing to a temporary file first keeps a half-written DLL from ever sitting
                    // under the final name.
                    var tmp = dll_path + ".tmp";
                    // 将 DLL 内容写入临时文件
                    using (var fs = File.Create(tmp))
                    {
                        s.CopyTo(fs);
                    }

                    // File.Move without overwrite throws if the target exists, so a copy placed
                    // there since the first check is removed before the move.
                    if (File.Exists(dll_path))
                    {
                        File.Delete(dll_path);
                    }

                    // 将临时文件移动到目标路径
                    File.Move(tmp, dll_path);
                    return;
                }
            }

            // 回退：从指定目录复制 DLL
            var local_dll_path = Path.Combine(current_directory, "Assets", arch, "libcurl.dll");
            // When the Assets folder is not under the base directory, the folder beside the
            // executing assembly is tried instead.
            if (!File.Exists(local_dll_path))
            {
                var alt = Path.GetDirectoryName(asm.Location) ?? current_directory;
                local_dll_path = Path.Combine(alt, "Assets", arch, "libcurl.dll");
            }

            if (File.Exists(local_dll_path))
            {
                File.Copy(local_dll_path, dll_path, true);
            }
        }
        catch (Exception)
        {
            // 安装失败可能不致命，后续 NativeDll 调用会提示缺失
        }
    }
}
