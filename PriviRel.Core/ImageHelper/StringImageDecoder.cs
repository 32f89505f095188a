/*
 * Decodes string image sources given as absolute URIs. Web URLs are read from a per-process cache
 * folder under the temp path when already saved there, or downloaded and saved there otherwise.
 * File URIs are read from disk, and any other scheme or unparsable string yields null.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Media.Imaging;
using VZUtils;

namespace PriviRel.Core.ImageHelper
{
    /// <summary>
    ///     String类型图片源的读取
    /// </summary>
    public class StringImageDecoder : BaseImageDecoder<string>
    {
        public override Type MappingType
        {
            get
            {
                // 注意这边必须是string,确保BaseImageDecoder泛型类型一致
                return typeof(string);
            }
        }

        protected override BitmapSource ReadImageInner(string src)
        {
            if (string.IsNullOrEmpty(src))
                return null;
            Uri uriResult = null;
            try
            {
                 // Relative paths and plain file names fail to parse as a URI and return null.
                 uriResult = new Uri(src);
            }
            catch
            {
                return null;
            }

            var scheme = uriResult.Scheme.ToLower();
            BitmapSource bs = null;
            switch (scheme)
            {
                case "http:":
                case "https:":
                case "https":
                case "http":
                    // The cache file is named by the whole URL, so two URLs ending in the same
                    // file name keep their own images.
                    var dir = Path.Combine(Path.Combine(Path.GetTempPath(), Process.GetCurrentProcess().ProcessName), src.GetMD5());
                    if (FileUtil.IsFileExist(dir))
                        bs = ReadImageFromLocal(dir);
                    else
                        bs = ReadImageFromNetwork(src, dir);
                    break;
                case "file":
                case "file:":
                    bs = ReadImageFromLocal(src);
                    break;
                default:
                    break;
            }
            return bs;
        }
    }
}
