/*
 * Builds the fixed option lists that the animation settings choose from: move positions,
 * alignments, speed curves, durations, text speed factors, repeat frequencies, preset start and
 * end styles, exit and focus effects, motion directions, fade kinds, distances, zoom kinds and
 * leave conditions. Each public property lazily calls the private init method when its backing
 * field is still null. init fills all eighteen fields in one pass, so whichever property is read
 * first builds every list. Later reads, on any property, return the same list instances. All
 * callers therefore share the lists, and changing the contents of one is seen through every
 * property.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ValriLia.Model.Animation;
using FirstLook.ServiceModel.DomainServices.Client.Security;
using System.Windows.Media.Animation;

namespace ValriLia
{
    public static class MyAnimations
    {
        /// <summary>
        /// Filled by init with ten exit effects.
        /// </summary>
        private static List<MyOutAnimation> animationOuts;
        /// <summary>
        /// Filled by init with a single entry paired with AnimationFocusEnum.None.
        /// </summary>
        private static List<MyFocusAnimation> animationFocuss;
        /// <summary>
        /// Whole-animation durations, also used as the choices behind the AnimationSpeeds property.
        /// </summary>
        private static List<AnimationSpeed> animationSpeeds;
        /// <summary>
        /// Speed factors used only for text, kept apart from animationSpeeds so the two lists can
        /// show different labels for similar values.
        /// </summary>
        private static List<AnimationSpeed> setptsSpeeds;
        private static List<AnimationFrequency> animationFrequencys;
        private static List<MyDirection> myDirections;
        private static List<MyFade> myFades;
        private static List<MyDistance> myDistances;
        /// <summary>
        /// Zoom choices for entering; myoutZooms holds the ones for leaving, and the two lists
        /// share some enum values.
        /// </summary>
        private static List<MyZoom> myinZooms;
        private static List<MyZoom> myoutZooms;
        private static List<HorizontalItem> horizontalItems;
        private static List<VerticalItem> verticalItems;
        private static List<AnimationSpeedStyle> animationSpeedStyles;
        /// <summary>
        /// The three conditions that can trigger a leave, exposed by LeaveConditionItems.
        /// </summary>
        private static List<StartConditionItem> leaveConditionItems;
        private static List<StartConditionItem> focusConditionItems;
        /// <summary>
        /// Ready-made start presets, each pairing an id and a label with a complete
        /// LayerStartAndEndAnimation setting; endAnimationStyles does the same for endings.
        /// </summary>
        private static List<MyAnimationStyle> startAnimationStyles;
        private static List<MyAnimationStyle> endAnimationStyles;
        private static List<MyAnimationStyle> moveAnimationStyles;
        private static List<MyAnimationStyle> showPICAnimationStyles;
        /// <summary>
        /// Relative or absolute position expressions, each paired with a label.
        /// </summary>
        private static List<MyPosition> movePositions;

        /// <summary>
        /// The null check covers only movePositions, but init assigns every field, so this read
        /// also makes all the other properties ready.
        /// </summary>
        public static List<MyPosition> MovePositions
        {
            get
            {
                if (movePositions == null)
                {
                    // init replaces all eighteen fields. Calling it again would swap in new list
                    // objects, so callers holding the old lists would no longer see the shared
                    // ones.
                    init();
                }
                return MyAnimations.movePositions;
            }
            set { }
        }

        public static List<HorizontalItem> HorizontalItems
        {
            get
            {
                if (horizontalItems == null)
                {
                    init();
                }
                return MyAnimations.horizontalItems;
            }
            set { }
        }

        public static List<VerticalItem> VerticalItems
        {
            get
            {
                if (verticalItems == null)
                {
                    init();
                }
                return MyAnimations.verticalItems;
            }
            set { }
        }

        public static List<AnimationSpeedStyle> AnimationSpeedStyles
        {
            get
            {
                if (animationSpeedStyles == null)
                {
                    init();
                }
                return MyAnimations.animationSpeedStyles;
            }
            set { }
        }

        /// <summary>
        /// Reached through the class name rather than the bare field. It reads the same static
        /// field as the other getters.
        /// </summary>
        public static List<MyAnimationStyle> StartAnimationStyles
        {
            get
            {
                if (MyAnimations.startAnimationStyles == null)
                {
                    init();
                }
                return MyAnimations.startAnimationStyles;
            }
            set { }
        }

        /// <summary>
        /// Ids in this list are unique, but they do not follow the order of the list, so look
        /// entries up by id rather than by position.
        /// </summary>
        public static List<MyAnimationStyle> EndAnimationStyles
        {
            get
            {
                if (MyAnimations.endAnimationStyles == null)
                {
                    init();
                }
                return MyAnimations.endAnimationStyles;
            }
            set { }
        }

        public static List<AnimationFrequency> AnimationFrequencys
        {
            get
            {
                if (animationFrequencys == null)
                {
                    init();
                }
                return MyAnimations.animationFrequencys;
            }
            set { }
        }

        public static List<StartConditionItem> LeaveConditionItems
        {
            get
            {
                if (leaveConditionItems == null)
                {
                    init();
                }
                return MyAnimations.leaveConditionItems;
            }
            set { }
        }

        public static List<StartConditionItem> FocusConditionItems
        {
            get
            {
                if (focusConditionItems == null)
                {
                    init();
                }
                return MyAnimations.focusConditionItems;
            }
            set { }
        }

        /// <summary>
        /// Returns the list of durations that ends with the 15 entry, the same PlayTime used by the
        /// "3" start preset.
        /// </summary>
        public static List<AnimationSpeed> AnimationSpeeds
        {
            get
            {
                if (animationSpeeds == null)
                {
                    init();
                }
                return MyAnimations.animationSpeeds;
            }
            set { }
        }

        /// <summary>
        /// Returns the text speed factors built in init. They are separate from the AnimationSpeeds
        /// durations.
        /// </summary>
        public static List<AnimationSpeed> SetptsSpeeds
        {
            get
            {
                if (setptsSpeeds == null)
                {
                    init();
                }
                return MyAnimations.setptsSpeeds;
            }
            set { }
        }

        /// <summary>
        /// After init, this returns a list that holds exactly one entry.
        /// </summary>
        public static List<MyFocusAnimation> AnimationFocuss
        {
            get
            {
                if (animationFocuss == null)
                {
                    init();
                }
                return MyAnimations.animationFocuss;
            }
            set { }
        }

        /// <summary>
        /// Returns every direction, including the marquee and pass-through kinds that
        /// MyLeaveDirections leaves out.
        /// </summary>
        public static List<MyDirection> MyDirections
        {
            get
            {
                if (myDirections == null)
                {
                    init();
                }
                return MyAnimations.myDirections;
            }
            set { }
        }

        public static List<MyFade> MyFades
        {
            get
            {
                if (myFades == null)
                {
                    init();
                }
                return MyAnimations.myFades;
            }
            set { }
        }

        /// <summary>
        /// Declared here, but no code in this class reads or assigns it.
        /// </summary>
        private static Func<MyDirection, bool> alf;
        /// <summary>
        /// Unlike the other properties, this builds a new filtered list through ToList on every
        /// read. Changes made to the result therefore do not reach myDirections, and each read pays
        /// for the filter again.
        /// </summary>
        public static List<MyDirection> MyLeaveDirections
        {
            get
            {
                if (myDirections == null)
                {
                    init();
                }
                // Leaves out the marquee kinds and the in-then-out kinds, which run across the
                // element instead of ending at a rest point. Only six of the eight excluded values
                // occur in myDirections, because LeftHorce and BottomHorce are never added. The 16
                // directions therefore filter down to 10: None, Left, Right, Top, Bottom,
                // Left20px, Top10px, Right50px, Bottom100px and Customer.
                return MyAnimations.myDirections.Where(p => p.Direction != DirectionEnum.BottomHorce
                    && p.Direction != DirectionEnum.TopHorce
                    && p.Direction != DirectionEnum.LeftHorce
                    && p.Direction != DirectionEnum.RightHorce
                    && p.Direction != DirectionEnum.LeftInRightOut
                    && p.Direction != DirectionEnum.RightInLeftOut
                    && p.Direction != DirectionEnum.TopInBottomOut
                    && p.Direction != DirectionEnum.BottomInTopOut).ToList();
            }
            set { }
        }

        public static List<MyDistance> MyDistances
        {
            get
            {
                if (myDistances == null)
                {
                    init();
                }
                return MyAnimations.myDistances;
            }
            set { }
        }

        /// <summary>
        /// The property named MyZooms returns the entering zooms (myinZooms). MyOutZooms holds the
        /// leaving zooms.
        /// </summary>
        public static List<MyZoom> MyZooms
        {
            get
            {
                if (myinZooms == null)
                {
                    init();
                }
                return MyAnimations.myinZooms;
            }
            set { }
        }

        public static List<MyZoom> MyOutZooms
        {
            get
            {
                if (myoutZooms == null)
                {
                    init();
                }
                return MyAnimations.myoutZooms;
            }
            set { }
        }

        /// <summary>
        /// Runs unconditionally and rebuilds every list from scratch. The order in which entries
        /// are added is the order the lists expose.
        /// </summary>
        private static void init()
        {
            //移动位置数据

            movePositions = new List<MyPosition>();
            // Expressions use the tokens x, y, w, h, W and H. The first four entries shift x or y
            // by 50, and the fifth and sixth move both coordinates at once.
            movePositions.Add(new MyPosition("x-50,y", "左移50"));
            movePositions.Add(new MyPosition("x+50,y", "右移50"));
            movePositions.Add(new MyPosition("x,y-50", "上移50"));
            movePositions.Add(new MyPosition("x,y+50", "下移50"));
            movePositions.Add(new MyPosition("x-50,y-50", "左上移50"));
            movePositions.Add(new MyPosition("x+50,y+50", "右下移50"));
            // "0,0" is a fixed point rather than an offset from x and y. The next entry,
            // "W-w,H-h", is also absolute, combining the larger and smaller width and height
            // tokens.
            movePositions.Add(new MyPosition("0,0", "到左上边界"));
            movePositions.Add(new MyPosition("W-w,H-h", "到右下边界"));
            // This offset equals the w and h sizes rather than a fixed 50, so how far it moves
            // depends on those sizes.
            movePositions.Add(new MyPosition("x+w,y+h", "右下移一位"));

            //横向对齐方式
            horizontalItems = new List<HorizontalItem>();
            horizontalItems.Add(new HorizontalItem(HorizontalAlignment.Left, "左"));
            horizontalItems.Add(new HorizontalItem(HorizontalAlignment.Center, "中"));
            horizontalItems.Add(new HorizontalItem(HorizontalAlignment.Right, "右"));

            //纵向对齐方式
            verticalItems = new List<VerticalItem>();
            verticalItems.Add(new VerticalItem(VerticalAlignment.Top, "上"));
            verticalItems.Add(new VerticalItem(VerticalAlignment.Center, "中"));
            verticalItems.Add(new VerticalItem(VerticalAlignment.Bottom, "下"));

            //速度对应的样式
            animationSpeedStyles = new List<AnimationSpeedStyle>();
            // Each entry maps a SpeedStyleEnum value to a label. The list order is Normal, the two
            // one-way curves, then the two three-part curves.
            animationSpeedStyles.Add(new AnimationSpeedStyle(SpeedStyleEnum.Normal, "匀速"));
            animationSpeedStyles.Add(new AnimationSpeedStyle(SpeedStyleEnum.FastToSlow, "匀减速"));
            animationSpeedStyles.Add(new AnimationSpeedStyle(SpeedStyleEnum.SlowToFast, "匀加速"));
            animationSpeedStyles.Add(new AnimationSpeedStyle(SpeedStyleEnum.FastToSlowToFast, "快慢快"));
            animationSpeedStyles.Add(new AnimationSpeedStyle(SpeedStyleEnum.SlowToFastToSlow, "慢快慢"));

            // Values rise from 0.1 to 15, in the units given by the labels. The jump from 1 to 15
            // matches the long PlayTime of the "3" start preset.
            animationSpeeds = new List<AnimationSpeed>();
            animationSpeeds.Add(new AnimationSpeed(0.1, "最快"));
            animationSpeeds.Add(new AnimationSpeed(0.2, "0.2秒非常快"));
            animationSpeeds.Add(new AnimationSpeed(0.5, "0.5秒"));
            animationSpeeds.Add(new AnimationSpeed(1, "秒进"));
            animationSpeeds.Add(new AnimationSpeed(15, "15秒公告"));

            //文字特有变速参数
            setptsSpeeds = new List<AnimationSpeed>();
            // These numbers are the reciprocals of the multipliers written in the labels. For
            // example, 0.5 goes with 2x, 0.83 is about 1/1.2, and 2 goes with 0.5x. Values below 1
            // therefore make the text faster and values above 1 make it slower.
            setptsSpeeds.Add(new AnimationSpeed(0.5, "2倍快速"));
            setptsSpeeds.Add(new AnimationSpeed(0.83, "1.2倍"));
            setptsSpeeds.Add(new AnimationSpeed(0.9, "1.1倍"));
            setptsSpeeds.Add(new AnimationSpeed(1.1, "0.9倍"));
            setptsSpeeds.Add(new AnimationSpeed(1.25, "0.8倍"));
            setptsSpeeds.Add(new AnimationSpeed(2, "0.5倍慢速"));


            animationFrequencys = new List<AnimationFrequency>();
            // A larger value means less frequent according to the labels: 0 for continuous, then
            // 2, 5, 10 and 20 for rarer repeats.
            animationFrequencys.Add(new AnimationFrequency(0, "不间断"));
            animationFrequencys.Add(new AnimationFrequency(2, "较频繁"));
            animationFrequencys.Add(new AnimationFrequency(5, "经常"));
            animationFrequencys.Add(new AnimationFrequency(10, "较少"));
            animationFrequencys.Add(new AnimationFrequency(20, "极少"));

            startAnimationStyles = new List<MyAnimationStyle>();
            // Every preset has its own new LayerStartAndEndAnimation with
            // StartConditionEnum.ParentStart. Presets do not share one instance, so changing the
            // settings of one does not touch another.
            startAnimationStyles.Add(new MyAnimationStyle("0", "无动画"
                , new LayerStartAndEndAnimation(StartConditionEnum.ParentStart) { PlayTime = 0.5, Fade = FadeEnum.None, FadeDeap = 0, Zoom = ZoomEnum.None, Direction = DirectionEnum.None, IsAnimationInRepeat = false, GoAndBack = false, SpeedStyle = SpeedStyleEnum.Normal }));
            startAnimationStyles.Add(new MyAnimationStyle("1", "淡入"
                , new LayerStartAndEndAnimation(StartConditionEnum.ParentStart) { PlayTime = 0.5, Fade = FadeEnum.Normal, FadeDeap = 0.5, Zoom = ZoomEnum.None, Direction = DirectionEnum.None, IsAnimationInRepeat = false, GoAndBack = false, SpeedStyle = SpeedStyleEnum.Normal }));
            // The id "in7" appears in both the start and end lists, so an id is only unique within
            // its own list.
            startAnimationStyles.Add(new MyAnimationStyle("in7", "左飞入"
                , new LayerStartAndEndAnimation(StartConditionEnum.ParentStart) { PlayTime = 0.4, Fade = FadeEnum.None, FadeDeap = 0, Zoom = ZoomEnum.None, Direction = DirectionEnum.Left, IsAnimationInRepeat = false, GoAndBack = false, SpeedStyle = SpeedStyleEnum.Normal }));
            // A horizontal marquee with IsAnimationInRepeat set to true and a 10 second PlayTime,
            // so it keeps cycling rather than playing once.
            startAnimationStyles.Add(new MyAnimationStyle("2", "走马灯"
                , new LayerStartAndEndAnimation(StartConditionEnum.ParentStart) { PlayTime = 10, Fade = FadeEnum.None, FadeDeap = 0, Zoom = ZoomEnum.None, Direction = DirectionEnum.RightHorce, IsAnimationInRepeat = true, GoAndBack = false, SpeedStyle = SpeedStyleEnum.Normal }));
            // Uses RightInLeftOut with repeat on and a PlayTime of 15. MyLeaveDirections filters
            // both this direction and RightHorce out.
            startAnimationStyles.Add(new MyAnimationStyle("3", "公告"
                , new LayerStartAndEndAnimation(StartConditionEnum.ParentStart) { PlayTime = 15, Fade = FadeEnum.None, FadeDeap = 0, Zoom = ZoomEnum.None, Direction = DirectionEnum.RightInLeftOut, IsAnimationInRepeat = true, GoAndBack = false, SpeedStyle = SpeedStyleEnum.Normal }));

            // The first two end presets mirror the first two start presets field for field, using
            // the same ids "0" and "1".
            endAnimationStyles = new List<MyAnimationStyle>();
            endAnimationStyles.Add(new MyAnimationStyle("0", "无动画"
                , new LayerStartAndEndAnimation(StartConditionEnum.ParentStart) { PlayTime = 0.5, Fade = FadeEnum.None, FadeDeap = 0, Zoom = ZoomEnum.None, Direction = DirectionEnum.None, IsAnimationInRepeat = false, GoAndBack = false, SpeedStyle = SpeedStyleEnum.Normal }));
            endAnimationStyles.Add(new MyAnimationStyle("1", "淡出"
                , new LayerStartAndEndAnimation(StartConditionEnum.ParentStart) { PlayTime = 0.5, Fade = FadeEnum.Normal, FadeDeap = 0.5, Zoom = ZoomEnum.None, Direction = DirectionEnum.None, IsAnimationInRepeat = false, GoAndBack = false, SpeedStyle = SpeedStyleEnum.Normal }));
            // Combines a normal fade with the short Left20px offset, so the element moves a small
            // fixed distance while fading.
            endAnimationStyles.Add(new MyAnimationStyle("3", "左淡出"
                , new LayerStartAndEndAnimation(StartConditionEnum.ParentStart) { PlayTime = 0.5, Fade = FadeEnum.Normal, FadeDeap = 0.5, Zoom = ZoomEnum.None, Direction = DirectionEnum.Left20px, IsAnimationInRepeat = false, GoAndBack = false, SpeedStyle = SpeedStyleEnum.Normal }));
            // Id "2" comes after id "3" here, which is reversed from the order of ids in the start
            // list.
            endAnimationStyles.Add(new MyAnimationStyle("2", "右淡出"
                , new LayerStartAndEndAnimation(StartConditionEnum.ParentStart) { PlayTime = 0.5, Fade = FadeEnum.Normal, FadeDeap = 0.5, Zoom = ZoomEnum.None, Direction = DirectionEnum.Right50px, IsAnimationInRepeat = false, GoAndBack = false, SpeedStyle = SpeedStyleEnum.Normal }));
            // Uses a full Right move with SpeedStyleEnum.SlowToFast. It is the only preset in
            // either list whose speed curve is not Normal.
            endAnimationStyles.Add(new MyAnimationStyle("in7", "右飞出"
                , new LayerStartAndEndAnimation(StartConditionEnum.ParentStart) { PlayTime = 0.5, Fade = FadeEnum.None, FadeDeap = 0.5, Zoom = ZoomEnum.None, Direction = DirectionEnum.Right, IsAnimationInRepeat = false, GoAndBack = false, SpeedStyle = SpeedStyleEnum.SlowToFast }));

            // Ten effects: None, four directional fade-outs, and four directional fly-outs.
            animationOuts = new List<MyOutAnimation>();
            animationOuts.Add(new MyOutAnimation(AnimationOutEnum.None, "无"));
            animationOuts.Add(new MyOutAnimation(AnimationOutEnum.FadeOut, "淡出"));
            animationOuts.Add(new MyOutAnimation(AnimationOutEnum.LeftFadeOut, "左淡出"));
            animationOuts.Add(new MyOutAnimation(AnimationOutEnum.RightFadeOut, "右淡出"));
            animationOuts.Add(new MyOutAnimation(AnimationOutEnum.TopFadeOut, "上淡出"));
            animationOuts.Add(new MyOutAnimation(AnimationOutEnum.BottomFadeOut, "下淡出"));
            animationOuts.Add(new MyOutAnimation(AnimationOutEnum.LeftOut, "左飞出"));
            animationOuts.Add(new MyOutAnimation(AnimationOutEnum.RightOut, "右飞出"));
            animationOuts.Add(new MyOutAnimation(AnimationOutEnum.TopOut, "上飞出"));
            animationOuts.Add(new MyOutAnimation(AnimationOutEnum.BottomOut, "下飞出"));

            animationFocuss = new List<MyFocusAnimation>();
            animationFocuss.Add(new MyFocusAnimation(AnimationFocusEnum.None, "无"));

            //动画运动列表
            myDirections = new List<MyDirection>();
            // Covers the marquee kinds, the in-then-out kinds, the moves from each edge, and the
            // fixed short offsets of 20, 10, 50 and 100 in the enum names, plus Customer.
            myDirections.Add(new MyDirection(DirectionEnum.None, "无"));
            myDirections.Add(new MyDirection(DirectionEnum.RightHorce, "水平走马灯"));
            myDirections.Add(new MyDirection(DirectionEnum.TopHorce, "垂直走马灯"));
            myDirections.Add(new MyDirection(DirectionEnum.RightInLeftOut, "右进左出"));
            myDirections.Add(new MyDirection(DirectionEnum.LeftInRightOut, "左进右出"));
            myDirections.Add(new MyDirection(DirectionEnum.TopInBottomOut, "上进下出"));
            myDirections.Add(new MyDirection(DirectionEnum.BottomInTopOut, "下进上出"));
            myDirections.Add(new MyDirection(DirectionEnum.Left, "从左边界"));
            myDirections.Add(new MyDirection(DirectionEnum.Right, "从右边界"));
            myDirections.Add(new MyDirection(DirectionEnum.Top, "从上边界"));
            myDirections.Add(new MyDirection(DirectionEnum.Bottom, "从下边界"));
            myDirections.Add(new MyDirection(DirectionEnum.Left20px, "从左边20"));
            myDirections.Add(new MyDirection(DirectionEnum.Top10px, "从上边10"));
            myDirections.Add(new MyDirection(DirectionEnum.Right50px, "从右边50"));
            myDirections.Add(new MyDirection(DirectionEnum.Bottom100px, "从下边100"));
            myDirections.Add(new MyDirection(DirectionEnum.Customer, "自定义"));

            // Fade kinds cover the plain fade, the blinds, the centre and circle reveals, the four
            // edges and the four corners.
            myFades = new List<MyFade>();
            myFades.Add(new MyFade(FadeEnum.None, "无"));
            myFades.Add(new MyFade(FadeEnum.Normal, "常规"));
            myFades.Add(new MyFade(FadeEnum.WindowH, "水平百叶窗"));
            myFades.Add(new MyFade(FadeEnum.WindowV, "垂直百叶窗"));
            myFades.Add(new MyFade(FadeEnum.RectangleCenterH, "从水平中心"));
            myFades.Add(new MyFade(FadeEnum.RectangleCenterV, "从垂直中心"));
            myFades.Add(new MyFade(FadeEnum.CircleCenter, "从中心(圆)"));
            myFades.Add(new MyFade(FadeEnum.CircleLeftTop, "从左上(圆)"));
            myFades.Add(new MyFade(FadeEnum.Left, "从左"));
            myFades.Add(new MyFade(FadeEnum.Right, "从右"));
            myFades.Add(new MyFade(FadeEnum.Top, "从上"));
            myFades.Add(new MyFade(FadeEnum.Bottom, "从下"));
            myFades.Add(new MyFade(FadeEnum.LeftTop, "从左上角"));
            myFades.Add(new MyFade(FadeEnum.RightTop, "从右上角"));
            myFades.Add(new MyFade(FadeEnum.RightBottom, "从右下角"));
            myFades.Add(new MyFade(FadeEnum.LeftBottom, "从左下角"));

            myDistances = new List<MyDistance>();
            // Apart from the page-border entry, each enum name carries the pixel size also shown
            // in its label, from 1 up to 500.
            myDistances.Add(new MyDistance(DistanceEnum.leftBorderWithPaperBorder, "页面边界"));
            myDistances.Add(new MyDistance(DistanceEnum.px1, "无间断"));
            myDistances.Add(new MyDistance(DistanceEnum.px20, "微移（20px）"));
            myDistances.Add(new MyDistance(DistanceEnum.px50, "较距离（50px）"));
            myDistances.Add(new MyDistance(DistanceEnum.px100, "中等（100px）"));
            myDistances.Add(new MyDistance(DistanceEnum.px200, "大幅度（200px）"));
            myDistances.Add(new MyDistance(DistanceEnum.px500, "超大幅度（500px）"));

            // None and Customer appear in both zoom lists, so a shared UI can offer "none" and
            // "custom" whichever phase is being edited.
            myinZooms = new List<MyZoom>();
            myinZooms.Add(new MyZoom(ZoomEnum.None, "无缩放"));
            myinZooms.Add(new MyZoom(ZoomEnum.ZoomFromSmallCenter, "中心放大"));
            myinZooms.Add(new MyZoom(ZoomEnum.ZoomFromSmall, "左上放大"));
            myinZooms.Add(new MyZoom(ZoomEnum.VeryBig, "极大到小"));
            myinZooms.Add(new MyZoom(ZoomEnum.ZoomCenter, "中心微缩"));
            myinZooms.Add(new MyZoom(ZoomEnum.ZoomLeftTop, "左上微缩"));
            myinZooms.Add(new MyZoom(ZoomEnum.Customer, "自定义"));

            myoutZooms = new List<MyZoom>();
            myoutZooms.Add(new MyZoom(ZoomEnum.None, "无缩放"));
            myoutZooms.Add(new MyZoom(ZoomEnum.ZoomToSmallCenter, "中心缩小"));
            myoutZooms.Add(new MyZoom(ZoomEnum.ZoomToSmall, "左上缩小"));
            // ZoomLeftTop is also in myinZooms, but with a different label. Take the label from
            // the list for the current phase rather than matching on the enum alone.
            myoutZooms.Add(new MyZoom(ZoomEnum.ZoomLeftTop, "左上微放"));
            myoutZooms.Add(new MyZoom(ZoomEnum.Customer, "自定义"));

            leaveConditionItems = new List<StartConditionItem>();
            // The order is page end, self finished, then page start, and this order is the order
            // LeaveConditionItems exposes.
            leaveConditionItems.Add(new StartConditionItem(StartConditionEnum.ParentEnd, "本页结束"));
            leaveConditionItems.Add(new StartConditionItem(StartConditionEnum.SelfPlayed, "播放结束"));
            leaveConditionItems.Add(new StartConditionItem(StartConditionEnum.ParentStart, "页面开始第"));

            focusConditionItems = new List<StartConditionItem>();
        }
    }//class
}
