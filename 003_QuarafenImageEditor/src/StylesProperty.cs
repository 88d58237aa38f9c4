/*
 * Style filter panel with the same structure as the sky panel: a style list, a selected style, an
 * image path and an upload command. Selecting a style or uploading sets the static
 * PropertyBase.isColor. UnloadCatch raises a "SaveImage" notification rather than
 * CatchCommandEvent. IsAutoCatch returns null once per set isSave flag and false otherwise.
 */
namespace Quarafen.ImageEditor
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Ink;
    using System.Windows.Input;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Imaging;
    using Quarafen.ImageEditor;
    using GeneralInterFace;

    public class StylesProperty : PropertyBase
    {
        // Methods
        public override event EventHandler CatchCommandEvent;

        public override bool? IsAutoCatch(PropertyBase newproperty)
        {
            // The flag is cleared on read, so only the first check after a save reports null.
            if (isSave)
            {
                isSave = false;
                return null;
            }
            return false;
        }

        public override void SetToDefault()
        {
            base.SetToDefault();
        }

        public override void UnloadCatch()
        {
            // Saving is handed to listeners of "SaveImage"; this class raises no commit event.
            base.RaisePropertyChanged("SaveImage");
        }

        public override void UpdateImage(BitmapSource image)
        {
            base.UpdateImage(image);
        }

        /// <summary>
        /// Reachable only through UploadCommand; it marks the colour state and raises "Upload" for
        /// the view.
        /// </summary>
        private void UploadCatch()
        {
            PropertyBase.isColor = true;
            base.RaisePropertyChanged("Upload");
        }

        // Properties
        public string ImgPath
        {
            get
            {
                return this.imgpath;
            }
            set
            {
                this.imgpath = value;
                base.RaisePropertyChanged("ImgPath");
            }
        }

        public StyleImage SelectedStyle
        {
            get
            {
                return this.selectedStyle;
            }
            set
            {
                this.selectedStyle = value;
                // Set before the notification, so handlers for "SelectedStyle" already see isColor
                // as true.
                PropertyBase.isColor = true;
                base.RaisePropertyChanged("SelectedStyle");
            }
        }

        public List<StyleImage> Styles
        {
            get
            {
                return this.styles;
            }
            set
            {
                this.styles = value;
                base.RaisePropertyChanged("Styles");
            }
        }

        public ICommand UploadCommand
        {
            get
            {
                if (this.uploadCommand == null)
                {
                    this.uploadCommand = new ExcuteCommand(new Action(this.UploadCatch));
                }
                return this.uploadCommand;
            }
        }

        // Fields
        private string imgpath;
        private StyleImage selectedStyle;
        private List<StyleImage> styles;
        private ICommand uploadCommand;
    }
}
