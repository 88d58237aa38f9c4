/*
 * Holds serializable animation settings for a layer. The base class keeps the start condition,
 * skip time, play time and enabled flag, and exposes option lists that read through to
 * MyAnimations. The subclass describes zoom, move and fade effects. Setting Zoom or Direction
 * fills in preset values chosen by whether StartCondition is ParentStart, so StartCondition has to
 * be set before them. Move endpoints are stored as small coordinate formulas over x, y, w, h, W
 * and H. PointStartAndEnd turns these formulas into numbers, and ResetPoint adds offsets to them.
 * Each setter raises PropertyChanged so bound views refresh.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.Serialization;
using System.Windows;

namespace ValriLia.Model.Animation
{
    /// <summary>
    /// KnownType lets DataContractSerializer restore LayerStartAndEndAnimation or MoveAnimation
    /// instances held in members typed as AnimationBase.
    /// </summary>
    [KnownType(typeof(LayerStartAndEndAnimation))]
    [KnownType(typeof(MoveAnimation))]
    [DataContract]
    public class AnimationBase : UndoableViewModelBase<AnimationBase>
    {
        /// <summary>
        /// skipTime and playTime are stored unrounded; only the public getters round them to one
        /// decimal.
        /// </summary>
        private double skipTime;
        private double playTime;
        private bool isEnabled;
        private StartConditionEnum startCondition;
        private AnimationBase()
        {
        }

        /// <summary>
        /// playTime is clamped to at least 0.1, so a value of 0 or a negative value becomes 0.1,
        /// while 0.5 is kept as is.
        /// </summary>
        public AnimationBase(StartConditionEnum _StartCondition, double _skipTime, double _PlayTime, bool _IsEnabled)
        {
            startCondition = _StartCondition;
            skipTime = _skipTime;
            playTime = Math.Max(_PlayTime, 0.1);
            isEnabled = true;
        }
        #region 动画数据
        /// <summary>
        /// Each of these list properties reads from MyAnimations. Their setters are empty, so
        /// assignments, including binding write-backs, are dropped. IgnoreDataMember keeps them out
        /// of saved data.
        /// </summary>
        [IgnoreDataMember]
        public List<MyZoom> MyZooms
        {
            get { return MyAnimations.MyZooms; }
            set { }
        }
        [IgnoreDataMember]
        public List<MyZoom> MyOutZooms
        {
            get { return MyAnimations.MyOutZooms; }
            set { }
        }

        [IgnoreDataMember]
        public List<AnimationSpeed> AnimationSpeeds
        {
            get { return MyAnimations.AnimationSpeeds; }
            set { }
        }

        [IgnoreDataMember]
        public List<MyPosition> MovePositions
        {
            get { return MyAnimations.MovePositions; }
            set { }
        }

        [IgnoreDataMember]
        public List<HorizontalItem> HorizontalItems
        {
            get { return MyAnimations.HorizontalItems; }
            set { }
        }

        [IgnoreDataMember]
        public List<VerticalItem> VerticalItems
        {
            get { return MyAnimations.VerticalItems; }
            set { }
        }

        [IgnoreDataMember]
        public List<AnimationSpeedStyle> AnimationSpeedStyles
        {
            get { return MyAnimations.AnimationSpeedStyles; }
            set { }
        }
        [IgnoreDataMember]
        public List<MyDirection> MyDirections
        {
            get { return MyAnimations.MyDirections; }
            set { }
        }
        [IgnoreDataMember]
        public List<MyFade> MyFades
        {
            get { return MyAnimations.MyFades; }
            set { }
        }

        [IgnoreDataMember]
        public List<MyDirection> MyLeaveDirections
        {
            get { return MyAnimations.MyLeaveDirections; }
            set { }
        }
        [IgnoreDataMember]
        public List<MyDistance> MyDistances
        {
            get { return MyAnimations.MyDistances; }
            set { }
        }

        [IgnoreDataMember]
        public List<StartConditionItem> LeaveConditionItems
        {
            get { return MyAnimations.LeaveConditionItems; }
            set { }
        }

        [IgnoreDataMember]
        public List<StartConditionItem> FocusConditionItems
        {
            get { return MyAnimations.FocusConditionItems; }
            set { }
        }
        #endregion
        /// <summary>
        /// 什么是跳过(Skip)的动画，如果在开始时间之前效果需要加载数据且更新新数据区域，但是不显示动画
        /// </summary>
        [DataMember]
        public double SkipTime
        {
            // Math.Round with one digit uses round-half-to-even, so a stored 0.25 reads back as
            // 0.2 and 2.37 as 2.4. Serialization reads through this getter, so saved values are
            // rounded.
            get { return Math.Round(skipTime, 1); }
            set
            {
                skipTime = value;
                RaisePropertyChanged("SkipTime");
            }
        }
        /// <summary>
        /// 页元素动画播放时间
        /// </summary>
        [DataMember]
        public virtual double PlayTime
        {
            // Only the constructor applies the 0.1 minimum; assigning 0 through this setter keeps
            // 0.
            get { return Math.Round(playTime, 1); }
            set
            {
                playTime = value;
                RaisePropertyChanged("PlayTime");
            }
        }

        [DataMember]
        public bool IsEnabled
        {
            get { return isEnabled; }
            set
            {
                isEnabled = value;
                RaisePropertyChanged("IsEnabled");
            }
        }
        /// <summary>
        /// 具体效果什么时候开始：页面开始、页面结束、开始之前、开始之后
        /// </summary>
        [DataMember]
        public StartConditionEnum StartCondition
        {
            get { return startCondition; }
            set
            {
                startCondition = value;
                RaisePropertyChanged("StartCondition");
                // These three names are properties of LayerStartAndEndAnimation that derive from
                // StartCondition. They are raised here so their bindings refresh when the
                // condition changes. The Zoom and Direction presets are not recomputed for the new
                // condition.
                RaisePropertyChanged("IsAfterPageStart");
                RaisePropertyChanged("NotIsAfterPageStart");
                RaisePropertyChanged("NotPageEnd");
            }
        }

        /// <summary>
        /// The base versions are neutral defaults: no style copy, no animation, both points at the
        /// origin, no offset and a play length of 0.
        /// </summary>
        internal virtual void UseStyle(LayerStartAndEndAnimation usingsttyle, bool isResetStopTome)
        {

        }
        internal virtual bool HasAnimation()
        {
            return false;
        }

        /// <summary>
        /// 返回动画过程中的最小点，纠正粘贴到上方或者左方的动画
        /// </summary>
        public virtual Point PointStartAndEnd(double paperwidth, double paperheight, double selfwidth, double selfheight, double selfx, double selfy, out Point nextstartpoint)
        {
            nextstartpoint = new Point();
            return new Point();
        }

        internal virtual void ResetPoint(Point minpoint)
        {
        }

        public virtual double GetPlayTimeLong()
        {
            return 0;
        }
    }

    [DataContract]
    public class LayerStartAndEndAnimation : AnimationBase
    {
        private SpeedStyleEnum speedStyle;
        private double stopTime;
        private ZoomEnum zoomMode;
        private double startHorizontalZoom;
        private double startVerticalZoom;
        private HorizontalAlignment zoomHorizontalAlignment;
        private VerticalAlignment zoomVerticalAlignment;
        private bool zoomCrop;
        private DirectionEnum direction;
        private string startPosition;
        private string endPosition;
        private bool repeartMove;
        private bool goAndBack;
        private bool isAnimationInRepeat;
        private double fadeDeap;
        private HorizontalAlignment hAlign;
        private VerticalAlignment vAlign;
        private FadeEnum fade;
        /// <summary>
        /// The base gets skip time 0 and play time 0.5. Fields are assigned directly, so the Zoom
        /// and Direction presets don't run here. StartPosition "-w,y" is left unused while
        /// direction is None, because PointStartAndEnd ignores positions in that case.
        /// </summary>
        public LayerStartAndEndAnimation(StartConditionEnum FromWhere)
            : base(FromWhere, 0.0, 0.5, false)
        {
            speedStyle = SpeedStyleEnum.Normal;
            direction = DirectionEnum.None;
            fade = FadeEnum.None;
            StartPosition = "-w,y";
            EndPosition = "x,y";
            RepeartMove = false;
            GoAndBack = false;
            startHorizontalZoom = 1;
            startVerticalZoom = 1;
            zoomHorizontalAlignment = HorizontalAlignment.Left;
            zoomVerticalAlignment = VerticalAlignment.Top;
        }
        /// <summary>
        /// 整个动画过程中的播放时间
        /// </summary>
        public override double GetPlayTimeLong()
        {
            // Returns 0 when the condition is ParentEnd. Otherwise it returns PlayTime if any
            // zoom, move or fade is set. For example, only Fade set with PlayTime 0.5 gives 0.5,
            // and nothing set gives 0.
            double playtime = 0;
            if (this.StartCondition == StartConditionEnum.ParentEnd)
            {
                return 0;
            }
            if (Zoom != ZoomEnum.None ||
               direction != DirectionEnum.None ||
               fade != FadeEnum.None)
            {
                playtime = playtime + PlayTime;
            }
            return playtime;
        }

        /// <summary>
        /// 动画执行速度方式
        /// </summary>
        [DataMember]
        public SpeedStyleEnum SpeedStyle
        {
            get { return speedStyle; }
            set
            {
                this.speedStyle = value;
                RaisePropertyChanged("SpeedStyle");
            }
        }
        [IgnoreDataMember]
        public Visibility NotPageEnd
        {
            get
            {
                // Visibility flags for the editor. NotPageEnd hides for ParentEnd;
                // IsAfterPageStart shows only for ParentStart; NotIsAfterPageStart is its inverse.
                return this.StartCondition == StartConditionEnum.ParentEnd ? Visibility.Collapsed : Visibility.Visible;
            }
        }
        [IgnoreDataMember]
        public Visibility IsAfterPageStart
        {
            get { return this.StartCondition != StartConditionEnum.ParentStart ? Visibility.Collapsed : Visibility.Visible; }
        }
        [IgnoreDataMember]
        public Visibility NotIsAfterPageStart
        {
            get { return this.StartCondition == StartConditionEnum.ParentStart ? Visibility.Collapsed : Visibility.Visible; }
        }
        /// <summary>
        /// 停顿时间 0天然停顿，-1一直停顿
        /// </summary>
        [DataMember]
        public virtual double StopTime
        {
            get { return stopTime; }
            set
            {
                stopTime = value;
                RaisePropertyChanged("StopTime");
            }
        }
        /// <summary>
        /// 缩小或者放大类型
        /// </summary>
        [DataMember]
        public ZoomEnum Zoom
        {
            get { return zoomMode; }
            set
            {
                // updateZoomData runs before "Zoom" is raised, so listeners already see the preset
                // scale, alignment and crop. Any value entered by hand for those fields is
                // overwritten by a preset mode.
                zoomMode = value;
                updateZoomData();
                RaisePropertyChanged("ShowDetailZoomOption");
                RaisePropertyChanged("Zoom");
            }
        }
        [IgnoreDataMember]
        public Visibility ShowDetailZoomOption
        {
            // Only ZoomEnum.Customer shows the detail editor. Customer has no preset case, so the
            // values already in place are kept for editing.
            get { return this.zoomMode != ZoomEnum.Customer ? Visibility.Collapsed : Visibility.Visible; }
        }
        /// <summary>
        /// 水平缩小
        /// </summary>
        [DataMember]
        public double StartHorizontalZoom
        {
            get { return startHorizontalZoom; }
            set
            {
                startHorizontalZoom = value;
                RaisePropertyChanged("StartHorizontalZoom");
            }
        }
        /// <summary>
        /// 垂直缩小
        /// </summary>
        [DataMember]
        public double StartVerticalZoom
        {
            get { return startVerticalZoom; }
            set
            {
                startVerticalZoom = value;
                RaisePropertyChanged("StartVerticalZoom");
            }
        }
        /// <summary>
        /// 存放缩小原点位置
        /// </summary>
        [DataMember]
        public HorizontalAlignment ZoomHorizontalAlignment
        {
            get { return zoomHorizontalAlignment; }
            set
            {
                zoomHorizontalAlignment = value;
                RaisePropertyChanged("ZoomHorizontalAlignment");
            }
        }


        [DataMember]
        public VerticalAlignment ZoomVerticalAlignment
        {
            get { return zoomVerticalAlignment; }
            set
            {
                zoomVerticalAlignment = value;
                RaisePropertyChanged("ZoomVerticalAlignment");
            }
        }
        /// <summary>
        /// 是否放大截取
        /// </summary>
        [DataMember]
        public bool ZoomCrop
        {
            get { return zoomCrop; }
            set
            {
                zoomCrop = value;
                RaisePropertyChanged("ZoomCrop");
            }
        }

        /// <summary>
        /// 方向
        /// </summary>
        [DataMember]
        public DirectionEnum Direction
        {
            get { return direction; }
            set
            {
                // updatePositionData rewrites StartPosition and EndPosition, and for ParentStart
                // also RepeartMove and GoAndBack, before listeners are notified.
                direction = value;
                updatePositionData();
                RaisePropertyChanged("Direction");
                RaisePropertyChanged("ShowDetailMoveOption");
            }
        }
        /// <summary>
        /// 根据现有的参数，设置移动方向的开始位置和结束位置
        /// </summary>
        private void updatePositionData()
        {
            // Token meanings come from PointStartAndEnd: x and y are the layer's own position, w
            // and h its size, and W and H the paper size. For ParentStart the layer enters, so for
            // most modes StartPosition is off-screen or offset and EndPosition is "x,y". Left, for
            // example, starts at -w, which puts the layer's right edge at the paper's left edge.
            if (StartCondition == StartConditionEnum.ParentStart)
            {
                switch (direction)
                {
                    case DirectionEnum.None:
                        this.StartPosition = "x,y";
                        this.EndPosition = "x,y";
                        this.RepeartMove = false;
                        this.GoAndBack = false;
                        break;
                    case DirectionEnum.Left:
                        this.StartPosition = "-w,y";
                        this.EndPosition = "x,y";
                        this.RepeartMove = false;
                        this.GoAndBack = false;
                        break;
                    case DirectionEnum.Right:
                        this.StartPosition = "W,y";
                        this.EndPosition = "x,y";
                        this.RepeartMove = false;
                        this.GoAndBack = false;
                        break;
                    case DirectionEnum.Top:
                        this.StartPosition = "x,-h";
                        this.EndPosition = "x,y";
                        this.RepeartMove = false;
                        this.GoAndBack = false;
                        break;
                    case DirectionEnum.Bottom:
                        this.StartPosition = "x,H";
                        this.EndPosition = "x,y";
                        this.RepeartMove = false;
                        this.GoAndBack = false;
                        break;
                    // The pass-through modes cross the whole paper and set RepeartMove so the move
                    // starts over once the end is reached.
                    case DirectionEnum.RightInLeftOut:
                        this.StartPosition = "W,y";
                        this.EndPosition = "-w,y";
                        this.RepeartMove = true;
                        this.GoAndBack = false;
                        break;
                    case DirectionEnum.LeftInRightOut:
                        this.StartPosition = "-w,y";
                        this.EndPosition = "W,y";
                        this.RepeartMove = true;
                        this.GoAndBack = false;
                        break;
                    case DirectionEnum.TopInBottomOut:
                        this.StartPosition = "x,-h";
                        this.EndPosition = "x,H";
                        this.RepeartMove = true;
                        this.GoAndBack = false;
                        break;
                    case DirectionEnum.BottomInTopOut:
                        this.StartPosition = "x,H";
                        this.EndPosition = "x,-h";
                        this.RepeartMove = true;
                        this.GoAndBack = false;
                        break;
                    // Bouncing modes span the paper. With paper width 800 and layer width 100,
                    // RightHorce runs from 700 to 0 with GoAndBack set.
                    case DirectionEnum.RightHorce:
                        this.StartPosition = "W-w,y";
                        this.EndPosition = "0,y";
                        this.RepeartMove = true;
                        this.GoAndBack = true;
                        break;
                    case DirectionEnum.TopHorce:
                        this.StartPosition = "x,H-h";
                        this.EndPosition = "x,0";
                        this.RepeartMove = true;
                        this.GoAndBack = true;
                        break;
                    // Small-offset modes slide in from a fixed distance. Left20px starts 20 units
                    // to the left of the layer's own x.
                    case DirectionEnum.Left20px:
                        this.StartPosition = "x-20,y";
                        this.EndPosition = "x,y";
                        this.RepeartMove = false;
                        this.GoAndBack = false;
                        break;
                    case DirectionEnum.Right50px:
                        this.StartPosition = "x+50,y";
                        this.EndPosition = "x,y";
                        this.RepeartMove = false;
                        this.GoAndBack = false;
                        break;
                    case DirectionEnum.Top10px:
                        this.StartPosition = "x,y-10";
                        this.EndPosition = "x,y";
                        this.RepeartMove = false;
                        this.GoAndBack = false;
                        break;
                    case DirectionEnum.Bottom100px:
                        this.StartPosition = "x,y+100";
                        this.EndPosition = "x,y";
                        this.RepeartMove = false;
                        this.GoAndBack = false;
                        break;
                    default:
                        break;
                }
            }
            else
            {
                // For other conditions the layer leaves. StartPosition is its own spot and only
                // EndPosition moves away, and RepeartMove and GoAndBack are left as they were.
                // Pass-through, bounce and Customer modes fall to default, so both positions keep
                // their previous values.
                switch (direction)
                {
                    case DirectionEnum.None:
                        this.StartPosition = "x,y";
                        this.EndPosition = "x,y";
                        break;
                    case DirectionEnum.Left:
                        this.EndPosition = "-w,y";
                        StartPosition = "x,y";
                        break;
                    case DirectionEnum.Right:
                        this.EndPosition = "W,y";
                        StartPosition = "x,y";
                        break;
                    case DirectionEnum.Top:
                        this.EndPosition = "x,-h";
                        StartPosition = "x,y";
                        break;
                    case DirectionEnum.Bottom:
                        this.EndPosition = "x,H";
                        StartPosition = "x,y";
                        break;
                    case DirectionEnum.Left20px:
                        this.EndPosition = "x-20,y";
                        StartPosition = "x,y";
                        break;
                    case DirectionEnum.Right50px:
                        this.EndPosition = "x+50,y";
                        StartPosition = "x,y";
                        break;
                    case DirectionEnum.Top10px:
                        this.EndPosition = "x,y-10";
                        StartPosition = "x,y";
                        break;
                    case DirectionEnum.Bottom100px:
                        this.EndPosition = "x,y+100";
                        StartPosition = "x,y";
                        break;
                    default:
                        break;
                }
            }
        }
        /// <summary>
        /// 根据放大缩小属性，取得设大倍数，方向，位置等，并更新数值
        /// </summary>
        private void updateZoomData()
        {
            // For ParentStart these are starting scales and origins. ZoomFromSmallCenter, for
            // example, starts at 0.2 of full size around the centre, and ZoomFromBig starts at
            // four times full size from the top-left. Customer and the leaving-only modes fall to
            // default and keep the current values.
            if (StartCondition == StartConditionEnum.ParentStart)
            {
                switch (Zoom)
                {
                    case ZoomEnum.None:
                        StartHorizontalZoom = 1;
                        StartVerticalZoom = 1;
                        ZoomHorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                        ZoomVerticalAlignment = System.Windows.VerticalAlignment.Top;
                        ZoomCrop = false;
                        break;
                    case ZoomEnum.VeryBig:
                        StartHorizontalZoom = 10;
                        StartVerticalZoom = 10;
                        ZoomHorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                        this.zoomVerticalAlignment = System.Windows.VerticalAlignment.Top;
                        ZoomCrop = false;
                        break;
                    case ZoomEnum.ZoomFromBig:
                        StartHorizontalZoom = 4;
                        StartVerticalZoom = 4;
                        ZoomHorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                        ZoomVerticalAlignment = System.Windows.VerticalAlignment.Top;
                        ZoomCrop = true;
                        break;
                    case ZoomEnum.ZoomFromSmallCenter:
                        StartHorizontalZoom = 0.2;
                        StartVerticalZoom = 0.2;
                        ZoomHorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                        ZoomVerticalAlignment = System.Windows.VerticalAlignment.Center;
                        ZoomCrop = true;
                        break;
                    case ZoomEnum.ZoomFromSmall:
                        StartHorizontalZoom = 0.2;
                        StartVerticalZoom = 0.2;
                        ZoomHorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                        ZoomVerticalAlignment = System.Windows.VerticalAlignment.Top;
                        ZoomCrop = true;
                        break;
                    case ZoomEnum.ZoomLeftTop:
                        StartHorizontalZoom = 1.2;
                        StartVerticalZoom = 1.2;
                        ZoomHorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                        ZoomVerticalAlignment = System.Windows.VerticalAlignment.Top;
                        ZoomCrop = true;
                        break;
                    case ZoomEnum.ZoomCenter:
                        StartHorizontalZoom = 1.2;
                        StartVerticalZoom = 1.2;
                        ZoomHorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                        ZoomVerticalAlignment = System.Windows.VerticalAlignment.Center;
                        ZoomCrop = true;
                        break;
                    case ZoomEnum.ZoomRightTop:
                        StartHorizontalZoom = 1.2;
                        StartVerticalZoom = 1.2;
                        ZoomHorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                        ZoomVerticalAlignment = System.Windows.VerticalAlignment.Top;
                        ZoomCrop = true;
                        break;
                    case ZoomEnum.ZoomRightBottom:
                        StartHorizontalZoom = 1.2;
                        StartVerticalZoom = 1.2;
                        ZoomHorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                        ZoomVerticalAlignment = System.Windows.VerticalAlignment.Bottom;
                        ZoomCrop = true;
                        break;
                    case ZoomEnum.ZoomLeftBottom:
                        StartHorizontalZoom = 1.2;
                        StartVerticalZoom = 1.2;
                        ZoomHorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                        ZoomVerticalAlignment = System.Windows.VerticalAlignment.Bottom;
                        ZoomCrop = true;
                        break;
                    default:
                        break;
                }
            }
            else
            {
                // Only None, ZoomToSmallCenter, ZoomToSmall and ZoomLeftTop have leaving presets.
                // Other modes keep the previous values.
                switch (Zoom)
                {
                    case ZoomEnum.None:
                        StartHorizontalZoom = 1;
                        StartVerticalZoom = 1;
                        ZoomHorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                        ZoomVerticalAlignment = System.Windows.VerticalAlignment.Top;
                        ZoomCrop = false;
                        break;
                    case ZoomEnum.ZoomToSmallCenter:
                        StartHorizontalZoom = 0.2;
                        StartVerticalZoom = 0.2;
                        ZoomHorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                        zoomVerticalAlignment = System.Windows.VerticalAlignment.Center;
                        ZoomCrop = false;
                        break;
                    case ZoomEnum.ZoomToSmall:
                        StartHorizontalZoom = 0.2;
                        StartVerticalZoom = 0.2;
                        ZoomHorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                        ZoomVerticalAlignment = System.Windows.VerticalAlignment.Top;
                        ZoomCrop = true;
                        break;
                    case ZoomEnum.ZoomLeftTop:
                        StartHorizontalZoom = 1.2;
                        StartVerticalZoom = 1.2;
                        ZoomHorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                        ZoomVerticalAlignment = System.Windows.VerticalAlignment.Center;
                        ZoomCrop = true;
                        break;
                    default:
                        break;
                }
            }
        }
        /// <summary>
        /// Resolves StartPosition and EndPosition into numbers. It returns their top-left extent
        /// and passes the end point out through nextstartpoint. The numbers are written back into
        /// the properties, so the tokens are consumed on the first call, and later calls with other
        /// sizes reuse the stored numbers.
        /// </summary>
        public override System.Windows.Point PointStartAndEnd(double paperwidth, double paperheight, double selfwidth, double selfheight, double selfx, double selfy, out System.Windows.Point nextstartpoint)
        {
            if (this.direction != DirectionEnum.None)
            {
                // Each token letter is replaced by an invariant-culture number. With position
                // (30,40), size 100x50 and paper 800x600, "-w,y" becomes "-100,40" and "W-w,y"
                // becomes "800-100,40".
                string startstring = this.StartPosition.Replace("x", selfx.ToString(CultureInfo.InvariantCulture)).Replace("X", selfx.ToString(CultureInfo.InvariantCulture)).Replace("Y", selfy.ToString(CultureInfo.InvariantCulture)).Replace("y", selfy.ToString(CultureInfo.InvariantCulture)).Replace("W", paperwidth.ToString(CultureInfo.InvariantCulture)).Replace("w", selfwidth.ToString(CultureInfo.InvariantCulture)).Replace("H", paperheight.ToString(CultureInfo.InvariantCulture)).Replace("h", selfheight.ToString(CultureInfo.InvariantCulture));
                string[] startstirngsplit = startstring.Split(',');
                double startx = 0;
                double starty = 0;
                Point start = new System.Windows.Point();
                string endstring = this.EndPosition.Replace("x", selfx.ToString(CultureInfo.InvariantCulture)).Replace("X", selfx.ToString(CultureInfo.InvariantCulture)).Replace("Y", selfy.ToString(CultureInfo.InvariantCulture)).Replace("y", selfy.ToString(CultureInfo.InvariantCulture)).Replace("W", paperwidth.ToString(CultureInfo.InvariantCulture)).Replace("w", selfwidth.ToString(CultureInfo.InvariantCulture)).Replace("H", paperheight.ToString(CultureInfo.InvariantCulture)).Replace("h", selfheight.ToString(CultureInfo.InvariantCulture));
                string[] endstirngsplit = endstring.Split(',');
                double endx = 0;
                double endy = 0;
                Point end = new System.Windows.Point();
                // Fast path for plain numbers such as "-100"; NumberStyles.Float accepts the
                // leading sign. A value such as "800-100" fails here and goes to the fallback.
                if (double.TryParse(startstirngsplit[0], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out startx) && double.TryParse(startstirngsplit[1], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out starty) && double.TryParse(endstirngsplit[0], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out endx) && double.TryParse(endstirngsplit[1], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out endy))
                {
                    start = new Point(startx, starty);
                    end = new Point(endx, endy);
                }
                else
                {
                    // Text that is not a plain number, such as "800-100" or the offset forms built
                    // by ResetPoint, is converted by FormulaDeal.ExpressionToDouble one coordinate
                    // at a time.
                    mymathhelper.FormulaDeal fd = new mymathhelper.FormulaDeal();
                    start = new System.Windows.Point(fd.ExpressionToDouble(startstirngsplit[0]), fd.ExpressionToDouble(startstirngsplit[1]));
                    end = new System.Windows.Point(fd.ExpressionToDouble(endstirngsplit[0]), fd.ExpressionToDouble(endstirngsplit[1]));
                }
                this.StartPosition = start.X.ToString(CultureInfo.InvariantCulture) + "," + start.Y.ToString(CultureInfo.InvariantCulture);
                this.EndPosition = end.X.ToString(CultureInfo.InvariantCulture) + "," + end.Y.ToString(CultureInfo.InvariantCulture);
                nextstartpoint = end;
                // Continuing the example, start (-100,40) and end (30,40) give the corner
                // (-100,40), and nextstartpoint is (30,40).
                return new System.Windows.Point(Math.Min(start.X, end.X), Math.Min(start.Y, end.Y));

            }
            else
            {

                // With no move, both results are the layer's own position, and the position
                // strings are left untouched.
                nextstartpoint = new System.Windows.Point(selfx, selfy);
                return new System.Windows.Point(selfx, selfy);
            }

        }
        /// <summary>
        /// 动画开始所在的位置
        /// </summary>
        [DataMember]
        public string StartPosition
        {
            get { return startPosition; }
            set
            {
                startPosition = value;
                RaisePropertyChanged("StartPosition");
            }
        }
        /// <summary>
        /// 动画结束所在的位置
        /// </summary>
        [DataMember]
        public string EndPosition
        {
            get { return endPosition; }
            set
            {
                endPosition = value;
                RaisePropertyChanged("EndPosition");
            }
        }
        /// <summary>
        /// 重复动画，到一定位置之后，重新回到最初的位置
        /// </summary>
        [DataMember]
        public bool RepeartMove
        {
            get { return repeartMove; }
            set
            {
                repeartMove = value;
                RaisePropertyChanged("RepeartMove");
            }
        }


        /// <summary>
        /// 来回 ：水平来回，垂直来回的动画
        /// </summary>
        [DataMember]
        public bool GoAndBack
        {
            get { return goAndBack; }
            set
            {
                goAndBack = value;
                RaisePropertyChanged("GoAndBack");
            }
        }
        [IgnoreDataMember]
        public Visibility ShowDetailMoveOption
        {
            // The move detail editor is shown only for DirectionEnum.Customer. Customer has no
            // preset case, so the positions already set are kept.
            get { return this.direction != DirectionEnum.Customer ? Visibility.Collapsed : Visibility.Visible; }

        }

        /// <summary>
        /// 动画是否重复显示
        /// </summary>
        [DataMember]
        public bool IsAnimationInRepeat
        {
            get { return isAnimationInRepeat; }
            set
            {
                isAnimationInRepeat = value;
                RaisePropertyChanged("IsAnimationInRepeat");
            }
        }
        /// <summary>
        /// 渐隐渐现效果透明度
        /// </summary>
        [DataMember]
        public double FadeDeap
        {
            get { return fadeDeap; }
            set
            {
                fadeDeap = value;
                RaisePropertyChanged("FadeDeap");
            }
        }

        [DataMember]
        public HorizontalAlignment Halign
        {
            get { return hAlign; }
            set
            {
                hAlign = value;
                RaisePropertyChanged("Halign");
            }
        }

        [DataMember]
        public VerticalAlignment Valign
        {
            get { return vAlign; }
            set
            {
                vAlign = value;
                RaisePropertyChanged("Valign");
            }
        }

        [DataMember]
        public FadeEnum Fade
        {
            get { return fade; }
            set
            {
                fade = value;
                RaisePropertyChanged("Fade");
            }
        }


        /// <summary>
        /// Effects are copied through their setters, so the presets are computed for this
        /// instance's own StartCondition. GoAndBack is copied after Direction because the Direction
        /// preset may overwrite it. Halign and Valign are set to Center through their backing
        /// fields. StopTime is not copied, and the positions come from the Direction preset.
        /// </summary>
        internal override void UseStyle(LayerStartAndEndAnimation usingsttyle, bool isResetStopTome)
        {
            base.UseStyle(usingsttyle, isResetStopTome);
            this.Zoom = usingsttyle.Zoom;
            this.Direction = usingsttyle.Direction;
            this.Fade = usingsttyle.Fade;
            this.hAlign = System.Windows.HorizontalAlignment.Center;
            this.vAlign = System.Windows.VerticalAlignment.Center;

            this.GoAndBack = usingsttyle.goAndBack;

            this.SpeedStyle = usingsttyle.SpeedStyle;
            this.Zoom = usingsttyle.Zoom;

            this.IsAnimationInRepeat = usingsttyle.IsAnimationInRepeat;
            this.FadeDeap = usingsttyle.FadeDeap;
            this.PlayTime = usingsttyle.PlayTime;

        }

        #region internal_virtual

        /// <summary>
        /// Uses the same test as GetPlayTimeLong: some zoom, move or fade is set and the condition
        /// is not ParentEnd.
        /// </summary>
        internal override bool HasAnimation()
        {
            return (this.zoomMode != ZoomEnum.None ||
                this.direction != DirectionEnum.None ||
                this.fade != FadeEnum.None ||
                base.HasAnimation()) &&
                StartCondition != StartConditionEnum.ParentEnd;

        }
        /// <summary>
        /// Wraps each coordinate pair as "-minX+x,y+-minY", which shifts the pair by minus minpoint
        /// once it is evaluated. "-100,40" with minpoint (-100,40) becomes "100+-100,40+-40". Its
        /// parts are no longer plain numbers, so PointStartAndEnd will resolve them through
        /// FormulaDeal to (0,0).
        /// </summary>
        internal override void ResetPoint(System.Windows.Point minpoint)
        {
            if (this.direction != DirectionEnum.None)
            {
                StartPosition = (-minpoint.X).ToString(CultureInfo.InvariantCulture) + "+" + StartPosition + "+" + (-minpoint.Y).ToString(CultureInfo.InvariantCulture);
                EndPosition = (-minpoint.X).ToString(CultureInfo.InvariantCulture) + "+" + EndPosition + "+" + (-minpoint.Y).ToString(CultureInfo.InvariantCulture);
            }
        }
        #endregion
    }
}
