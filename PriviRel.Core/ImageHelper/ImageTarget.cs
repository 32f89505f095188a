/*
 * Wraps a WPF Image as an IImageTarget so that ImageQueue's worker thread can run its completion
 * callback on that image's UI dispatcher through BeginInvoke.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace PriviRel.Core.ImageHelper
{
    public sealed class ImageTarget : IImageTarget
    {
        private Image _Image;

        public object Target
        {
            get
            {
                return _Image;
            }
        }

        public ImageTarget(Image image)
        {
            _Image = image;
        }

        public void BeginInvoke(Action<object, BitmapSource> act, Object[] args)
        {
            _Image.Dispatcher.BeginInvoke(act, args);
        }
    }
}
