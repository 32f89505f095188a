/*
 * Decoder that turns a source object into a WPF bitmap, for one mapping type.
 */
using System;
using System.Windows.Media.Imaging;

namespace PriviRel.Core.ImageHelper
{
    public interface IImageDecoder
    {
        Type MappingType { get; }

        BitmapSource ReadImage(object src);
    }
}
