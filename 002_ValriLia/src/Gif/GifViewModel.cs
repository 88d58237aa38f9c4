/*
 * Backs the GIF preview by holding the frame list, paper size, background color and selected
 * frame, and pushes size and background changes down into every GifFrame so each frame's bindings
 * follow. Selecting a frame flips the IsSelected visibility of the old and new frame, and playback
 * works by having a DispatcherTimer move the selection from frame to frame.
 */
using GeneralInterFace;
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System;
using System.Windows;

namespace ValriLia.Gif
{
    public class GifViewModel:BaseViewModel
    {
        private int _width;
        private int _height;

        private List<GifFrame> _GifFrames;//GIF帧组合
        private Color _Background;

        private GifFrame _SelectedGifFrame;
        /// <summary>
        /// gifFrames must hold at least one frame, since the first is selected here. The background
        /// goes straight into the field, skipping the setter, so frames keep their own Background
        /// until Background is set.
        /// </summary>
        public GifViewModel(int width,int height,List<GifFrame> gifFrames,Color background,bool hastrans)
        {
            this._width = width;
            this._height = height;
            GifFrames = gifFrames;
            SelectedGifFrame = GifFrames[0];
            this._Background = background;
            this.CanSetTrans = hastrans ? Visibility.Visible : Visibility.Collapsed;
        }
        /// <summary>
        /// 如果可以设置背景透明，则未Visible，否则为Visibility.Collapsed
        /// </summary>
        public Visibility CanSetTrans { get; set;}

        /// <summary>
        /// 最终导出的Gif的纸张背景色
        /// </summary>
        public Color Background
        {
            get { return _Background; }
            set 
            { 
                _Background = value;
                // Runs even when the color is unchanged, so each frame is reassigned and notifies
                // every time.
                foreach (var frame in this.GifFrames)
                    frame.Background = value;
                RaisePropertyChanged("Background");
            }
        }
        /// <summary>
        /// viewModel包含的纸张宽度
        /// </summary>
        public int Width
        {
            get { return _width; }
            set 
            {
                if (_width == value)
                    return;
                _width = value;              
                RaisePropertyChanged("Width");
                foreach (var frame in this.GifFrames)
                    frame.GifWidth = value;

            }
        }

        public int Height
        {
            get { return _height; }
            set 
            {
                if (_height == value)
                    return;
                _height = value;
                RaisePropertyChanged("Height");
                foreach (var frame in this.GifFrames)
                    frame.GifHeight = value;
            }
        }

        /// <summary>
        /// 当前gif文件的Frame集合
        /// </summary>
        public List<GifFrame> GifFrames
        {
            get { return _GifFrames; }
            set 
            { 
                _GifFrames= value;
            }
        }

        /// <summary>
        /// GIF中被选择的帧
        /// </summary>
        public GifFrame SelectedGifFrame
        {
            get { return _SelectedGifFrame; }
            set 
            {
                if (_SelectedGifFrame == value)
                    return;
                // Hiding the old frame first keeps at most one frame marked visible through this
                // setter.
                if (_SelectedGifFrame != null)
                {
                    _SelectedGifFrame.IsSelected = System.Windows.Visibility.Collapsed;
                }
                _SelectedGifFrame = value;
                if (_SelectedGifFrame != null)
                {
                    _SelectedGifFrame.IsSelected = System.Windows.Visibility.Visible;
                }
                RaisePropertyChanged("SelectedGifFrame");
            }
        }


        #region GIF循环播放
        ICommand playCommand;
        public ICommand PlayCommand
        {
            get
            {
                if (playCommand == null)
                {
                    // Created on first read and reused, so every binding gets the same command.
                    playCommand = new ExcuteCommand(play);
                }
                return playCommand;
            }
        }

        /// <summary>
        /// Each run creates a new timer that steps through the list once. A zero-delay frame is
        /// skipped by moving one further, and the chosen frame's Delay sets the wait before the
        /// next tick. Example with delays 0.1, 0, 0.2: tick one selects frame 0 and waits 0.1 s,
        /// tick two skips frame 1, selects frame 2 and waits 0.2 s, and tick three reads index 3
        /// past the end, so the indexer throws and the catch stops the timer.
        /// </summary>
        private void play()
        {

            var timer = new DispatcherTimer();
            int i = 0;
            timer.Tick += (s, e) =>
            {
                try
                {
                    if (GifFrames[i].Delay == 0)
                    {
                        i++;
                    }
                    SelectedGifFrame = GifFrames[i];
                    timer.Interval = TimeSpan.FromSeconds(SelectedGifFrame.Delay);
                    i++;
                }
                catch
                {
                    timer.Stop();
                }
            };
            timer.Start();
        }
        #endregion
    }
}
