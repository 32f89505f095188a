/*
 * Loads images on one background thread in request order and hands each result back on its
 * target's UI thread. Queue adds a request and signals the AutoResetEvent. DownloadImage takes
 * requests from the front of Stacks under its lock, decodes them with ImageDecoderManager, freezes
 * the bitmap and raises OnComplate through the target's dispatcher. Release ends the loop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Media.Imaging;

namespace PriviRel.Core.ImageHelper
{
    public static class ImageQueue
    {
        public delegate void ComplateDelegate(IImageTarget i, object src, BitmapSource b);

        private static AutoResetEvent autoEvent;
        public static event ComplateDelegate OnComplate;

        private static List<ImageQueueInfo> Stacks = new List<ImageQueueInfo>();

        private static bool IsShutdown;

        /// <summary>
        /// Two requests are equal when their Src values give the same ToString text, whatever their
        /// targets.
        /// </summary>
        private class ImageQueueInfo
        {
            public IImageTarget ImageTarget
            {
                get;
                set;
            }
            public object Src
            {
                get;
                set;
            }
            public override bool Equals(object obj)
            {
                if (obj == null || this.GetType() != obj.GetType())
                {
                    return false;
                }
                return this.ToString().Equals(obj.ToString());
            }

            public override int GetHashCode()
            {
                return this.ToString().GetHashCode();
            }

            public override string ToString()
            {
                return this.Src?.ToString() ?? "";
            }
        }

        static ImageQueue()
        {
            // The event starts signaled, so the first wait passes at once. The thread is a
            // background thread and does not keep the process alive.
            autoEvent = new AutoResetEvent(true);
            var thread = new Thread(DownloadImage) { Name = "DownloadImageUseWPF", IsBackground = true };
            thread.Start();
        }

        public static void Release()
        {
            IsShutdown = true;
            autoEvent.Set();
        }

        private static void DownloadImage()
        {
            while (!IsShutdown)
            {
                ImageQueueInfo info = null;
                lock (Stacks)
                {
                    if (Stacks.Count > 0)
                    {
                        info = Stacks.First();
                        Stacks.RemoveAt(0);
                    }
                }
                if (info != null)
                {
                    BitmapSource bmp = null;
                    try
                    {
                        bmp = ImageDecoderManager.ReadImage(info.Src);
                        if (bmp != null)
                        {
                            if (bmp.CanFreeze)
                            {
                                // A frozen bitmap can be used on the UI thread even though it was
                                // created on this worker thread.
                                bmp.Freeze();
                            }
                            // The request itself is passed as the callback argument, so the
                            // handler receives the target and source that produced this bitmap.
                            info.ImageTarget.BeginInvoke(delegate (
                                    Object i, BitmapSource b) { var j = i as ImageQueueInfo; if (j != null) { OnComplate?.Invoke(j.ImageTarget, j.Src, b); } }, new Object[] { info, bmp });
                        }
                    }
                    catch (Exception)
                    {
                        continue;
                    }
                }
                if (Stacks.Count <= 0)
                {
                    // Sleeps until Queue or Release signals. A signal sent while work was running
                    // is kept by the event, so the next wait returns at once.
                    autoEvent.WaitOne();
                    if (IsShutdown)
                        break;
                }
            }
        }

        public static void Queue(IImageTarget target, object src)
        {
            if (src == null)
                return;
            lock (Stacks)
            {
                ImageQueueInfo info = new ImageQueueInfo
                {
                    ImageTarget = target,
                    Src = src
                };
                // An earlier pending request with the same source text is removed before the new
                // one is added at the end, so only the latest target for that source is served.
                Stacks.RemoveAll((ImageQueueInfo q) =>
                {
                    return q.Equals(info);
                });
                Stacks.Add(info);
                autoEvent.Set();
            }
        }

    }
}
