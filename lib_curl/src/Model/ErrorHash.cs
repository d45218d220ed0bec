/*
 * Turns a libcurl result code into readable text: the static map pairs each known CURLcode number
 * with its constant name and a Chinese description, and GetErrorMessage looks a code up and falls
 * back to a generic text for anything else. The map is built once when the type is first used and
 * is only read afterwards.
 */
using System.Collections.Generic;

namespace lib_curl.Model
{
    /// <summary>
    /// Declared without an access modifier, so the class is internal and reachable only from inside
    /// this assembly.
    /// </summary>
    class ErrorHash
    {
        /// <summary>
        /// Keys run from 0 to 99 but skip 20, 24, 29, 32, 40, 44, 46, 50 and 57; those codes,
        /// negative numbers and anything above 99 get the fallback text. Code 0 is included, so a
        /// successful result also maps to a message and callers need not test for success first.
        /// Each value starts with the libcurl constant name, a colon and a space, then the
        /// description. The collection initializer calls Add, so a duplicated key would throw when
        /// the type is initialized, failing every later use of the class.
        /// </summary>
        private static readonly Dictionary<int, string> _curlErrorMap = new(){ {
            0,
            "CURLE_OK: 没有错误"
        }, {
            1,
            "CURLE_UNSUPPORTED_PROTOCOL: 不支持的协议"
        }, {
            2,
            "CURLE_FAILED_INIT: 初始化失败"
        }, {
            3,
            "CURLE_URL_MALFORMAT: URL 格式不正确"
        }, {
            4,
            "CURLE_NOT_BUILT_IN: 未编译进可执行文件，无法执行请求操作"
        }, {
            5,
            "CURLE_COULDNT_RESOLVE_PROXY: 无法解析代理服务器地址"
        }, {
            6,
            "CURLE_COULDNT_RESOLVE_HOST: 无法解析主机地址"
        }, {
            7,
            "CURLE_COULDNT_CONNECT: 连接服务器失败"
        }, {
            8,
            "CURLE_WEIRD_SERVER_REPLY: 服务器返回异常数据"
        }, {
            9,
            "CURLE_REMOTE_ACCESS_DENIED: 远程访问被拒绝"
        }, {
            10,
            "CURLE_FTP_ACCEPT_FAILED: FTP 接受连接失败"
        }, {
            11,
            "CURLE_FTP_WEIRD_PASS_REPLY: FTP 密码响应异常"
        }, {
            12,
            "CURLE_FTP_ACCEPT_TIMEOUT: FTP 接受连接超时"
        }, {
            13,
            "CURLE_FTP_WEIRD_PASV_REPLY: FTP PASV 响应异常"
        }, {
            14,
            "CURLE_FTP_WEIRD_227_FORMAT: FTP 227 响应格式异常"
        }, {
            15,
            "CURLE_FTP_CANT_GET_HOST: FTP 无法解析主机地址"
        }, {
            16,
            "CURLE_HTTP2: HTTP/2 错误"
        }, {
            17,
            "CURLE_FTP_COULDNT_SET_TYPE: FTP 设置传输模式失败"
        }, {
            18,
            "CURLE_PARTIAL_FILE: 仅传输了部分文件"
        }, {
            19,
            "CURLE_FTP_COULDNT_RETR_FILE: FTP 无法检索文件"
        }, {
            21,
            "CURLE_QUOTE_ERROR: FTP 或服务器命令执行失败"
        }, {
            22,
            "CURLE_HTTP_RETURNED_ERROR: HTTP 响应中返回错误"
        }, {
            23,
            "CURLE_WRITE_ERROR: 写入数据失败"
        }, {
            25,
            "CURLE_UPLOAD_FAILED: 上传失败"
        }, {
            26,
            "CURLE_READ_ERROR: 读取数据失败"
        }, {
            27,
            "CURLE_OUT_OF_MEMORY: 内存不足"
        }, {
            28,
            "CURLE_OPERATION_TIMEDOUT: 操作超时"
        }, {
            30,
            "CURLE_FTP_PORT_FAILED: FTP PORT 命令失败"
        }, {
            31,
            "CURLE_FTP_COULDNT_USE_REST: FTP REST 命令失败"
        }, {
            33,
            "CURLE_RANGE_ERROR: 无效的范围请求"
        }, {
            34,
            "CURLE_HTTP_POST_ERROR: HTTP POST 请求失败"
        }, {
            35,
            "CURLE_SSL_CONNECT_ERROR: SSL/TLS 握手错误"
        }, {
            36,
            "CURLE_BAD_DOWNLOAD_RESUME: 无法断点续传"
        }, {
            37,
            "CURLE_FILE_COULDNT_READ_FILE: 无法读取本地文件"
        }, {
            38,
            "CURLE_LDAP_CANNOT_BIND: LDAP 绑定失败"
        }, {
            39,
            "CURLE_LDAP_SEARCH_FAILED: LDAP 搜索失败"
        }, {
            41,
            "CURLE_FUNCTION_NOT_FOUND: 找不到所需函数"
        }, {
            42,
            "CURLE_ABORTED_BY_CALLBACK: 回调中止了操作"
        }, {
            43,
            "CURLE_BAD_FUNCTION_ARGUMENT: 函数参数错误"
        }, {
            45,
            "CURLE_INTERFACE_FAILED: 网络接口错误/不可用"
        }, {
            47,
            "CURLE_TOO_MANY_REDIRECTS: 重定向次数过多"
        }, {
            48,
            "CURLE_UNKNOWN_OPTION: 未知选项"
        }, {
            49,
            "CURLE_TELNET_OPTION_SYNTAX: Telnet 选项语法错误"
        }, {
            51,
            "CURLE_PEER_FAILED_VERIFICATION: 对端证书验证失败"
        }, {
            52,
            "CURLE_GOT_NOTHING: 服务器未返回任何数据"
        }, {
            53,
            "CURLE_SSL_ENGINE_NOTFOUND: 未找到 SSL 引擎"
        }, {
            54,
            "CURLE_SSL_ENGINE_SETFAILED: 设置 SSL 引擎失败"
        }, {
            55,
            "CURLE_SEND_ERROR: 发送数据失败"
        }, {
            56,
            "CURLE_RECV_ERROR: 接收数据失败"
        }, {
            58,
            "CURLE_SSL_CERTPROBLEM: 本地证书有问题"
        }, {
            59,
            "CURLE_SSL_CIPHER: 无法使用指定的 SSL Cipher"
        }, {
            60,
            "CURLE_SSL_CACERT: CA 证书问题"
        }, {
            61,
            "CURLE_BAD_CONTENT_ENCODING: 内容编码不正确"
        }, {
            62,
            "CURLE_LDAP_INVALID_URL: LDAP URL 无效"
        }, {
            63,
            "CURLE_FILESIZE_EXCEEDED: 文件大小超出限制"
        }, {
            64,
            "CURLE_USE_SSL_FAILED: 请求使用 SSL/TLS 失败"
        }, {
            65,
            "CURLE_SEND_FAIL_REWIND: 发送数据回退失败"
        }, {
            66,
            "CURLE_SSL_ENGINE_INITFAILED: SSL 引擎初始化失败"
        }, {
            67,
            "CURLE_LOGIN_DENIED: 服务器登录被拒绝"
        }, {
            68,
            "CURLE_TFTP_NOTFOUND: TFTP 文件未找到"
        }, {
            69,
            "CURLE_TFTP_PERM: TFTP 访问权限错误"
        }, {
            70,
            "CURLE_REMOTE_DISK_FULL: 服务器磁盘空间已满"
        }, {
            71,
            "CURLE_TFTP_ILLEGAL: TFTP 操作不合法"
        }, {
            72,
            "CURLE_TFTP_UNKNOWNID: TFTP 传输 ID 未知"
        }, {
            73,
            "CURLE_REMOTE_FILE_EXISTS: 远程文件已存在，无法覆盖"
        }, {
            74,
            "CURLE_TFTP_NOSUCHUSER: TFTP 无效用户"
        }, {
            75,
            "CURLE_CONV_FAILED: 字符编码转换失败"
        }, {
            76,
            "CURLE_CONV_REQD: 需要字符编码转换"
        }, {
            77,
            "CURLE_SSL_CACERT_BADFILE: CA 证书文件损坏或无效"
        }, {
            78,
            "CURLE_REMOTE_FILE_NOT_FOUND: 远程文件未找到"
        }, {
            79,
            "CURLE_SSH: SSH 会话错误"
        }, {
            80,
            "CURLE_SSL_SHUTDOWN_FAILED: SSL 关闭连接失败"
        }, {
            81,
            "CURLE_AGAIN: 资源暂时不可用，需要重试"
        }, {
            82,
            "CURLE_SSL_CRL_BADFILE: CRL 文件问题"
        }, {
            83,
            "CURLE_SSL_ISSUER_ERROR: 证书颁发机构检查失败"
        }, {
            84,
            "CURLE_FTP_PRET_FAILED: FTP PRET 命令失败"
        }, {
            85,
            "CURLE_RTSP_CSEQ_ERROR: RTSP 序列号错误"
        }, {
            86,
            "CURLE_RTSP_SESSION_ERROR: RTSP 会话错误"
        }, {
            87,
            "CURLE_FTP_BAD_FILE_LIST: FTP 文件列表格式错误"
        }, {
            88,
            "CURLE_CHUNK_FAILED: 分块传输错误"
        }, {
            89,
            "CURLE_NO_CONNECTION_AVAILABLE: 无可用连接"
        }, {
            90,
            "CURLE_SSL_PINNEDPUBKEYNOTMATCH: PINNED 公钥不匹配"
        }, {
            91,
            "CURLE_SSL_INVALIDCERTSTATUS: 无效的证书状态"
        }, {
            92,
            "CURLE_HTTP2_STREAM: HTTP/2 流错误"
        }, {
            93,
            "CURLE_RECURSIVE_API_CALL: 递归调用 API 错误"
        }, {
            94,
            "CURLE_AUTH_ERROR: 认证过程出错"
        }, {
            95,
            "CURLE_HTTP3: HTTP/3 错误"
        }, {
            96,
            "CURLE_QUIC_CONNECT_ERROR: QUIC 连接错误"
        }, {
            97,
            "CURLE_PROXY: 代理错误"
        }, {
            98,
            "CURLE_SSL_CLIENTCERT: 客户端证书错误"
        }, {
            99,
            "CURLE_UNRECOVERABLE_POLL: 无法恢复的轮询错误"
        }};

        /// <summary>
        /// Never returns null: a hit gives the stored text and a miss builds a new string from the
        /// code. The parameter is a plain int, so a result code held as an enum or long has to be
        /// converted before the call.
        /// </summary>
        public static string GetErrorMessage(int curlReturnCode)
        {
            // One TryGetValue call decides both cases: for 28 it returns
            // "CURLE_OPERATION_TIMEDOUT: 操作超时", for 20 it returns "未知错误码: 20", and for -1 it
            // returns "未知错误码: -1".
            return _curlErrorMap.TryGetValue(curlReturnCode, out var message)
                ? message
                : $"未知错误码: {curlReturnCode}";
        }
    }
}
