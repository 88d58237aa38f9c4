/*
 * Sky replacement panel. It holds a chosen style, a style list and an image path, each with a
 * change notification. Choosing a style or uploading sets the shared isColor flag. Committing is
 * signalled, not done here: UnloadCatch only raises "SaveImage". IsAutoCatch returns null once
 * after isSave has been set and false otherwise.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using GeneralInterFace;

namespace Quarafen.ImageEditor
{
    public class SkyChangeProperty : PropertyBase
    {
        public override event EventHandler CatchCommandEvent;
        string imgpath;
        public string ImgPath
        {
            set
            {
                imgpath = value;
                RaisePropertyChanged("ImgPath");
            }
            get
            {
                return imgpath;
            }
        }

        StyleImage selectedStyle;
        public StyleImage SelectedStyle
        {
            set
            {
                selectedStyle = value;
                // isColor is a PropertyBase member, so the flag is shared with the styles panel.
                isColor = true;
                RaisePropertyChanged("SelectedStyle");
            }
            get
            {
                return selectedStyle;
            }
        }

        List<StyleImage> styles;
        public List<StyleImage> Styles
        {
            set
            {
                styles = value;
                RaisePropertyChanged("Styles");
            }
            get
            {
                return styles;
            }
        }
        public SkyChangeProperty()
        {
        }

        /// <summary>
        /// 判断UnloadCatch是否需要开启
        /// </summary>
        /// <param name="newproperty"></param>
        /// <returns></returns>
        public override bool? IsAutoCatch(PropertyBase newproperty)
        {
            // isSave is consumed here; a second call without it being set again returns false.
            if (isSave)
            {
                isSave = false;
                return null;
            }
            return false;
        }

        public override void UpdateImage(BitmapSource image)
        {
            base.UpdateImage(image);
        }

        ICommand uploadCommand;
        public ICommand UploadCommand
        {
            get
            {
                if (uploadCommand == null)
                {
                    uploadCommand = new ExcuteCommand(UploadCatch);
                }
                return uploadCommand;
            }
        }

        private void UploadCatch()
        {
            isColor = true;
            // "Upload" is a notification name only; listeners perform the upload.
            RaisePropertyChanged("Upload");
        }

        public override void SetToDefault()
        {
            base.SetToDefault();
        }

        public override void UnloadCatch()
        {
            // No CatchCommandEvent is raised; saving is left to whatever listens for "SaveImage".
            RaisePropertyChanged("SaveImage");
        }
    }
}
