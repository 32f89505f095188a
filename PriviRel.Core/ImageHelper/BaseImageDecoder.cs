/*
 * Base for decoders that turn one kind of image source into a WPF BitmapSource. ReadImage accepts
 * any object and forwards it to the subclass's ReadImageInner only when it is a T, returning null
 * otherwise. Subclasses load through ReadImageFromNetwork or ReadImageFromLocal.
 */
using System;
using System.IO;
using System.Net;
using System.Windows.Media.Imaging;
using VZUtils;

namespace PriviRel.Core.ImageHelper
{
    /// <summary>
    ///     转换器基类,增加支持图片读取路径种类只要继承于该类一定要确保泛型一致
    /// </summary>
    public abstract class BaseImageDecoder<T> : IImageDecoder
    {
        public abstract Type MappingType { get; }

        protected abstract BitmapSource ReadImageInner(T src);

        public BitmapSource ReadImage(object src)
        {
            if (src is T value)
            {
                return ReadImageInner(value);
            }
            return null;
        }

        protected BitmapSource ReadImageFromNetwork(string uri, string saveAs = null)
        {
            BitmapImage img = null;
            var client = new WebClient();
            // The whole response is held in memory. When saveAs is set, the response is also
            // written to that file, with write errors ignored. The stream is then rewound because
            // CopyTo left it at the end.
            using (var s = new MemoryStream(client.DownloadData(uri)))
            {
                if (!string.IsNullOrEmpty(saveAs))
                {
                    try
                    {
                        FileUtil.CreateFolderIfNotExist(Path.GetDirectoryName(saveAs));
                        using (var fs = new FileStream(saveAs, FileMode.Create, FileAccess.Write))
                        {
                            s.CopyTo(fs);
                        }
                    }
                    catch { }
                    s.Position = 0;
                }
                img = new BitmapImage();
                img.BeginInit();
                // OnLoad decodes the image during EndInit, so the image stays usable after the
                // using block disposes its stream.
                img.CacheOption = BitmapCacheOption.OnLoad;
                img.StreamSource = s;
                img.EndInit();
            }
            return img;
        }

        protected BitmapSource ReadImageFromLocal(string uri)
        {
            // Errors opening the file are not caught here. Only decode errors return null.
            using (var fs = new FileStream(uri, FileMode.Open, FileAccess.Read))
            {
                try
                {
                    var img = new BitmapImage();
                    img.BeginInit();
                    img.CacheOption = BitmapCacheOption.OnLoad;
                    img.StreamSource = fs;
                    img.EndInit();
                    return img;
                }
                catch
                {
                    return null;
                }
            }
        }
    }
}
