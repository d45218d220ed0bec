/*
 * Image helpers: detect an image type from the first two bytes of data, build MD5-based file names
 * for GIF, PNG and JPG bytes, write a JPEG thumbnail scaled to fit a size limit, and load a file
 * into a BitmapImage decoded fully into memory. The type table is filled once in the static
 * constructor and only read afterwards. Every public helper turns failure into None, null or false
 * instead of throwing, except GetBytesetMd5, which has no failure handling.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Windows.Media.Imaging;

namespace RichTextBoxLib.utility
{
    class ImageUtility
    {
        // 定义各种图象类型与文件标记的对应；
        static SortedDictionary<int, ImageType> _imageTag = new SortedDictionary<int, ImageType>();

        static ImageUtility()
        {
            _imageTag.Add(0x4D42, ImageType.BMP);
            _imageTag.Add(0xD8FF, ImageType.JPG);
            _imageTag.Add(0x4947, ImageType.GIF);
            _imageTag.Add(0x050A, ImageType.PCX);
            _imageTag.Add(0x5089, ImageType.PNG);
            _imageTag.Add(0x4238, ImageType.PSD);
            _imageTag.Add(0xA659, ImageType.RAS);
            _imageTag.Add(0xDA01, ImageType.SGI);
            _imageTag.Add(0x4949, ImageType.TIFF);
        }

        public static ImageType getImageFileType(byte[] buf)
        {
            if (buf == null || buf.Length < 2)
            {
                return ImageType.None;
            }
            // buf[1] is the high byte and buf[0] the low byte, so bytes 0x12, 0x34 give key
            // 0x3412. Keys not in the table give None, as do buffers shorter than two bytes.
            int key = (buf[1] << 8) + buf[0];
            ImageType type;
            if (_imageTag.TryGetValue(key, out type))
            {
                return type;
            }
            else
            {
                return ImageType.None;
            }
        }



        /// <summary>
        /// Only the longer side is checked against its limit, and the other side is scaled to keep
        /// the aspect ratio with integer division. Example with the defaults: 600x300 becomes
        /// 150x75. Sides within one pixel of the limit, such as 151, are left unscaled. A side that
        /// rounds to 0, as in 3000x10 giving 10*150/3000 = 0, is set to 5. Any exception returns
        /// false.
        /// </summary>
        public static bool setImageSize(string filepath, string outpath, int maxWidth = 150, int maxHeight = 150)
        {
            try
            {
                // Doubled backslashes in the output path are collapsed to single ones.
                outpath = outpath.Replace("\\\\", "\\");
                // An existing output file returns true at once, so each thumbnail is written only
                // once per output path.
                if (File.Exists(outpath))
                {
                    return true;
                }
                using Bitmap originalImage = new Bitmap(filepath);

                int width = originalImage.Width;
                int height = originalImage.Height;
                int new_width = width;
                int new_height = height;
                if (width > height)
                {
                    if (width > maxWidth + 1)
                    {
                        new_width = maxWidth;
                        // The long cast keeps height*maxWidth from overflowing int on very large
                        // images.
                        new_height = (int)((long)height * maxWidth / width);
                    }
                }
                else
                {
                    if (height > maxHeight + 1)
                    {
                        new_height = maxHeight;
                        new_width = (int)((long)width * maxHeight / height);
                    }
                }
                if (new_width == 0)
                {
                    new_width = 5;
                }
                if (new_height == 0)
                {
                    new_height = 5;
                }

                // Both bitmaps are disposed when the try block is left, also when Save throws.
                using Bitmap newImage = new Bitmap(originalImage, new_width, new_height);
                // The file is always written as JPEG, whatever extension outpath has.
                newImage.Save(outpath, ImageFormat.Jpeg);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        public static BitmapImage? filePathToGetBitmapImage(string imagePath)
        {
            try
            {
                BitmapImage bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                // OnLoad decodes the whole image during EndInit so the file is not kept open, and
                // IgnoreColorProfile skips embedded color profiles; the result is null on any
                // failure, including a path that is not a valid absolute Uri.
                bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapImage.CreateOptions = BitmapCreateOptions.IgnoreColorProfile;
                bitmapImage.UriSource = new Uri(imagePath);
                bitmapImage.EndInit();
                return bitmapImage.Clone();
            }
            catch (Exception)
            {
                return null;
            }
            
        }


        /// <summary>
        /// Only GIF, PNG and JPG get a name; any other type returns null.
        /// </summary>
        public static string? getImageMD5name(byte[] bytes)
        {
            var type = getImageFileType(bytes);
            if (type == ImageType.GIF)
            {
                return $"{GetBytesetMd5(bytes)}.gif";
            }
            if (type == ImageType.PNG)
            {
                return $"{GetBytesetMd5(bytes)}.png";
            }
            if (type == ImageType.JPG)
            {
                return $"{GetBytesetMd5(bytes)}.jpg";
            }
            return null;
        }


        /// <summary>
        /// With the default length each of the 16 hash bytes becomes two lowercase hex digits, 32
        /// in all; 48 pads each byte to three digits and 64 to four, so the total matches length,
        /// and other values fall back to two.
        /// </summary>
        public static string GetBytesetMd5(byte[] byteData, int length = 32)
        {
            string X = "x2";
            if (length == 32) { X = "x2"; }
            if (length == 48) { X = "x3"; }
            if (length == 64) { X = "x4"; }
            byte[] md5Data = MD5.Create().ComputeHash(byteData);
            StringBuilder stringBuilder = new StringBuilder();
            for (int i = 0; i < md5Data.Length; i++)
            {
                stringBuilder.Append(md5Data[i].ToString(X));
            }
            return stringBuilder.ToString();
        }

    }
}
