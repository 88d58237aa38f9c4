/*
 * Holds an album's serializable resource lists (images, fonts, paths, vectors, media) and attaches
 * loaded bitmaps to image and media entries by ID.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Collections.ObjectModel;
using System.Windows.Media.Imaging;

namespace ValriLia
{
    [DataContract]
    public class MoldResources
    {
        /// <summary>
        /// Makes all five lists empty; data-contract deserialization does not run constructors, so
        /// a list absent from the data stays null.
        /// </summary>
        public MoldResources()
        {
            ImageFileList=new List<BaseImage>();
            FontsList = new ObservableCollection<FontClass>();
            PathList = new List<PathResource>();
            VectorList = new List<VectorResource>();
            MediaFileList = new List<MediaResource>();
        }
          
        //图片的ImageSource 必须和ImageID相同
        [DataMember]
        public List<BaseImage> ImageFileList { get; set; }
        [DataMember]
        public ObservableCollection<FontClass> FontsList { get; set; }
        [DataMember]
        public List<VectorResource> VectorList { get; set; }
        [DataMember]
        public List<PathResource> PathList { get; set; }
        //动画列表
        [DataMember]
        public List<MediaResource> MediaFileList { get; set; }
        /// <summary>
        /// Fills only the first image whose ID equals filename, and only when that entry has no
        /// image yet, so an already loaded bitmap is kept.
        /// </summary>
        public void SetImageSource(string filename, BitmapImage imagesource)
        {
            var bi = ImageFileList.FirstOrDefault(p => p.ID == filename);
            if(bi!=null&&bi.Image==null)
            bi.Image = imagesource;
        }
        /// <summary>
        /// Unlike SetImageSource, this sets every matching media entry and overwrites any image
        /// already there.
        /// </summary>
        public void SetMediaSource(string filename, BitmapImage imagesource)
        {
            foreach(var item in MediaFileList)
            {
                if(item.ID==filename)
                {
                    item.Image = imagesource;
                }
            }
        }
    }
}
