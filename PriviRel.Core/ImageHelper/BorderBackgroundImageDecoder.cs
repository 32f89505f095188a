/*
 * Provides a BrushSource attached property for Border that loads an image in the background and
 * shows it as the border's background. Setting the property queues the border and value on
 * ImageQueue. When the queue reports a finished image, the handler applies it only if the border
 * still holds that same source. It then fades the border in and stops a WaitingProgress spinner
 * among its Grid siblings.
 */
using PriviRel.Core.Controls;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Animation;

namespace PriviRel.Core.ImageHelper
{
    /// <summary>
    ///     Border背景读取器
    /// </summary>
    public static class BorderBackgroundImageDecoder
    {
        static BorderBackgroundImageDecoder()
        {
            BrushSourceProperty = DependencyProperty.RegisterAttached("BrushSource",
                typeof(object), typeof(BorderBackgroundImageDecoder), new PropertyMetadata(OnSourceWithSourceChanged));
            // One static handler serves every queue completion, including those for targets that
            // are not borders, which it ignores.
            ImageHelper.ImageQueue.OnComplate += ImageQueue_OnComplate;
        }

        private static void ImageQueue_OnComplate(IImageTarget it, object src, BitmapSource b)
        {
            Border i = null;
            if (it.Target is Border)
                i = it.Target as Border;

            if (i == null) return;
            // This compares object references. If BrushSource changed while the image loaded, the
            // old result is dropped and cannot overwrite the newer image.
            if (GetBrushSource(i) == src)
            {
                i.Background = new ImageBrush(b) { Stretch = Stretch.UniformToFill };

                Storyboard storyboard = new Storyboard();
                // Fades opacity from 0 to 1 over half a second each time an image is applied.
                DoubleAnimation opacityAnimation = new DoubleAnimation(0.0, 1.0, new Duration(TimeSpan.FromSeconds(0.50)));
                Storyboard.SetTarget(opacityAnimation, i);
                Storyboard.SetTargetProperty(opacityAnimation, new PropertyPath(UIElement.OpacityProperty));
                storyboard.Children.Add(opacityAnimation);
                storyboard.Begin();

                if (i.Parent is Grid)
                {
                    // Only the first WaitingProgress child of the parent Grid is stopped.
                    foreach (var a in (i.Parent as Grid).Children)
                    {
                        if (a is WaitingProgress)
                        {
                            if (a != null)
                            {
                                (a as WaitingProgress).Stop();
                                break;
                            }
                        }
                    }
                }
            }
        }

        public static readonly DependencyProperty BrushSourceProperty;

        public static object GetBrushSource(Border imageBrush)
        {
            if (imageBrush == null)
                throw new ArgumentNullException("ImageBrush");
            return imageBrush.GetValue(BrushSourceProperty);
        }

        public static void SetBrushSource(Border imageBrush, object value)
        {
            if (imageBrush == null)
                throw new ArgumentNullException("ImageBrush");
            imageBrush.SetValue(BrushSourceProperty, value);
        }

        private static void OnSourceWithSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Setting null queues nothing and leaves the current background as it is.
            if (e.NewValue == null) return;
            var ib = d as Border;
            if (ib != null)
            {
                ImageQueue.Queue(new ImageBrushTarget(ib), e.NewValue);
            }
        }
    }
}
