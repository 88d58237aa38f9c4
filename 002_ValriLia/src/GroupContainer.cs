/*
 * Groups canvas elements by keeping two index-aligned collections: BaseContainers holds the
 * original elements, and Child.Containers holds deep clones laid out inside the group's frame. The
 * constructors fill BaseContainers. BaseContainers_CollectionChanged mirrors each change into
 * Child.Containers, and Containers_CollectionChanged converts each new clone to group-local
 * coordinates and grows the group bounds to cover it. After the group is rotated, resized or
 * aligned, UpdateBase writes the clone geometry back onto the base element at the same index, so
 * both collections must keep the same order and count. The tofolder methods hand the clones over
 * to a plain FolderContainer, and Dispose detaches both handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Runtime.Serialization;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Input;



namespace ValriLia
{
    /// <summary>
    /// Only BaseContainers is marked as a data member here. The handlers attached in the
    /// constructors are not part of the serialized data, and updatecollectedchange attaches both of
    /// them again.
    /// </summary>
    [DataContract]
   public class GroupContainer:FolderContainer
    {
       /// <summary>
       /// 构造函数
       /// </summary>
       public GroupContainer()
       {
       }


       /// <summary>
       /// 接收一个集合和拖拽框的坐标
       /// </summary>
       public GroupContainer(ObservableCollection<ContainerBase> containers, Point startpoint, Point endpoint,bool isunion)
       {
           // UndoManager.IsUndoEnable stays false while the group is filled and is set back to
           // true at the end of the constructor.
           UndoManager.IsUndoEnable = false;
           this.BaseContainers = new ObservableCollection<ContainerBase>();
           // This handler must be attached before any Insert below, so that every inserted element
           // gets its clone in Child.Containers.
           this.BaseContainers.CollectionChanged += new NotifyCollectionChangedEventHandler(BaseContainers_CollectionChanged);

           // This handler repositions each incoming clone relative to the group and enlarges the
           // group, so it must be attached before the first clone is created.
           this.Child.Containers.CollectionChanged+=new NotifyCollectionChangedEventHandler(Containers_CollectionChanged);
           // i counts the accepted elements, so each one is appended after the previous one and
           // source order is kept.
           int i = 0;
           foreach (ContainerBase cb in containers)
           {
               // Elements whose IsHitable is not Visible are never grouped, in either mode.
               if (cb.IsHitable != Visibility.Visible)
               {
                   continue;
               }
               // Non-union mode tests the element's content rectangle with Helps.IsInclude_Rect.
               // Union mode tests its full rectangle with Helps.IsCross_Rect.
               if (!isunion)
               {

                   // getContentRect is relative to the element, so the element's canvas position
                   // is added. For example, CanvasLeft 100 with rect.X 5 gives 105.
                   Rect rect = cb.getContentRect();
                   rect.X = cb.CanvasLeft + rect.X;
                   rect.Y = cb.CanvasTop + rect.Y;
                   if (Helps.IsInclude_Rect(startpoint, endpoint, rect))
                   {
                       // The z-index becomes the element's position in the source collection, so a
                       // later sort by CanvasZIndex reproduces the source order.
                       cb.CanvasZIndex = containers.IndexOf(cb);
                       UndoManager.IsUndoEnable = false;
                       this.BaseContainers.Insert(i, cb);
                       i++;
                   }
               }
               else
               {
                   Rect rect = cb.getRect();
                   rect.X = cb.CanvasLeft + rect.X;
                   rect.Y = cb.CanvasTop + rect.Y;
                   if (Helps.IsCross_Rect(startpoint, endpoint, rect))
                   {
                       cb.CanvasZIndex = containers.IndexOf(cb);
                       UndoManager.IsUndoEnable = false;
                       this.BaseContainers.Insert(i, cb);
                       i++;
                   }
               }



           }
           // Assigning null only drops this local reference; the caller's collection is unchanged.
           containers = null;
           UndoManager.IsUndoEnable = true;
       }

       /// <summary>
       /// Groups every element passed in, with no hit test, sorted by ascending CanvasZIndex so
       /// that both collections follow stacking order.
       /// </summary>
       public GroupContainer(ObservableCollection<ContainerBase> containers)
       {
           // The global scale value is saved here and written back after the insertions, so any
           // change made to it while cloning is reverted.
           double temp = GlobalConfig.CurScaleValue;
           UndoManager.IsUndoEnable = false;
           this.BaseContainers = new ObservableCollection<ContainerBase>();
           this.BaseContainers.CollectionChanged += new NotifyCollectionChangedEventHandler(BaseContainers_CollectionChanged);

           this.Child.Containers.CollectionChanged += new NotifyCollectionChangedEventHandler(Containers_CollectionChanged);
           int i = 0;
           List<ContainerBase> listContainer = containers.OrderBy(p => p.CanvasZIndex).ToList();
           foreach (ContainerBase cb in listContainer)
           {
               UndoManager.IsUndoEnable = false;
               this.BaseContainers.Insert(i, cb);
               i++;
           }
           containers = null;
           UndoManager.IsUndoEnable = true;
           GlobalConfig.CurScaleValue = temp;

       }

       /// <summary>
       /// On Add without rotation, only e.NewItems[0] is cloned and inserted at the same index.
       /// With rotation, and on Remove, all clones are rebuilt from BaseContainers. Move, Replace
       /// and Reset are not handled here, which is why OPContainer moves Child.Containers itself.
       /// </summary>
       void BaseContainers_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
       {
           if (e.Action == NotifyCollectionChangedAction.Add)
           {
               // UpdateBase first folds the group's angle into each base element. The rebuilt
               // clones then carry that angle, and when the first clone arrives,
               // Containers_CollectionChanged resets the group's own RotateAngle to 0.
               if (this.RotateAngle != 0)
               {
                   UpdateBase(false);

                   foreach (ContainerBase c in Child.Containers)
                   {
                       // Old clones are disposed before the list is cleared, because they are
                       // replaced by fresh deep clones.
                       c.Dispose();
                   }
                   Child.Containers.Clear();
                   foreach (ContainerBase c in this.BaseContainers)
                   {
                       // DeepClone keeps edits made to the clone away from the base element until
                       // UpdateBase copies them back.
                       ContainerBase child = Helps.DeepClone(c);
                       child.CanvasZIndex = c.CanvasZIndex;
                       c.InGroupVisibility = Visibility.Visible;

                       Child.Containers.Add(child);
                   }
               }
               else
               {
                   ContainerBase newc = e.NewItems[0] as ContainerBase;
                   ContainerBase child = Helps.DeepClone(newc);

                   child.CanvasZIndex = newc.CanvasZIndex;
                   newc.InGroupVisibility = Visibility.Visible;
                   // Inserting at the base element's index keeps the two lists aligned, which
                   // UpdateBase and OPContainer rely on.
                   Child.Containers.Insert(this.BaseContainers.IndexOf(newc), child);
                   return;
               }
           }
           else if (e.Action == NotifyCollectionChangedAction.Remove)
           {


               // A removal rebuilds every clone, so the clone indices match the shortened
               // BaseContainers again.
               foreach (ContainerBase c in Child.Containers)
               {
                   c.Dispose();
               }
               Child.Containers.Clear();
               foreach (ContainerBase c in this.BaseContainers)
               {
                   ContainerBase child = Helps.DeepClone(c);

                   c.InGroupVisibility = Visibility.Visible;
                   Child.Containers.Add(child);
               }
           }
       }
       /// <summary>
       /// These overrides do nothing, so a group ignores these operations.
       /// </summary>
       public override void changeIshitable()
       {

           return;
       }
       public override void changeisVisible()
       {
           return;
       }
       public override void Edit()
       {
           return;
       }

       /// <summary>
       /// 旋转之后更新到BaseContainer
       /// 只支持倾斜角、大小的更新
       /// </summary>
       public void UpdateBase(bool isrelease=false)
       {

           // Returns early when there are no clones to read from.
           if ((Child == null) || (Child.Containers == null))
           {
               return;
           }
           UndoManager.IsUndoEnable = false;

           //大小包围盒
           resizePaper(0, 0);

           // The group's size and position are captured once, before any base element changes.
           double temp=Width;
           double temp3 = Height;
           double temp1 = Child.Width;
           double temp2 = Child.Height;
           double canvaleft = CanvasLeft;
           double caavatop = CanvasTop;
           double anglechange = RotateAngle;
           // Base and clone are paired by index, so BaseContainers needs at least as many items as
           // Child.Containers.
           for (int i = 0; i < Helps.Count(Child.Containers); i++)
           {
               ContainerBase basec = BaseContainers[i];
               ContainerBase childc = Child.Containers[i];



                   // The group's rotation is added to each element's own angle.
                   basec.RotateAngle = childc.RotateAngle + anglechange;

                   // The angle is converted from degrees to radians for Math.Cos and Math.Sin.
                   double perangle=anglechange * Math.PI / 180;


                   // offset is the vector from the group centre to the clone centre, with y
                   // pointing up. For a 200x100 group and a 40x20 clone at (20,10), offset =
                   // (20-100+20, 50-10-10) = (-60,30).
                   Point offset = new Point(childc.CanvasLeft - temp / 2 + childc.Width / 2   //子坐标转换归一化
                       ,( temp3 / 2 - childc.CanvasTop - childc.Height / 2));

                   // This rotates offset by the group angle, clockwise on screen. With 90 degrees
                   // and offset (-60,30), xtrans is 30 and ytrans is 60.
                   double xtrans = offset.X * Math.Cos(perangle)+offset.Y* Math.Sin(perangle);
                   double ytrans = -offset.X * Math.Sin(perangle)+offset.Y* Math.Cos(perangle);

                   basec.ReSize(0,0,basec.Width/childc.Width,basec.Height/childc.Height);
                   // Moves the clone by the change in its centre, flipping y back to screen
                   // direction. Continuing the example, left = 20+30+60 = 110 and top = 10-60+30 =
                   // -20, so the centre moves from (40,20) to (130,-10).
                   basec.CanvasLeft = childc.CanvasLeft + xtrans-offset.X;
                   basec.CanvasTop = childc.CanvasTop - ytrans+offset.Y;
                   // Adding the group's position turns group-local coordinates into canvas
                   // coordinates.
                   basec.CanvasLeft += canvaleft;
                   basec.CanvasTop += caavatop;
                   // Rotation and skew of the group are added to each element's own values.
                   basec.RotateX = childc.RotateX +this.RotateX;
                   basec.RotateY = childc.RotateY +this.RotateY;
                   basec.SkewX = childc.SkewX +this.SkewX;
                   basec.SkewY = childc.SkewY +this.SkewY;

                   // On release, the base element is shown as a normal element again, and the
                   // paper visibility is refreshed for all members. That refresh runs once per
                   // loop pass.
                   if (isrelease)
                   {
                       basec.InGroupVisibility = Visibility.Collapsed;
                       basec.GroupVisibility = Visibility.Visible;
                       //恢复拆分时使用
                       updateIsVisibleInPaper();
                   }
           }

           UndoManager.IsUndoEnable = true;

       }

       /// <summary>
       /// Marks each base element as collapsed or visible depending on whether
       /// Helps.IsCrossWithPaper reports it as crossing the selected paper. A null or empty
       /// collection is a no-op.
       /// </summary>
       public void updateIsVisibleInPaper()
       {

           if (this.BaseContainers == null || Helps.Count(this.BaseContainers) == 0)
           {
               return;
           }
           double pwidth = MainPage.viewModel.SelectedPaper.Width;
           double pheight = MainPage.viewModel.SelectedPaper.Height;

           for (int i = 0; i < Helps.Count(this.BaseContainers); i++)
           {
               ContainerBase child = this.BaseContainers[i];
               if (!Helps.IsCrossWithPaper(pwidth, pheight, child))
               {
                   child.IsVisibleInPaper = Visibility.Collapsed;
               }
               else
               {
                   child.IsVisibleInPaper = Visibility.Visible;

               }
           }
       }

       /// <summary>
       /// Reattaches both handlers. Call it only where they are not already attached; otherwise
       /// each change would be handled twice.
       /// </summary>
       public void updatecollectedchange()
       {
           this.BaseContainers.CollectionChanged+=new NotifyCollectionChangedEventHandler(BaseContainers_CollectionChanged);
           this.Child.Containers.CollectionChanged += new NotifyCollectionChangedEventHandler(Containers_CollectionChanged);
       }


       [DataMember]
       public ObservableCollection<ContainerBase> BaseContainers { get; set; }
       public event AlignChangeHandler AlignChange;
       private ICommand alignCommand;
       /// <summary>
       /// The command is created on first access and then reused, with align as the action and
       /// CanAlign as the guard.
       /// </summary>
       public ICommand AlignCommand
       {
           get
           {
               if (alignCommand == null)
               {
                   alignCommand = new ExcuteParaCommand(align, CanAlign);
               }
               return alignCommand;
           }
       }

       /// <summary>
       /// Commands starting with "ave" need at least three clones. A non-string parameter fails the
       /// cast, and null fails at ToLower; both are caught and return false.
       /// </summary>
       private bool CanAlign(object cc)
       {
           try
           {
               string temp = (string)cc;
               if (temp.ToLower().StartsWith("ave"))
               {
                   return this.Child.Containers.Count > 2;
               }
               else
               {
                   return true;
               }
           }
           catch { return false; }
       }
       public delegate void AlignChangeHandler(object clock, string AlignPara);

       /// <summary>
       /// Returns a margin rectangle: -40 on the left or top when any expandable clone is within 20
       /// units of that edge, and +40 on the right or bottom likewise. For example, left -40 and
       /// right 40 give X -40 and Width 80; when no margin applies, the result is the empty
       /// rectangle at the origin.
       /// </summary>
       private Rect rectSize
       {
           get
           {
               double left = 0;
               double right = 0;
               double top = 0;
               double bottom = 0;
               foreach (ContainerBase cb in Child.Containers)
               {
                   if (cb.ActualCanvaLeft < 20 && cb.NeedExpandSize)
                   {
                       left = -40;
                   }
                   if (cb.ActualCanvaTop < 20 && cb.NeedExpandSize)
                   {
                       top = -40;
                   }
                   if (this.Child.Height - cb.getRect().Height - cb.ActualCanvaTop < 20 && cb.NeedExpandSize)
                   {
                       bottom = 40;
                   }
                   if (this.Child.Width - cb.getRect().Width - cb.ActualCanvaLeft < 20 && cb.NeedExpandSize)
                   {
                       right = 40;
                   }
               }
               return new Rect(new Point(left, top), new Point(right, bottom));

           }
       }

       /// <summary>
       /// 打组完成后，将group转成folder
       /// </summary>
       public FolderContainer tofolder(bool isclone=false)
       {
           // The clone collection itself, not a copy, is moved to the new folder. This group's
           // handler is then detached and its reference cleared, so later changes to that
           // collection no longer resize this group.
           UndoManager.IsUndoEnable = false;
           FolderContainer fc = new FolderContainer();
           //由于前台绑定原因，一定要先给folder大小赋值，否则子元素的坐标过不来
           fc.Width = this.Width;
           fc.Height = this.Height;
           ObservableCollection<ContainerBase> temp = new ObservableCollection<ContainerBase>();
           // Sorting here affects only the order in which visibility is switched; the collection
           // order is unchanged.
           foreach (ContainerBase cb in Child.Containers.OrderBy(p=>p.CanvasZIndex))
           {

               cb.InGroupVisibility = Visibility.Collapsed;
               cb.GroupVisibility = Visibility.Visible;
           }
           fc.Child.Width = Child.Width;
           fc.Child.Height = Child.Height;
           fc.Child.Containers = Child.Containers;
           // The handler is detached before the reference is dropped; after this, Dispose finds
           // Child.Containers null and skips clearing it.
           Child.Containers.CollectionChanged -= Containers_CollectionChanged;
           Child.Containers = null;
           fc.CanvasLeft = CanvasLeft;
           fc.CanvasTop = CanvasTop;
           fc.RotateAngle = RotateAngle;
           UndoManager.IsUndoEnable = true;
           return fc;
       }

       /// <summary>
       /// Builds a folder scaled by scale, keeping the side chosen by the alignments fixed. With
       /// Right alignment, a clone at left 10 and width 30 with scale 2 gets 2*(10+30)-30 = 50, so
       /// its right edge moves from 40 to 80.
       /// </summary>
       public FolderContainer tofolder(double scale,HorizontalAlignment halign,VerticalAlignment valign)
       {

           Rect r = rectSize;
           // The group is only enlarged when rectSize reports a margin; adding r.X and r.Y, which
           // are 0 or -40, moves the group left or up.
           if (r != new Rect(new Point(0, 0), new Point(0, 0)))
           {
               CanvasLeft += r.X;
               CanvasTop += r.Y;
               Height += r.Height;
               Width += r.Width;
               Child.Width += r.Width;
               Child.Height += r.Height;
               resizePaper(-r.X, -r.Y);
           }
           FolderContainer fc = new FolderContainer();
           fc.Width = Width * scale;
           fc.Height = Height * scale; 

           ObservableCollection<ContainerBase> temp = new ObservableCollection<ContainerBase>();
           foreach (ContainerBase cb in Child.Containers.OrderBy(p => p.CanvasZIndex))
           {

               cb.InGroupVisibility = Visibility.Collapsed;
               cb.GroupVisibility = Visibility.Visible;
               if (halign == HorizontalAlignment.Right)
               {
                   cb.CanvasLeft = scale * (cb.CanvasLeft + cb.Width) - cb.Width;
               }
               else if (halign == HorizontalAlignment.Center)
               {
                   cb.CanvasLeft = scale * (cb.CanvasLeft + cb.Width / 2) - cb.Width / 2;
               }
               else
               {
                   cb.CanvasLeft = scale * cb.CanvasLeft;
               }
               if (valign == VerticalAlignment.Bottom)
               {
                   cb.CanvasTop = scale * (cb.CanvasTop + cb.Height) - cb.Height;
               }
               else if (valign == VerticalAlignment.Center)
               {
                   cb.CanvasTop = scale * (cb.CanvasTop + cb.Height / 2) - cb.Height / 2;
               }
               else
               {
                   cb.CanvasTop = scale * cb.CanvasTop;
               }
               // The same clone objects are collected in temp, which becomes the folder's child
               // collection.
               temp.Add(cb);
           }
           fc.Child.Containers = temp;
           if (halign == HorizontalAlignment.Right)
           {
               // Keeps the right edge fixed. For a group at 50 with width 100 and scale 2, the
               // folder starts at -50 and ends at 150, as before.
               fc.CanvasLeft = CanvasLeft - ((scale - 1) * Width);
           }
           else if (halign == HorizontalAlignment.Center)
           {
               fc.CanvasLeft = CanvasLeft - ((scale - 1) * Width / 2);
           }
           else
           {
               fc.CanvasLeft = CanvasLeft;
           }
           if (valign == VerticalAlignment.Bottom)
           {
               fc.CanvasTop = CanvasTop - ((scale - 1) * Height);
           }
           else if (valign == VerticalAlignment.Center)
           {
               fc.CanvasTop = CanvasTop - ((scale - 1) * Height / 2);
           }
           else
           {
               fc.CanvasTop = CanvasTop;
           }
        
           fc.Child.Width = Child.Width * scale;
           fc.Child.Height = Child.Height * scale;
           fc.RotateAngle = RotateAngle;
           return fc;
       }
       /// <summary>
       /// 对齐操作实施
       /// </summary>
       private void align(object direct)
       {
           // A property snapshot is taken before any change, so that PropertysChanged after the
           // loop can record the whole alignment as one step.
           UndoableObjectsPropertys uop = new UndoableObjectsPropertys(this, Child.Containers, "CanvasTop", "CanvasLeft", "SkewX", "SkewY", "RotateX", "RotateY", "RotateAngle");
           UndoManager.IsUndoEnable = false;
           this.resizePaper(0, 0);
           string d = ((string)direct).ToLower();
           // Sorts by an edge or centre, keeps the first and last values, and spaces the rest
           // evenly. For tops 0, 10 and 90, step is 45, giving 0, 45 and 90. Each enumeration of
           // the OrderBy sorts the values before the foreach changes any of them.
           if (d.StartsWith("ave"))
           {
               double minvalue = -10000;
               double maxvalue = 10000;
               double step = 0;
               double cur = 0;
               switch (d)
               {
                   case "averagevtop":
                       var avalltop = Child.Containers.OrderBy(p => p.ActualCanvaTop);
                       minvalue = avalltop.First().ActualCanvaTop;
                       maxvalue = avalltop.Last().ActualCanvaTop;
                       // Count minus one is the number of gaps between items; CanAlign keeps this
                       // at two or more.
                       step = (maxvalue - minvalue) / (Helps.Count(avalltop) - 1);
                       cur = 0;
                       foreach (ContainerBase cb in avalltop)
                       {
                           cb.ActualCanvaTop = minvalue + cur * step;
                           cur++;
                       }
                       break;
                   case "averagevcenter":
                       var avallcenter = Child.Containers.OrderBy(p => p.CanvasTop + p.Height / 2);
                       minvalue = avallcenter.First().CanvasTop + avallcenter.First().Height / 2;
                       maxvalue = avallcenter.Last().CanvasTop + avallcenter.Last().Height / 2;
                       step = (maxvalue - minvalue) / (Helps.Count(avallcenter) - 1);
                       cur = 0;
                       foreach (ContainerBase cb in avallcenter)
                       {
                           cb.CanvasTop = minvalue + cur * step - cb.Height / 2;
                           cur++;
                       }
                       break;
                   case "averagevbottom":
                       var avallbottom = Child.Containers.OrderBy(p => p.ActualCanvaTop + p.getRect().Height);
                       minvalue = avallbottom.First().ActualCanvaTop + avallbottom.First().getRect().Height;
                       maxvalue = avallbottom.Last().ActualCanvaTop + avallbottom.Last().getRect().Height;
                       step = (maxvalue - minvalue) / (Helps.Count(avallbottom) - 1);
                       cur = 0;
                       foreach (ContainerBase cb in avallbottom)
                       {
                           cb.ActualCanvaTop = minvalue + cur * step - cb.getRect().Height;
                           cur++;
                       }
                       break;
                   case "averagehleft":
                       var avallleft = Child.Containers.OrderBy(p => p.ActualCanvaLeft);
                       minvalue = avallleft.First().ActualCanvaLeft;
                       maxvalue = avallleft.Last().ActualCanvaLeft;
                       step = (maxvalue - minvalue) / (Helps.Count(avallleft) - 1);
                       cur = 0;
                       foreach (ContainerBase cb in avallleft)
                       {
                           cb.ActualCanvaLeft = minvalue + cur * step;
                           cur++;
                       }
                       break;
                   case "averagehcenter":
                       var avallhcenter = Child.Containers.OrderBy(p => p.CanvasLeft + p.Width / 2);
                       minvalue = avallhcenter.First().CanvasLeft + avallhcenter.First().Width / 2;
                       maxvalue = avallhcenter.Last().CanvasLeft + avallhcenter.Last().Width / 2;
                       step = (maxvalue - minvalue) / (Helps.Count(avallhcenter) - 1);
                       cur = 0;
                       foreach (ContainerBase cb in avallhcenter)
                       {
                           cb.CanvasLeft = minvalue + cur * step - cb.Width / 2;
                           cur++;
                       }
                       break;
                   case "averagehright":
                       var avallright = Child.Containers.OrderBy(p => p.ActualCanvaLeft + p.getRect().Width);
                       minvalue = avallright.First().ActualCanvaLeft + avallright.First().getRect().Width;
                       maxvalue = avallright.Last().ActualCanvaLeft + avallright.Last().getRect().Width;
                       step = (maxvalue - minvalue) / (Helps.Count(avallright) - 1);
                       cur = 0;
                       foreach (ContainerBase cb in avallright)
                       {
                           cb.ActualCanvaLeft = minvalue + cur * step - cb.getRect().Width;
                           cur++;
                       }
                       break;
               }
           }
           else
           {
               // Aligns each clone to the group frame using its rectangle. For "right" with Width
               // 200, r.X -5 and r.Width 50, r.Right is 45, so CanvasLeft becomes 155 and the
               // rectangle spans 150 to 200.
               foreach (ContainerBase cb in Child.Containers)
               {
                   var r = cb.getRect();
                   switch (d)
                   {
                       //水平对齐
                       case "left":
                           cb.CanvasLeft = -r.X;
                           break;
                       case "center":
                           cb.CanvasLeft = (this.Width - cb.Width) / 2;
                           break;
                       case "right":
                           cb.CanvasLeft = this.Width - r.Right;
                           break;
                       //垂直对齐
                       case "top":
                           cb.CanvasTop = -r.Y;
                           break;
                       case "middle":
                           // "middle" uses the height field, while "bottom" uses the Height
                           // property.
                           cb.CanvasTop = ( height - cb.Height) / 2;
                           break;
                       case "bottom":
                           cb.CanvasTop = (Height - r.Bottom);
                           break;
                       default:
                           // An unknown direction shows this message once per clone, and no clone
                           // is moved.
                           MessageBox.Show("参数错误!");
                           break;

                   }
               }

           }
           UndoManager.IsUndoEnable = true;
           uop.PropertysChanged();
           // After the undo entry is recorded, the aligned clone geometry is copied back to the
           // base elements.
           this.UpdateBase(false);
       }

       /// <summary>
       /// Handles clones that are added. The first clone sizes the group to its rectangle and
       /// resets the group's rotation and skew. Each later clone is converted to group-local
       /// coordinates, and the group grows to cover it. Removals are not handled here.
       /// </summary>
       void Containers_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
       {
           UndoManager.IsUndoEnable = false;
           if (e.Action == NotifyCollectionChangedAction.Add)
           {
               ContainerBase cb = e.NewItems[0] as ContainerBase;
               if (this.Child.Containers.Count == 1)//看是不是第一次加入这个集合
               {
                   // The group restarts unrotated, because the clones already carry any angle
                   // folded in by UpdateBase.
                   this.RotateAngle = 0;
                   this.SkewX = 0;
                   this.SkewY = 0;
                   var r = cb.getRect();
                   this.width = r.Width;
                   this.height = r.Height;
                   this.Child.Width = r.Width;
                   this.Child.Height = r.Height;
                   // The group is placed at the clone's rectangle origin, and the clone is offset
                   // by -r.X and -r.Y, so its rectangle starts at (0,0) inside the group.
                   this.CanvasLeft = cb.CanvasLeft+r.X;
                   this.CanvasTop = cb.CanvasTop+r.Y;
                   cb.CanvasLeft = -r.X;
                   cb.CanvasTop = -r.Y;
               }
               else
               {
                   // When the group width and the inner width differ after rounding to whole
                   // units, resizePaper(0, 0) runs before the new clone is measured.
                   if (Math.Round(Width, 0) != Math.Round(Child.Width, 0))
                   {
                       resizePaper(0, 0);
                   }

                   var r = cb.getRect();
                   // The clone arrives in canvas coordinates; subtracting the group position makes
                   // it group-local.
                   cb.CanvasLeft = cb.CanvasLeft - this.CanvasLeft;
                   cb.CanvasTop = cb.CanvasTop - this.CanvasTop;
                   // Shifts the group left or up when the clone pokes out. For a group at
                   // (100,100), 50x50, and a clone at canvas (80,120) with r at (0,0) and size
                   // 30x20, the local position is (-20,20): the group moves to left 80, its width
                   // becomes 70, and resizePaper(20,0) follows.
                   this.CanvasLeft = CanvasLeft - Math.Max(-r.X - cb.CanvasLeft, 0);
                   this.CanvasTop = CanvasTop - Math.Max(-r.Y - cb.CanvasTop, 0);
                   this.Width = this.Width + Math.Max(-r.X - cb.CanvasLeft, 0);
                   this.Height = this.Height + Math.Max(-r.Y - cb.CanvasTop, 0);
                   if (cb.CanvasLeft < 0)
                   {
                       // With a negative local position, the width covers either the clone's width
                       // or the current width, rounded to a whole number.
                       this.Width = Math.Round(Math.Max(r.Width, Width), 0);
                   }
                   else
                   {

                       // Otherwise the width also covers the clone's right edge. In the example,
                       // the height becomes max(20+20+0, 50) = 50.
                       this.Width =Math.Round( Math.Max(Math.Max(r.Width + cb.CanvasLeft+r.X, Width), r.Width),0);
                   }
                   if (cb.CanvasTop < 0)
                   {
                       this.Height = Math.Round(Math.Max(r.Height, Height), 0);
                   }
                   else
                   {

                       this.Height = Math.Round(Math.Max(Math.Max(r.Height + cb.CanvasTop+r.Y, Height), r.Height),0);
                   }
                   this.Child.Width = width;
                   this.Child.Height = height;
                   resizePaper(Math.Max(-r.X - cb.CanvasLeft, 0), Math.Max(-r.Y - cb.CanvasTop, 0));
               }
           }
           // Refreshing the command's can-execute state lets the "ave" commands enable once three
           // clones exist.
           UndoManager.IsUndoEnable = true;
           (this.AlignCommand as ExcuteParaCommand).RaiseCanExecuteChanged(true);
       }

       /// <summary>
       /// 外部修改图元后相应的修改组内元素
       /// </summary>
       public void OPContainer(ContainerBase cb)
       {
                // A member that is already in the group is removed, but only while at least three
                // members remain, so a group keeps at least two. UpdateBase syncs the geometry
                // first; the clone is removed at the shared index, and removing the base element
                // then rebuilds all clones.
                if(this.BaseContainers.Contains(cb))
                {
                    if (Helps.Count(this.BaseContainers) < 3)
                    {
                        return;
                    }
                    this.UpdateBase(false);
                    cb.InGroupVisibility = Visibility.Collapsed;
               
                    this.Child.Containers.RemoveAt(this.BaseContainers.IndexOf(cb));
                    this.BaseContainers.Remove(cb);

                    return;
                }
               
           //更改z-index
           int i = 0;
           // Finds the first member whose z-index is at least cb's. For z-indices 1, 4 and 7 and a
           // new z-index of 5, i is 2.
           foreach (ContainerBase c in (this.BaseContainers)) //不能用linq
           {
               if (cb.CanvasZIndex <= c.CanvasZIndex)
               {
                     break;
               }
               i++;
           }
           // Add appends cb and its clone at the end; both are then moved to i, giving the order
           // 1, 4, 5, 7.
           this.BaseContainers.Add(cb);
           this.BaseContainers.Move(this.BaseContainers.Count - 1, i);
           this.Child.Containers.Move(this.Child.Containers.Count - 1, i);
       }
       /// <summary>
       /// Group容器的析构方法
       /// 1、释放base集合上的所有事件（集合事件）
       /// 2、释放Child.containers集合上的所有事件（集合事件）
       /// </summary>
       private bool _isContainerDisposed;

       /// <summary>
       /// Skips disposal while the group is still in the undo list, and runs only once because of
       /// the flag.
       /// </summary>
       protected override void Dispose(bool disposing)
       {
           if (IsInUndolist)
           {
               return ;
           }
           if (_isContainerDisposed)
           {
               return;
           }
           if (!_isContainerDisposed)
           {
               _isContainerDisposed = true;
               if (disposing)
               {
                   if (this.BaseContainers != null)
                   {
                       // Handlers are detached before clearing, so Clear does not trigger a clone
                       // rebuild or a group resize.
                       BaseContainers.CollectionChanged -= BaseContainers_CollectionChanged;
                       BaseContainers.Clear();
                       BaseContainers = null;
                   }
                   if (Child == null)
                   {
                       // When Child is already null, the method returns here, before base.Dispose.
                       return;
                   }
                   if (Child.Containers != null)
                   {
                       Child.Containers.CollectionChanged -= Containers_CollectionChanged;
                       Child.Containers.Clear();
                       
                   }
                   Child.Containers = null;
                   Child.Dispose();
                   Child = null;
               }

               base.Dispose(disposing);
           }

       }
       /// <summary>
       /// Disposes the group once UndoManager.IsCanDispose reports 1 or less. IsInUndolist is
       /// cleared first, because Dispose returns early while it is set.
       /// </summary>
       public  void DisposeFromUndolist()
       {
           if (_isContainerDisposed)
           {
               return;
           }
           int flag = UndoManager.IsCanDispose(this);
           if (flag > 1)
           {
               return;
           }     
           
               IsInUndolist = false;
               Dispose(true);       
           
       }
    }
}
