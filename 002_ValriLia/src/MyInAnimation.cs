/*
 * Small option items for animation pickers, each pairing an enum value or string with a display
 * title; most also carry a preview image URI under /ValriLia;component/Images/animation/. The URI
 * is built once in the constructor from the enum's integer value, so assigning a different enum
 * afterwards leaves the image unchanged unless ImageURI is set too. The MyAnimationStyle here
 * lives in namespace ValriLia and is a separate type from the one in ValriLia.Model.Animation; it
 * holds a whole AnimationBase rather than individual settings.
 */
using System;
using System.Windows;
namespace ValriLia
{
    public class MyInAnimation
    {
        public MyInAnimation(AnimationInEnum animationin, String title)
        {
            AnimationIn = animationin;
            Title = title;
            // The enum is formatted as its integer, so a value of 3 gives ".../animation/in3.png".
            this.imageURI = new Uri(String.Format("/ValriLia;component/Images/animation/in{0}.png", (int)this.AnimationIn), UriKind.Relative);
        }
        public AnimationInEnum AnimationIn { get; set; }
        public String Title { get; set; }
        Uri imageURI;
        public Uri ImageURI
        {
            get
            {
                return this.imageURI;
            }
            set
            {
                this.imageURI = value;
            }
        }
    }
    public class MyOutAnimation
    {
        Uri imageURI;
        public MyOutAnimation(AnimationOutEnum animationOut, String title)
        {
            AnimationOut = animationOut;
            Title = title;
            // Same scheme with an "out" prefix, for example ".../animation/out3.png".
            this.imageURI = new Uri(String.Format("/ValriLia;component/Images/animation/out{0}.png", (int)this.AnimationOut), UriKind.Relative);
        }
        public Uri ImageURI
        {
            get
            {
                return this.imageURI;
            }
            set
            {
                this.imageURI = value;
            }
        }

        public AnimationOutEnum AnimationOut { get; set; }
        public String Title { get; set; }
    }
    public class MyDistance
    {
        Uri imageURI;
        public MyDistance(DistanceEnum distance, String title)
        {
            Distance = distance;
            Title = title;
            // Distance images sit in their own folder and are named by the integer alone, for
            // example ".../Distance/2.png".
            this.imageURI = new Uri(String.Format("/ValriLia;component/Images/animation/Distance/{0}.png", (int)this.Distance), UriKind.Relative);
        }
        public Uri ImageURI
        {
            get
            {
                return this.imageURI;
            }
            set
            {
                this.imageURI = value;
            }
        }

        public DistanceEnum Distance { get; set; }
        public String Title { get; set; }
    }
    public class MyDirection
    {
        Uri imageURI;
        public MyDirection(DirectionEnum direction, String title)
        {
            Direction = direction;
            Title = title;
            this.imageURI = new Uri(String.Format("/ValriLia;component/Images/animation/Direction/{0}.png", (int)this.Direction), UriKind.Relative);
        }
        public Uri ImageURI
        {
            get
            {
                return this.imageURI;
            }
            set
            {
                this.imageURI = value;
            }
        }

        public DirectionEnum Direction { get; set; }
        public String Title { get; set; }
    }
    public class MyPosition
    {
        /// <summary>
        /// Holds only a position string and a title; this item has no preview image.
        /// </summary>
        public MyPosition(String _position, String title)
        {
            this.Position = _position;
            this.Title = title;
        }
        public String Position { get; set; }
        public String Title { get; set; }
    }
    public class MyFade
    {
        Uri imageURI;

        /// <summary>
        /// The parameter is named direction but holds a FadeEnum, which is exposed through the
        /// Direction property.
        /// </summary>
        public MyFade(FadeEnum direction, String title)
        {
            Direction = direction;
            Title = title;
            this.imageURI = new Uri(String.Format("/ValriLia;component/Images/animation/Fade/{0}.png", (int)this.Direction), UriKind.Relative);
        }

        public Uri ImageURI
        {
            get
            {
                return this.imageURI;
            }
            set
            {
                this.imageURI = value;
            }
        }

        public FadeEnum Direction { get; set; }
        public String Title { get; set; }
    }

    public class MyZoom
    {
        Uri imageURI;

        public MyZoom(ZoomEnum zoom, String title)
        {
            Zoom = zoom;
            Title = title;
            this.imageURI = new Uri(String.Format("/ValriLia;component/Images/animation/Zoom/{0}.png", (int)this.Zoom), UriKind.Relative);
        }

        public Uri ImageURI
        {
            get
            {
                return this.imageURI;
            }
            set
            {
                this.imageURI = value;
            }
        }

        public ZoomEnum Zoom { get; set; }
        public String Title { get; set; }
    }

    [System.Runtime.Serialization.DataContract]
    public class MyAnimationStyle : UndoableViewModelBase<MyAnimationStyle>
    {
        MyAnimationStyle()
        { }
        /// <summary>
        /// The animation goes through its property, so construction raises the Animationvalue
        /// notification, while id and title are written to fields silently.
        /// </summary>
        public MyAnimationStyle(String _id, String _title, ValriLia.Model.Animation.AnimationBase _animationvalue)
        {
            this.id = _id;
            this.title = _title;
            this.Animationvalue = _animationvalue;
        }

        String id;
        ValriLia.Model.Animation.AnimationBase animationvalue;
        String title;


        [System.Runtime.Serialization.DataMember]
        public String ID
        {
            get { return this.id; }
            set { this.id = value; RaisePropertyChanged("ID"); }
        }

        [System.Runtime.Serialization.DataMember]
        public ValriLia.Model.Animation.AnimationBase Animationvalue
        {
            get { return this.animationvalue; }
            set { this.animationvalue = value; RaisePropertyChanged("Animationvalue"); }
        }

        [System.Runtime.Serialization.DataMember]
        public String Title
        {
            get { return this.title; }
            set { title = value; RaisePropertyChanged("Title"); }
        }


        /// <summary>
        /// Ids under 10 characters map directly to their image. Longer ids are checked with
        /// FileInfo.Exists and fall back to none.png. id must be non-null, and the setter ignores
        /// assignments.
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
    public class MyFocusAnimation
    {
        Uri imageURI;

        public MyFocusAnimation(AnimationFocusEnum animationFocus, String title)
        {
            AnimationFocus = animationFocus;
            Title = title;
            // Same integer naming with a "focus" prefix, for example ".../animation/focus1.png".
            this.imageURI = new Uri(String.Format("/ValriLia;component/Images/animation/focus{0}.png", (int)this.AnimationFocus), UriKind.Relative);
        }

        public Uri ImageURI
        {
            get
            {
                return this.imageURI;
            }
            set
            {
                this.imageURI = value;
            }
        }

        public AnimationFocusEnum AnimationFocus { get; set; }
        public String Title { get; set; }
    }
}
