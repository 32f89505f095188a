/*
 * Wraps a target object and runs a bitmap callback with arguments through BeginInvoke.
 */
using System;
using System.Windows.Media.Imaging;

namespace PriviRel.Core.ImageHelper
{
    public interface IImageTarget
    {
        object Target { get; }
        void BeginInvoke(Action<object, BitmapSource> act, object[] args);
    }
}
