/*
 * Chooses a writable working folder once, in the static constructor, which runs before temp_dir or
 * previewDIR is first used. The candidates are the system temp path and then a temp folder beside
 * the running executable; the first that passes a write, read and delete test becomes temp_dir. A
 * preview folder below it is then created.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace RichTextBoxLib.utility
{
    class localPath
    {
        /// <summary>
        /// Set only by the static constructor; stays null when no candidate passes the test.
        /// </summary>
        public static string temp_dir { set; get; }
        public static string previewDIR { set; get; }
        static localPath()
        {
            string? dir1 = getTempDIR();
            string? dir2 = getRunDIR();
            List<string> dirs = new List<string>();
            if (dir1 != null)
            {
                dirs.Add(dir1);
            }
            if (dir2 != null)
            {
                // This folder is only tested here, never created, so it qualifies only if it
                // already exists.
                dirs.Add(dir2 + "\\temp");
            }
            foreach (var dir in dirs)
            {
                if (dir_is_ok(dir) == true)
                {
                    temp_dir = dir;
                    break;
                }
            }
            previewDIR = temp_dir + "\\temp\\preview";
            createDir(previewDIR);
        }
        /// <summary>
        /// Writes, reads back and deletes test.txt in the folder; true only if the text comes back
        /// intact, and any exception gives false. An existing test.txt there is overwritten and
        /// then removed.
        /// </summary>
        private static bool dir_is_ok(string dir_path)
        {
            try
            {
                var testfile = dir_path + "\\test.txt";
                System.IO.File.WriteAllText(testfile, "temp");
                var text = System.IO.File.ReadAllText(testfile);
                System.IO.File.Delete(testfile);
                if (text == "temp")
                {
                    return true;
                }
                return false;
            }
            catch
            {
                return false;
            }
        }


        private static string? getRunDIR()
        {
            try
            {
                // MainModule can be null or can throw on access; both cases give null.
                var moduleName = Process.GetCurrentProcess().MainModule?.FileName;
                if (moduleName == null || moduleName == string.Empty)
                {
                    return null;
                }
                var dir = Path.GetDirectoryName(moduleName);
                if (dir == null || dir == string.Empty)
                {
                    return null;
                }
                return dir;
            }
            catch
            {
                return null;
            }

        }
        private static string? getTempDIR()
        {
            try
            {
                return System.IO.Path.GetTempPath();
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// Returns true when the folder already exists or is created, false when creation throws.
        /// </summary>
        public static bool createDir(string dir)
        {
            if (System.IO.Directory.Exists(dir) == true)
            {
                return true;
            }
            try
            {
                System.IO.Directory.CreateDirectory(dir);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }


    }

}
