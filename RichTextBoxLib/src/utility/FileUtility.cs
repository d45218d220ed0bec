/*
 * Small file helpers: look up a file's size, format a byte count for display, take the name part
 * of a path, and build a content-based name from the file's MD5 hash plus its extension. Failures
 * come back as 0, an empty string or null instead of exceptions.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace RichTextBoxLib.utility
{
    class FileUtility
    {

        /// <summary>
        /// A missing file returns 0, which looks the same as an empty file.
        /// </summary>
        public static long GetFileSize(string filePath)
        {

            if (File.Exists(filePath))
            {
                FileInfo fileInfo = new FileInfo(filePath);
                return fileInfo.Length;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Units step by powers of 1024 and show at most two decimals with trailing zeros dropped:
        /// 1536 gives "1.5 KB", 1048576 gives "1 MB", 500 gives "500 B". Negative sizes fall into
        /// the B branch.
        /// </summary>
        public static string FormatFileSize(long fileSize)
        {
            string unit;
            double size;

            if (fileSize >= 1073741824) // 1 GB = 1024 MB
            {
                unit = "GB";
                size = fileSize / 1073741824.0;
            }
            else if (fileSize >= 1048576) // 1 MB = 1024 KB
            {
                unit = "MB";
                size = fileSize / 1048576.0;
            }
            else if (fileSize >= 1024) // 1 KB = 1024 B
            {
                unit = "KB";
                size = fileSize / 1024.0;
            }
            else
            {
                unit = "B";
                size = fileSize;
            }

            return $"{size:0.##} {unit}";
        }



        public static string getFileName(string Path, bool 是否去除扩展名 = false)
        {
            string 文件名称 = "";
            if (是否去除扩展名)
            {
                文件名称 = System.IO.Path.GetFileNameWithoutExtension(Path);
            }
            else
            {
                文件名称 = System.IO.Path.GetFileName(Path);
            }
            // Names of one character or less skip the trimming; longer ones are also cut after any
            // backslash or forward slash left over.
            if (文件名称 != null && 文件名称.Length > 1)
            {
                文件名称 = 文件名称.Substring(文件名称.LastIndexOf("\\") + 1);
                文件名称 = 文件名称.Substring(文件名称.LastIndexOf("/") + 1);
            }
            return 文件名称 ?? "";
        }

        /// <summary>
        /// The name depends only on the content, so identical files get identical names; null when
        /// the file cannot be read.
        /// </summary>
        public static string? getMD5Filename(string filePath)
        {
            try
            {
                string? fileMd5 = CalculateMD5(filePath);
                if (fileMd5 == null || fileMd5.Length == 0)
                {
                    return null;
                }
                
                string extension = Path.GetExtension(filePath);
                return $"{fileMd5}{extension}";
            }
            catch
            {
                return null;
            }
        }

        private static string? CalculateMD5(string filePath)
        {
            try
            {
                using (MD5 md5 = MD5.Create())
                {
                    using (FileStream stream = File.OpenRead(filePath))
                    {
                        byte[] hash = md5.ComputeHash(stream);
                        // BitConverter produces dash-separated uppercase pairs; removing the
                        // dashes and lowering the case gives 32 lowercase hex digits.
                        return BitConverter.ToString(hash).Replace("-", "").ToLower();
                    }
                }
            }
            catch
            {
                return null;
            }
        }

    }
}
