/*
 * A bindable, undoable preset of animation settings (zoom, direction, distance, repeat, show-all,
 * fade length and play time), identified by an id and a title, with a preview image URI derived
 * from the id. Every setter raises its change notification on each assignment, even when the value
 * is unchanged.
 */
using System;
using System.Windows;
using System.Windows.Controls;
namespace ValriLia.Model.Animation
{
    [System.Runtime.Serialization.DataContract]
    public class MyAnimationStyle : UndoableViewModelBase<MyAnimationStyle>
    {
        MyAnimationStyle()
        { }
        public MyAnimationStyle(double _playtime, double _fadeTimeLong, ZoomEnum _zoomMode, DirectionEnum _direction, DistanceEnum _distanceMode, bool _isAnimationInRepeat, bool _isAllPictureShow, String _id, String _title)
        {
            this.zoomMode = _zoomMode;
            this.direction = _direction;
            this.distanceMode = _distanceMode;
            this.isAnimationInRepeat = _isAnimationInRepeat;
            this.isAllPictureShow = _isAllPictureShow;
            this.fadeTimeLong = _fadeTimeLong;
            this.playtime = _playtime;
            this.id = _id;
            this.title = _title;
        }

        /// <summary>
        /// Has no default; ImageURI reads its Length, so it must be set before the preview is
        /// requested.
        /// </summary>
        string id;
        ZoomEnum zoomMode = ZoomEnum.None;
        DirectionEnum direction = DirectionEnum.None;
        DistanceEnum distanceMode = DistanceEnum.None;
        bool isAnimationInRepeat = false;
        bool isAllPictureShow = false;
        double fadeTimeLong = 0.5;
        double playtime = 0.5;
        String title = "还原";


        [System.Runtime.Serialization.DataMember]
        public String ID
        {
            get { return this.id; }
            set { this.id = value; RaisePropertyChanged("ID"); }
        }

        [System.Runtime.Serialization.DataMember]
        public ZoomEnum Zoom
        {
            get { return this.zoomMode; }
            set { zoomMode = value; RaisePropertyChanged("Zoom"); }
        }
        [System.Runtime.Serialization.DataMember]
        public DirectionEnum Direction
        {
            get { return this.direction; }
            set { direction = value; RaisePropertyChanged("Direction"); }
        }
        [System.Runtime.Serialization.DataMember]
        public DistanceEnum Distance
        {
            get { return this.distanceMode; }
            set { distanceMode = value; RaisePropertyChanged("Distance"); }
        }
        [System.Runtime.Serialization.DataMember]
        public bool IsAnimationInRepeat
        {
            get { return this.isAnimationInRepeat; }
            set { isAnimationInRepeat = value; RaisePropertyChanged("IsAnimationInRepeat"); }
        }
        [System.Runtime.Serialization.DataMember]
        public bool IsAllPictureShow
        {
            get { return this.isAllPictureShow; }
            set { isAllPictureShow = value; RaisePropertyChanged("IsAllPictureShow"); }
        }
        [System.Runtime.Serialization.DataMember]
        public double FadeTimeLong
        {
            get { return this.fadeTimeLong; }
            set { fadeTimeLong = value; RaisePropertyChanged("FadeTimeLong"); }
        }

        [System.Runtime.Serialization.DataMember]
        public double Playtime
        {
            get { return this.playtime; }
            set { playtime = value; RaisePropertyChanged("Playtime"); }
        }

        [System.Runtime.Serialization.DataMember]
        public String Title
        {
            get { return this.title; }
            set { title = value; RaisePropertyChanged("Title"); }
        }

        /// <summary>
        /// Returns the play time only when some effect is set: a zoom, a direction or a non-zero
        /// fade length. With Zoom None, Direction None and FadeTimeLong 0, the preset contributes 0
        /// seconds even though playtime is 0.5.
        /// </summary>
        public double GetPlayTimeLong()
        {
            if (this.Zoom != ZoomEnum.None || this.Direction != DirectionEnum.None || this.fadeTimeLong != 0.0)
            {
                return this.playtime;
            }
            return 0.0;

        }

        /// <summary>
        /// Ids shorter than 10 characters map straight to the component image named after them.
        /// Longer ids are checked with FileInfo.Exists on that same path and fall back to none.png
        /// when the check fails. The setter ignores assignments.
        /// </summary>
        public Uri ImageURI
        {
            get
            {
                if (id.Length < 10)
                {
                    return new Uri(String.Format("/ValriLia;component/Images/animation/AnimationStyle/{0}.png", this.id), UriKind.Relative);
                }
                String filename = String.Format("/ValriLia;component/Images/animation/AnimationStyle/{0}.png", this.id);
                System.IO.FileInfo filenamefile = new System.IO.FileInfo(filename);
                if (filenamefile.Exists)
                {
                    return new Uri(filename, UriKind.Relative);
                }
                return new Uri("/ValriLia;component/Images/animation/AnimationStyle/none.png", UriKind.Relative);
            }
            set { }
        }
    }
}
