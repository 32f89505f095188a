/*
 * Wraps a Border as an IImageTarget so that ImageQueue's worker thread can run its completion
 * callback on that border's UI dispatcher through BeginInvoke.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace PriviRel.Core.ImageHelper
{
    public sealed class ImageBrushTarget : IImageTarget
    {
        private Border _ib;

        public ImageBrushTarget(Border ib)
        {
            _ib = ib;
        }

        public object Target
        {
            get
            {
                return _ib;
            }
        }

        public void BeginInvoke(Action<object, BitmapSource> act, Object[] args)
        {
            _ib.Dispatcher.BeginInvoke(act, args);
        }
    }
}
