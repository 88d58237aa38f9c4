/*
 * An album's ordered pages (Papers) together with DPI and GIF export settings, plus methods that
 * pass each operation on to every page. Most methods skip null pages before they delegate; the two
 * name-collecting methods do not check for null. DPI has no field of its own: it reads and writes
 * GlobalConfig.DPI. As a result, constructing or deserializing a template changes the resolution
 * that all code using that config sees.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows;
using System.Collections.ObjectModel;
using System.Windows.Media;
using System.Windows.Controls;
using System.Runtime.Serialization.Json;
using System.IO.IsolatedStorage;
using GeneralInterFace;

namespace ValriLia
{
    [DataContract]
    public class PapersTemplate : UndoableViewModelBase<PapersTemplate>
    {
        /// <summary>
        /// Starts with one default Paper and leaves GlobalConfig.DPI as it is.
        /// </summary>
        public PapersTemplate()
        {
            Papers = new ObservableCollection<Paper>();
            Papers.Add(new Paper());
        }
        /// <summary>
        /// Sets the shared DPI before it creates the single page of the given size.
        /// </summary>
        public PapersTemplate( double width,double height,double dpi)
        {
            DPI = dpi;
            Papers = new ObservableCollection<Paper>();
            Papers.Add(new Paper(width, height));
        }
        public PapersTemplate(Paper paper,double dpi)
        {
            DPI = dpi;
            Papers = new ObservableCollection<Paper>();
            Papers.Add(paper);
        }
        /// <summary>
        /// Takes the DPI from the mold type and builds the one page from it.
        /// </summary>
        public PapersTemplate(MoldType mt)
        {
            DPI = mt.DPI;
            Papers = new ObservableCollection<Paper>();
            Papers.Add(new Paper(mt));
        }
        /// <summary>
        /// Joins each page's names in page order, then keeps only non-null names that contain a
        /// dot, so entries without an extension are dropped and duplicates stay. For example, pages
        /// giving "a.png", null and "b" yield only "a.png".
        /// </summary>
        public List<string> GetImageNameList(bool isincludeBrushTypeNotImage)
        {
            List<string> list = new List<string>();
            foreach (var item in Papers)
            {
                list.AddRange(item.GetImageNameList(isincludeBrushTypeNotImage));
            }
            list = list.Where(p => p != null &&p.Contains(".")).ToList();
            return list;
        }
        /// <summary>
        /// Plain concatenation of each page's media names, with no filtering or removal of
        /// duplicates.
        /// </summary>
        public List<string> GetMediaNameList()
        {
            List<string> list = new List<string>();
            foreach (var item in Papers)
            {
                list.AddRange(item.GetMediaNameList());
            }
            return list;
        }
        //提供所有papers的文字信息
        public void UsedFontText(List<ITextContainer> texts)
        {
            foreach (var item in Papers)
            {
                if (item != null)
                {
                    item.UsedFontText(texts);
                }
            }            
        }
        //分辨率
        [DataMember]
        public double DPI 
        {
            get
            {
                return GlobalConfig.DPI;
            }
            // Writing here replaces the shared GlobalConfig.DPI. Deserializing this DataMember
            // also goes through the setter, so loading a template changes the global resolution.
            set
            {
                GlobalConfig.DPI = value;
                this.RaisePropertyChanged("DPI");
            }
        }
        /// <summary>
        /// Not a DataMember, so it is not serialized with the template.
        /// </summary>
        public string HistoryTag { get; set; }
        //gif最好的尺寸数据
        [DataMember]
        public Color GifBackground { get; set; }
        [DataMember]
        public int GifWidth { get; set; }
        [DataMember]
        public int GifHeight { get; set; }
        public void MakeBrush()
        {
           
            foreach (var paper in Papers)
            {
                if(paper!=null)
                {
                    paper.MakeBrush();
                }
            }
        }
        public void ClearDate()
        {
            foreach (var paper in Papers)
            {
                if (paper != null)
                {
                    paper.ClearData();
                }
            }
        }
        public void SetUsedTime()
        {
            foreach (var paper in Papers)
            {
                if (paper != null)
                {
                    paper.SetUsedTime();
                }
            }
        }
        public void SetUsedTime(string imageid)
        {
            foreach (var paper in Papers)
            {
                if (paper != null)
                {
                    paper.SetUsedTime(imageid);
                }
            }
        }
        /// <summary>
        /// Applies the same start offsets and width/height scale factors to every page, so all
        /// pages resize alike.
        /// </summary>
        public void ReSize(double startLeftFrom, double startTopFrom, double widthscaleValue, double heightscaleValue)
        {
            foreach (var paper in Papers)
            {
                if (paper != null)
                {
                    paper.ReSize(startLeftFrom, startTopFrom, widthscaleValue, heightscaleValue);
                }
            }
        }
        //替换成同样的字体
        public void SetFontFamily(FontClass fontclass)
        {
            foreach (var paper in Papers)
            {
                if (paper != null)
                {
                    paper.SetFontFamily(fontclass);
                }
            }
        }
        //获取用过的字体列表
        public void GetFontClasses(List<FontClass> fonts)
        {
            // The caller's list goes to each page's UsedFonts in turn; nothing here clears it
            // first.
            foreach (var paper in Papers)
            {
                if (paper != null)
                {
                    paper.UsedFonts(fonts);
                }
            }
        }
        /// <summary>
        /// Besides delegating, this forces every non-null page visible before calling its
        /// replacefamilytoid.
        /// </summary>
        public void replacefamilytoid()
        {
            foreach (var paper in Papers)
            {
                if (paper != null)
                {
                    paper.IsVisible = (Visibility.Visible);
                    paper.replacefamilytoid();
                }
            }
        }
        //连续的papers 构成一个mold;
        [DataMember]
        public  ObservableCollection<Paper> Papers { get; set; }





        internal void ReplaceR2N()
        {
            foreach(var paper in Papers) {
                if (paper != null) {
                    paper.ReplaceR2N();
                }
            }
        }
        /// <summary>
        /// The only method here that tolerates a null Papers collection; rename goes unchanged to
        /// each non-null page.
        /// </summary>
        internal void RenameImageReferences(Func<string,string> rename)
        {
            if (Papers == null)
                return;
            foreach(var p in Papers) {
                if (p != null) {
                    p.RenameImageReferences(rename);
                }
            }
        }
    }
}
