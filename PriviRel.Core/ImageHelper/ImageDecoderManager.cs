/*
 * Picks a decoder by the exact runtime type of an image source. Only the string decoder is
 * registered, so every other type returns null.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.Imaging;

namespace PriviRel.Core.ImageHelper
{
    /// <summary>
    ///     图片转换管理器
    /// </summary>
    public static class ImageDecoderManager
    {
        private static Dictionary<Type, IImageDecoder> decoders = new Dictionary<Type, IImageDecoder>();

        static ImageDecoderManager()
        {
            // String src从网络或者本地加载
            IImageDecoder decoder = new StringImageDecoder();
            // Decoders are keyed by MappingType, which is why each decoder's MappingType must
            // match its generic type.
            decoders.Add(decoder.MappingType, decoder);
        }

        public static BitmapSource ReadImage(object src)
        {
            var type = src?.GetType();
            if (decoders.ContainsKey(type))
                return decoders[type].ReadImage(src);
            return null;
        }
    }
}
