/*
 * Places one Paper inside a page as a container and forwards font, text, image and replace queries
 * to it. For serialization it stores only a child ID and an index. The Child getter resolves the
 * Paper from the main view model, by ID or, when no ID is set, by index, and caches it. If no
 * Paper is found it falls back to a blue placeholder sized to the container. Sizing methods copy
 * or fit the child's size. After Dispose, Child returns null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel.DomainServices.Client;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using ValriLia;

namespace ValriLia
{
    /// <summary>
    /// Only PaperIndex and ChildID are data members here, so after deserialization the child field
    /// is empty and is found again on the first read of Child.
    /// </summary>
    [DataContract]
    public class PaperContainer : ContainerBase
    {
        private int paperIndex;

        private string childID;
        
        private Paper child;

        /// <summary>
        /// Once Dispose sets this flag, the Child getter clears the field and returns null on every
        /// read.
        /// </summary>
        private bool _isPaperDisposed = false;

        /// <summary>
        /// Leaves the ID empty and the index at 0, so unless ChildID is assigned, Child resolves
        /// the Paper at index 0.
        /// </summary>
        public PaperContainer()
        {
           
        }

       
        #region 构造函数

        public PaperContainer(Paper p, bool isSizesame = false)
        {
            this.Fill = new CustomerBrush(true, Visibility.Visible, false);
            Fill.TypeBrush = TypeBrush.TransParent;
            // Only the ID is kept, not the Paper itself, so the first read of Child looks the
            // Paper up in the view model's list.
            childID = p.ID;
            if (!isSizesame)
            {
                // paperIndex has not been assigned yet in a new instance, so both offsets come out
                // as 0 * 20 = 0.
                CanvasLeft = paperIndex * 20;
                CanvasTop = paperIndex * 20;
                // The Paper's size and a 300 by 300 box go to Helps.FitTosize, and its result
                // becomes the container size. With isSizesame, the Paper's own size is used
                // instead.
                Size newsize = Helps.FitTosize(new Size(p.Width, p.Height), new Size(300, 300));
                Width = newsize.Width;
                Height = newsize.Height;
            }
            else
            {
                Width = p.Width;
                Height = p.Height;
            }
        }


        public PaperContainer(Paper p, double w, double h)
        {
            this.Fill = new CustomerBrush(true, Visibility.Visible, false);
            Fill.TypeBrush = TypeBrush.TransParent;
            childID = p.ID;
            // Caching the Paper here means Child returns this instance without any lookup in the
            // view model.
            child = p;
            Width = w;
            Height = h;
        }

        #endregion


        

        public override void UsedFonts(List<FontClass> usedfonts)
        {
            if (this.Child == null)
            {
                return;
            }
            // Each nested container adds its own fonts, so the list collects fonts from the whole
            // nested Paper.
            foreach (ContainerBase cb in this.Child.Containers)
            {
                cb.UsedFonts(usedfonts);
            }
        }

        public override void UsedFontText(List<ITextContainer> texts)
        {
            if (this.Child == null)
            {
                return;
            }
            foreach (ContainerBase cb in this.Child.Containers)
            {
                cb.UsedFontText(texts);
            }
        }

        public override void GetTextContainers(System.Collections.Generic.List<ContainerBase> texts)
        {
            if (this.Child == null)
            {
                return;
            }
            // Unlike the font walks above, this hands the whole list to the Paper rather than
            // iterating its containers here.
            this.Child.GetTextContainers(texts);
        }



        public override void GetImagesForReplace(System.Collections.Generic.List<BaseImage> images)
        {
            if (this.Child != null)
            {
                this.Child.GetImagesForReplace(images);
            }
        }

        public override void GetContainerTextsForReplace(System.Collections.Generic.List<string> texts)
        {
            if (this.Child != null)
            {
                this.Child.GetContainerTextsForReplace(texts);
            }
        }

        public override void GetContainerBaseForReplace(List<ContainerBase> cbs)
        {
            if (this.Child != null)
            {
                this.Child.GetContainerBaseForReplace(cbs);
            }
      
        }


        public override void Edit()
        {
            MainPage.viewModel.SelectedPaper = this.Child;
        }

        public override void resetsize()
        {
            // This reads Child, which may trigger a lookup. After Dispose, Child is null, so this
            // needs a live container.
            Width = Child.Width;
            Height = Child.Height;
        }

        public override void ReplaceText(string searchtext, string newtext, bool isignoreupper)
        {
            // This uses the field rather than Child, so nothing is replaced unless the Paper has
            // already been resolved or assigned. No lookup is triggered here.
            if (child != null)
            {
                child.ReplaceText(searchtext, newtext, isignoreupper);
            }
        }
        public override void ReplaceAllText(string oldtext, string newtext, Type type)
        {
            if (child != null)
            {
                child.ReplaceAllText(oldtext, newtext,type);
            }
        }
        public override void ReplaceImage(BaseImage oldimage, BaseImage newimage, bool isunloadimg)
        {
            if (child == null)
            {
                return;
            }
            child.ReplaceImage(oldimage, newimage, isunloadimg);
            // After the swap, the child's brush is rebuilt with MakeBrush.
            child.MakeBrush();
        }

        public override void resetFitSize()
        {
            // The child's size is fitted into the container's current box, which becomes the new
            // size.
            Size newsize = Helps.FitTosize(new Size(Child.Width, Child.Height), new Size(Width, Height));
            Width = newsize.Width;
            Height = newsize.Height;
        }

        [DataMember]
        public int PaperIndex
        {
            get { return paperIndex; }
            set
            {
                paperIndex = value;
            }
        }

        [DataMember]
        public string ChildID
        {
            get
            {
                return childID;
            }
            set
            {
                childID = value;
            }
        }

        public override void MakeBrush()
        {
            base.MakeBrush();
        }


        public Paper Child
        {
            get
            {
                try
                {
                    // After disposal the cache is dropped, and no lookup or placeholder is made.
                    if (_isPaperDisposed)
                    {
                        child = null;
                        return null;
                    }
                    if (child != null)
                    {
                        return child;
                    }
                    // With no ID, the index is used. For example, with paperIndex 2, Papers[2] is
                    // taken and its ID is stored, so the ID drives any later lookup.
                    if (childID == null || childID == "")
                    {
                        child = MainPage.viewModel.Papers[paperIndex];
                        if (child != null)
                        {
                            ChildID = child.ID;
                        }
                    }
                    else
                    {
                        // A lookup by ID yields null when no Paper in the list has that ID.
                        child = MainPage.viewModel.Papers.FirstOrDefault(p => p.ID == childID);
                    }
                    if (child == null)
                    {
                        // The placeholder is built from the container's width and height with a
                        // blue fill. It is stored in the cache, so later reads return it instead
                        // of retrying the lookup.
                        child = new Paper(width, height);
                        child.Fill.SolidColor = Colors.Blue;
                    }
                    return child;
                }
                catch
                {
                    // Any exception during the lookup, such as an index past the end of Papers, is
                    // swallowed and yields null without caching anything.
                    child = null;
                    return null;
                }

            }
            set
            {
                // Assigning a Paper does not update childID, so the stored ID can differ from the
                // cached child.
                child = value;
                RaisePropertyChange("Child");

            }
        }

        #region 析构模式

        protected override void Dispose(bool disposing)
        {
            if (!_isPaperDisposed)
            {
                // The flag is set before base.Dispose and before the Child setter runs, so any
                // read of Child from then on already returns null.
                _isPaperDisposed = true;
                if (disposing)
                {
                    base.Dispose(disposing);
                    // This goes through the setter, so a Child change notice is raised as the
                    // reference is dropped.
                    Child = null;
                }

            }

            _isPaperDisposed = true;
        }



        /// <summary>
        /// The finalizer does not call Dispose(false), so the disposed flag is only set by an
        /// explicit Dispose.
        /// </summary>
        ~PaperContainer()
        {
            System.Console.Write("");
        }
        #endregion


    }
}
