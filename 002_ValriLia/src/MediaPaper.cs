/*
 * Plain data holders describing, per page and per frame, the inputs used to build ffmpeg commands
 * for a single video or audio item. Only MediaFrame carries logic, in its animation accessors and
 * its input-argument string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Resources;
using System.Linq;
using System.Windows;
using System.Windows.Browser;
using System.Collections.Generic;
using System.Collections.Generic;
using System.Windows.Controls;

namespace ValriLia
{
    /// <summary>
    ///  这个类用于描述一页关于单个视频/音频的ffmpeg指令
    ///  比较重要的成员为
    ///  Frames 当前页每一帧的详细描述，从0开始
    ///  Duration 当前页的总长度。
    ///  GuidName 用于区分服务器API与上传文件的自定义名称
    /// </summary>
    public class MediaPaper
    {

        /// <summary>
        /// Backing field for Volume, defaulting to full volume 1.
        /// </summary>
        public double volume = 1;

        /// <summary>
        /// Each page starts with a short nonzero duration of 0.1, an empty frame list and a fresh
        /// Guid.
        /// </summary>
        private MediaPaper()
        {
            Duration = 0.1;
            Frames = new List<MediaFrame>();
            GuidName = Guid.NewGuid();
        }

        /// <summary>
        /// Uses the same defaults as the private constructor and adds the page size.
        /// </summary>
        public MediaPaper(int width, int height)
        {
            Duration = 0.1;
            Frames = new List<MediaFrame>();
            Width = width;
            Height = height;
            GuidName = Guid.NewGuid();
        }

        public Guid GuidName
        {
            get;
            set;
        }
        public List<MediaFrame> Frames { get; set; }


        public double Duration { get; set; }

        /// <summary>
        /// 该页是否存在音频
        /// </summary>
        public bool HasA { get; set; }

        /// <summary>
        /// 该页是否存在视频
        /// </summary>
        public bool HasV { get; set; }

        /// <summary>
        /// 媒体Img Mp4 Jpg文件在容器中的顺序
        /// </summary>
        public int MediaIndex { get; set; }


        /// <summary>
        /// 缩图文件名称
        /// </summary>
        public string LastIndexName { get; set; }

        /// <summary>
        /// 计算结果，动画，媒体共同影响的时长
        /// </summary>
        public double CalCuteDuration { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public System.Windows.Point MinPositionforMp4 { get; set; }

        public double CalCuteDurationPlus { get; set; }

        /// <summary>
        /// Wraps the public volume field, so both names read and write the same value.
        /// </summary>
        public double Volume { get { return volume; } set { volume = value; } }

        /// <summary>
        /// 背景视频音乐
        /// </summary>
        public string BGSoundFilePath { get; set; }
        /// <summary>
        /// gif图是否自动循环播放
        /// </summary>
        public bool AutoLoop { get; set; }
        /// <summary>
        /// 是否要播放整个视频
        /// </summary>
        public bool IsPlayAllTime { get; set; }

        public double ParentCalCuteDuration { get; set; }
    }
    /// <summary>
    /// 描述一帧的参数信息，用于准备ffmpeg指令参数
    /// </summary>
    public class MediaFrame
    {

        public double volume = 1;

        /// <summary>
        /// Both constructors start Setpts at 1, volume at 1, flips and the replay and animation
        /// flags cleared, and the mask path empty.
        /// </summary>
        public MediaFrame()
        {
            this.volume = 1;
            this.IsXFlip = false;
            this.IsYFlip = false;
            this.MaskFilePath = "";
            this.IsReplayChild = false;
            HasAnimation = false;
            Setpts = 1;
        }
        public MediaFrame(int _X = 0, int _Y = 0, int _width = 0, int _Height = 0, int _StartTime = 0, int _Duration = 0, bool _isLoop = false, string _MaskFileName = "", int _OldDuration = 0, int _CropX = 0, int _CropY = 0, int _CropWidth = 0, int _CropHeight = 0)
        {
            this.X = _X;
            this.Y = _Y;
            this.Width = _width;
            this.Height = _Height;
            this.Duration = _Duration;
            this.IsLoop = _isLoop;
            this.MaskFilePath = _MaskFileName;
            this.CropX = _CropX;
            this.CropY = _CropY;
            this.CropWidth = _CropWidth;
            this.CropHeight = _CropHeight;
            this.volume = 1;
            this.IsXFlip = false;
            this.IsYFlip = false;
            HasAnimation = false;
            this.IsReplayChild = false;
            Setpts = 1;
        }

        public MediaPaper Chid { get; set; }

        public bool AutoLoop { get; set; }

        public List<Model.Animation.AnimationBase> Animations { get; set; }

        /// <summary>
        /// Takes the first entry of Animations as the start animation. A null or empty list throws,
        /// and a first entry of another type yields null.
        /// </summary>
        public Model.Animation.LayerStartAndEndAnimation StartAnimation { get { return Animations.First() as Model.Animation.LayerStartAndEndAnimation; } }

        /// <summary>
        /// Takes the last entry as the end animation, under the same rules as StartAnimation.
        /// </summary>
        public Model.Animation.LayerStartAndEndAnimation EndAnimation { get { return Animations.Last() as Model.Animation.LayerStartAndEndAnimation; } }
        /// <summary>
        /// Filters by exact runtime type, so any entry that is not exactly a
        /// LayerStartAndEndAnimation counts. A new list is built on each read.
        /// </summary>
        public List<Model.Animation.AnimationBase> AfterStartAnimations { get { return Animations.Where(p => p.GetType() != typeof(Model.Animation.LayerStartAndEndAnimation)).ToList(); } }
  
        public bool HasA { get; set; }

        public bool HasV { get; set; }
        /// <summary>
        /// 帧索引
        /// </summary>
        public int FrameIndex { get; set; }
        /// <summary>
        /// ffmpeg  X指示
        /// </summary>
        public int X { get; set; }
        /// <summary>
        /// ffmpeg Y指示
        /// </summary>
        public int Y { get; set; }
        /// <summary>
        /// ffmpeg width 指示
        /// </summary>
        public int Width { get; set; }
        /// <summary>
        /// ffmpeg Height 指示
        /// </summary>
        public int Height { get; set; }
        /// <summary>
        /// 本地文件路径
        /// </summary>
        public string FilePath { get; set; }
        /// <summary>
        /// ffmpeg 时间长度 持续时间
        /// </summary>
        public double Duration { get; set; }
        public bool IsLoop { get; set; }
        /// <summary>
        /// 抠图的文件的路径
        /// </summary>
        public string MaskFilePath { get; set; }
        /// <summary>
        /// 默认时间
        /// </summary>
        public double MediaDuration { get; set; }

        public double AudioDuration { get; set; }
        /// <summary>
        /// 文件的截取范围XY
        /// </summary>
        public int CropX { get; set; }
        /// <summary>
        /// 文件的截取范围XY
        /// </summary>
        public int CropY { get; set; }
        /// <summary>
        /// 文件的截取范面width
        /// </summary>
        public int CropWidth { get; set; }
        /// <summary>
        /// 文件的截取范围Height
        /// </summary>
        public int CropHeight { get; set; }

        public double ClipStartTime { get; set; }
        public double ClipEndTime { get; set; }

        public string OtherNameOfComplexFileter { get; set; }

        public string OtherNameofConCat { get; set; }
        /// <summary>
        /// 计算结果时间。
        /// </summary>
        public double CalCuteDuration { get; set; }
        /// <summary>
        /// 只用声音时候的计算结果时间
        /// </summary>
        public double ACalCuteDuration { get; set; }

        public double RotateAngle { get; set; }
        public Rect  RotateRect { get; set; }
        public bool IsXFlip { get; set; }
        public bool IsYFlip { get; set; }

        /// <summary>
        /// Builds the ffmpeg input arguments. With FilePath a.mp4 and no mask it returns "-i
        /// a.mp4". With mask m.png it returns "-i a.mp4 -loop 1 -i m.png", where -loop 1 makes
        /// ffmpeg repeat the still mask image as a stream.
        /// </summary>
        public string Istring()
        {
            if (MaskFilePath == null || MaskFilePath == "")
            {
                return "-i " + FilePath;
            }
            else
            {
                return "-i " + FilePath + " -loop 1 -i " + MaskFilePath;
            }
        }

        /// <summary>
        /// Wraps the public volume field, just as on MediaPaper.
        /// </summary>
        public double Volume { get { return volume; } set { volume = value; } }

        public bool IsReplayChild { get; set; }
        public bool HasAnimation { get; set; }

        public bool HasSetAnimation { get; set; }

        //FilePath  Height width 为实际容器截取时的文件高宽度。FileWidth和FileHeight指的文件高宽度。IsAnimationContainer为True的情况则为输出文件的高宽度。
        public double FileWidth
        {
            get;
            set;
        }

        public double FileHeight
        {
            get;
            set;
        }
        public bool ToBlack { get; set; }

        public double blurValue { get; set; }


        public double Setpts { get; set; }

        public int FrameRate { get; set; }

        /// <summary>
        /// 是否是文件夹mov文件
        /// </summary>
        public bool IsFolderMov { get; set; }
    }




}
