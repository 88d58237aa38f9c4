// Stands in for ImageTools.Controls.AnimatedImage (.NET Image Tools for Silverlight; no registry serves it): a control
// that shows an ExtendedImage and, when it has more frames, steps through them by their delays.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace ImageTools.Controls
{
    public class AnimatedImage : ContentControl
    {
        readonly Image display = new Image();
        readonly DispatcherTimer timer = new DispatcherTimer();
        ExtendedImage source;
        List<ImageBase> frames = new List<ImageBase>();
        int current;

        public AnimatedImage()
        {
            Content = display;
            timer.Tick += (s, e) => ShowFrame(current + 1);
        }

        public ExtendedImage Source
        {
            get { return source; }
            set
            {
                timer.Stop();
                source = value;
                frames = value == null ? new List<ImageBase>() : new ImageBase[] { value }.Concat(value.Frames).ToList();
                ShowFrame(0);
            }
        }

        void ShowFrame(int index)
        {
            timer.Stop();
            if (frames.Count == 0)
            {
                display.Source = null;
                return;
            }
            current = index % frames.Count;
            display.Source = frames[current].ToBitmap();
            if (frames.Count > 1)
            {
                timer.Interval = TimeSpan.FromMilliseconds(Math.Max(20, frames[current].DelayTime * 10));
                timer.Start();
            }
        }
    }
}
