/*
 * Imports media files, office documents, saved works and chosen library resources into the editor,
 * either as new papers or as containers on the current paper. A local file goes through
 * insertbyinfocreatepaperorlayer, which branches on its kind: images are copied into the working
 * image folder under a GUID name, while PDF and Word files are rendered to page images in the
 * "mett" work folder and moved into that image folder page by page. Resources picked in a resource
 * window come back through resourceWindow_Closed, which reuses already loaded items, loads stored
 * images, or downloads and unzips the rest. The static LayouterImages list is shared by all of
 * these and is searched by ID or by local path, length and resource type to avoid loading the same
 * image twice.
 */
using GeneralInterFace;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Browser;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Threading;
using ImageTools.IO.Gif;
using System.Runtime.Serialization.Json;
using System.Runtime.InteropServices;
using System.Windows.Resources;
using System.ComponentModel.DataAnnotations;
using ImageTools;
using ImageTools.IO.Png;
using ValriLia.Web.Models;
using ValriLia;
using ValriLia.Web;

namespace ValriLia
{
    public partial class MoldViewModel : UndoableViewModelBase<ContainerBase>
    {
        /// <summary>
        /// Inserts one local file. With isaddpaper true each loaded image, media or page becomes a
        /// new Paper of the given size; otherwise it becomes a container added at offset. Every
        /// exit, including the early returns, runs the finally block, which empties the "mett" work
        /// folder and hides the loader; any exception is reduced to a message naming the file.
        /// </summary>
        private void insertbyinfocreatepaperorlayer(bool isaddpaper, double paperwidth, double paperheight, int offset, FileInfo file)
        {
            try
            {
                if (Helps.IsImage(file.Extension))
                {
                    // Maps the file's extension onto the two stored formats. For example ".TIFF"
                    // becomes ".tiff" and then ".jpg", ".png" stays as it is, and any other image
                    // extension such as ".gif" falls to ".jpg" in the next check.
                    var exsion = file.Extension.ToLower().Replace(".jpeg", ".jpg").Replace(".bmp", ".jpg").Replace(".tiff", ".jpg").Replace(".tif", ".jpg");
                    if (exsion != ".jpg" && exsion != ".png")
                    {
                        exsion = ".jpg";
                    }
                    // A new GUID name keeps the working copy from clashing with earlier imports of
                    // files that share a name.
                    string filename = Guid.NewGuid().ToString() + exsion;
                    ResourceTypeEnum rt = ValriLia.Web.Models.ResourceTypeEnum.Image;
                    #region 已经上传到编辑器中待编辑面积

                    // A file already imported counts as present when an entry has the same local
                    // path, the same byte length and the same resource type; such a file skips the
                    // copy and is reused in the branches further down.
                    if (!IsInLayouterImages(file, rt))
                    {
                    #endregion

                        #region 原始图片保存路径中的直接用
                        // A file already in the resource image folder is used where it is, with no
                        // copy and no GUID name. The comparison ignores case but expects a
                        // backslash separator.
                        if (file.DirectoryName.ToLower() == Config.resourcePath.ToLower() + @"\image" && Helps.IsImage(file.Extension))
                        {
                            BaseImage im = new BaseImage(file.Name, rt);
                            im.LocalFileName = file.FullName;
                            im.Length = file.Length;
                            MoldViewModel.AddToLayouterImages(im);
                            if (isaddpaper)
                            {
                                // Undo history is cleared before a new paper, and IsIniting is
                                // raised only around adding it.
                                UndoManager.ClearAll();
                                UndoManager.IsIniting = true;
                                var np = new Paper(im, false, paperwidth, paperheight);
                                Papers.Add(np);
                                UndoManager.IsIniting = false;
                            }
                            else
                                AddContainer(CreateContainer(im), new Point(), offset, true);
                            return;
                        }
                        #endregion
                        // The size limit passed to the copy: 0 when adding a paper whose width is
                        // NaN, otherwise the larger paper side (an 800 by 600 paper gives 800),
                        // and GlobalConfig.FixPX for a plain insert.
                        var insertresult = LoadUtils.InsertImageFromFileInfo(file, filename, rt, isaddpaper && double.IsNaN(paperwidth) ? 0 : isaddpaper ? (int)Math.Max(paperwidth, paperheight) : GlobalConfig.FixPX, false);

                        #region 获取成功移动到工作目录下进行后续操作
                        // The copy counts as usable when the result is above 0.9, but also
                        // whenever FixPX is not -1 or a paper is being added. In those cases the
                        // 0, -1 and cut-dialog branches below are never reached, whatever the
                        // result.
                        if (insertresult > 0.9 || GlobalConfig.FixPX != -1 || isaddpaper)
                        {
                            var baseimage = new BaseImage(filename, rt);
                            baseimage.LocalFileName = file.FullName; baseimage.Length = file.Length;
                            // A zero width or height after loading is taken as a failed load; the
                            // image is dropped and nothing is added.
                            if (baseimage.Width == 0 || baseimage.Height == 0)
                            {
                                MessageBox.Show("您的内存不足，无法加载图片!重启软件后再试看看！");
                                baseimage = null;
                            }
                            else
                            {
                                MoldViewModel.AddToLayouterImages(baseimage);
                                if (isaddpaper)
                                {
                                    UndoManager.ClearAll();
                                    UndoManager.IsIniting = true;
                                    var np = new Paper(baseimage, false, paperwidth, paperheight);
                                    Papers.Add(np);
                                    UndoManager.IsIniting = false;
                                }
                                else
                                    AddContainer(CreateContainer(baseimage), new Point(), offset, true);
                            }

                        }
                        #endregion
                        #region 图片需要压缩，用户选择后进行压缩
                        else if (insertresult == 0)
                        {
                           MessageBox.Show("错误的文件格式或文件为空！");
                          
                        }
                        else if (insertresult == -1)
                        {
                            MessageBox.Show("文件过大！");

                        }
                        else
                        {
                            // The remaining result values go to the cut dialog together with the
                            // GUID target name. The image is only read back from that name once
                            // the dialog closes.
                            var icc = new ImageCutControl(filename, file.FullName, file.Extension, file.Length, insertresult, ResourceTypeEnum.Image) { };
                            EventHandler windowcloseevent = null;
                            // The handler detaches itself first, so it runs only once for this
                            // dialog. It then repeats the same zero-size check and
                            // paper-or-container choice as the direct path above.
                            windowcloseevent = (closedsender, closedargs) =>
                            {
                                icc.Closed -= windowcloseevent;
                                icc = null;
                                var image = new BaseImage(filename, rt);
                                if (image.Width == 0 || image.Height == 0)
                                {
                                    MessageBox.Show("您的内存不足，无法加载图片!重启软件后再试看看！");
                                    image = null;
                                }
                                else
                                {
                                    MoldViewModel.AddToLayouterImages(image);
                                    if (isaddpaper)
                                    {
                                        UndoManager.ClearAll();
                                        UndoManager.IsIniting = true;
                                        var np = new Paper(image, false, paperwidth, paperheight);
                                        Papers.Add(np);
                                        UndoManager.IsIniting = false;
                                    }
                                    else
                                        AddContainer(CreateContainer(image), new Point(), offset, true);
                                }
                            };
                            icc.Closed += windowcloseevent;
                            icc.ShowDialog();
                    
                        }
                        #endregion
                    }
                    #region　已经上传过啦
                    else if (isaddpaper)
                    {
                        // The reused image from isuploaded goes straight into a new paper, with
                        // true as the second argument, and without the undo reset the other paths
                        // apply.
                        Papers.Add(new Paper(isuploaded(file, ResourceTypeEnum.Image), true, paperwidth, paperheight));
                    }
                    else
                    {
                        AddContainer(CreateContainer(isuploaded(file, ResourceTypeEnum.Image)), new Point(), offset, true);
                    }

                    #endregion
                }
                #region 视频格式
                else if (Helps.IsMedia(file.Extension))
                {
                    // initMedia returning null ends the import quietly, with no message.
                    var media = Helps.initMedia(file);
                    if (media == null)
                        return; //如果非视频媒体文件
                    LayouterMedias.Add(media);
                    if (isaddpaper)
                    {
                        UndoManager.ClearAll();
                        UndoManager.IsIniting = true;
                        var np = new Paper(media, paperwidth, paperheight);
                        // The media paper is fitted to the screen before it is added to Papers.
                        paperfittoscreen(np);
                        Papers.Add(np);
                        UndoManager.IsIniting = false;
                    }
                    else
                        AddContainer(CreateContainer(media), new Point(), offset, true);
                }
                #endregion
                else if (file.Extension.ToLower() == ".pdf")
                {
                    Random rd = new Random();
                    // Work folder name: "pdfin", a timestamp and a random number from 1000 to
                    // 9999, so two imports in the same second are unlikely to share a folder.
                    string currentfolder = "pdfin" + DateTime.Now.ToString("yyyyMMddHmmss") + rd.Next(1000, 9999);
                    bool iss = LoadUtils.pdftoimages(file.FullName, currentfolder);
                    if (iss)
                    {
                        #region 裁切页面

                        // Trimmed pages go to a second folder, named by putting "a" in front of
                        // the first one.
                        string currentfolder2 = "a" + currentfolder;
                        if (LoadUtils.trimimages(currentfolder, currentfolder2))
                        {
                            // Only the count of .jpg files is used from this listing. The pages
                            // themselves are opened by building the expected name folder-name plus
                            // page number, so numbering has to run from 1 with no gaps.
                            string patht = LoadUtils.getfilepath(currentfolder2, "mett");
                            var filestr = Directory.EnumerateFiles(patht, "*.jpg", SearchOption.TopDirectoryOnly);
                            int numstr = Helps.Count(filestr);
                            // At most 20 pages are imported; for example, a 35-page file yields
                            // pages 1 to 20 and a notice is shown.
                            if (numstr > 20)
                            {
                                numstr = 20;
                                MessageBox.Show("页数太多，只截取前20页");
                            }
                            #region 是否保留白色的边
                            bool isbaise = false;
                            // The margin question is asked only when adding papers, because the &&
                            // skips MessageBox.Show otherwise; for plain inserts isbaise stays
                            // false.
                            if (isaddpaper && MessageBox.Show("是否保留页面白色页边距？", "请确认", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                            {
                                isbaise = true;
                            }
                            #endregion
                            for (int xx = 1; xx <= numstr; xx++)
                            {
                                // Page file names follow the pattern folder name plus page number,
                                // for example the folder name followed by "3.jpg" for page 3.
                                string oldname = currentfolder + xx + ".jpg";
                                string oldfile = LoadUtils.MakeFolderPath("mett") + @"\" + currentfolder2 + @"\" + oldname;
                                string newfilename = Guid.NewGuid().ToString() + ".jpg";
                                string newfile = LoadUtils.MakeFolderPath("image") + @"\" + newfilename;
                                // The page is moved rather than copied into the image folder under
                                // a new GUID name, so the finally block's cleanup of "mett" does
                                // not remove it.
                                File.Move(oldfile, newfile);
                                var baseimage = new BaseImage(newfilename, ResourceTypeEnum.Image);
                                if (baseimage.Width == 0 || baseimage.Height == 0)
                                {
                                    MessageBox.Show("您的内存不足，无法加载图片!重启软件后再试看看！");
                                    baseimage = null;
                                }
                                else
                                {
                                    MoldViewModel.AddToLayouterImages(baseimage);
                                    if (isaddpaper)
                                    {
                                        // Both choices use the trimmed page. Keeping the white
                                        // margin only changes the Paper argument from 0 to 15 and
                                        // skips the undo reset and the fit to screen.
                                        if (isbaise)
                                        {
                                            Papers.Add(new Paper(baseimage, 15));
                                        }
                                        else
                                        {
                                            UndoManager.ClearAll();
                                            UndoManager.IsIniting = true;
                                            var np = new Paper(baseimage, 0);
                                            paperfittoscreen(np);
                                            Papers.Add(np);
                                            UndoManager.IsIniting = false;
                                        }
                                    }
                                    else
                                        AddContainer(CreateContainer(baseimage), new Point(), offset, true);
                                }
                            }
                            Loader.HideLoading();
                        }
                        else
                        {
                            // When trimming fails, a message stays in the loading mask and, after
                            // 200 ms, the mold is reset to the fixed size shown.
                            Loader.ShowLoadingImageMask("去除白色边失败");
                            UIHelper.SetTimeout(200, () =>
                            {
                                MoldType ms = new MoldType() { Width = 1080, Height = 1920, Margin = 0, DW = "像素", DPI = 72, };
                                changeMold(ms);
                            });
                        }
                        #endregion
                    }
                    else
                    {
                        // The same delayed mold reset follows a failed PDF conversion.
                        Loader.ShowLoadingImageMask("导入失败");
                        UIHelper.SetTimeout(200, () =>
                        {
                            MoldType ms = new MoldType() { Width = 1080, Height = 1920, Margin = 0, DW = "像素", DPI = 72, };
                            changeMold(ms);
                        });
                    }

                }
                else if (file.Extension.ToLower() == ".doc" || file.Extension.ToLower() == ".docx")
                {
                    Random rd = new Random();
                    string currentfolder = "docin" + DateTime.Now.ToString("yyyyMMddHmmss") + rd.Next(1000, 9999);
                    // A document that another program still has open is refused before any
                    // conversion starts.
                    if (Helps.FileIsUsed(file.FullName))
                    {
                        MessageBox.Show("文件正被别的程序编辑，请关闭文件再打开.");
                        return;
                    }
                    bool iss = LoadUtils.doctoimages(file.FullName, currentfolder);
                    if (iss)
                    {
                        // For Word files the question is asked even for plain inserts. OK imports
                        // the untrimmed pages from the first folder, while Cancel runs the
                        // trimming branch below.
                        if (MessageBox.Show("是否保留页面白色页边距？", "请确认", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                        {
                            string patht = LoadUtils.getfilepath(currentfolder, "mett");
                            var filestr = Directory.EnumerateFiles(patht, "*.jpg", SearchOption.TopDirectoryOnly);
                            int numstr = Helps.Count(filestr);
                            if (numstr > 20)
                            {
                                numstr = 20;
                                MessageBox.Show("页数太多，只截取前20页");
                            }
                            for (int xx = 1; xx <= numstr; xx++)
                            {
                                string oldname = currentfolder + xx + ".jpg";
                                string oldfile = patht + @"\" + oldname;
                                string newfilename = Guid.NewGuid().ToString() + ".jpg";
                                string newfile = LoadUtils.MakeFolderPath("image") + @"\" + newfilename;
                                File.Move(oldfile, newfile);
                                var baseimage = new BaseImage(newfilename, ResourceTypeEnum.Image);
                                if (baseimage.Width == 0 || baseimage.Height == 0)
                                {
                                    MessageBox.Show("您的内存不足，无法加载图片!重启软件后再试看看！");
                                    baseimage = null;
                                }
                                else if (baseimage.Width < 10 || baseimage.Height < 10)
                                {
                                    continue;
                                }
                                else
                                {
                                    MoldViewModel.AddToLayouterImages(baseimage);
                                    if (isaddpaper)
                                    {
                                        UndoManager.ClearAll();
                                        UndoManager.IsIniting = true;
                                        var np = new Paper(baseimage, 0);
                                        paperfittoscreen(np);
                                        Papers.Add(np);
                                        UndoManager.IsIniting = false;
                                    }
                                    else
                                        AddContainer(CreateContainer(baseimage), new Point(), offset, true);
                                }
                            }
                        }
                        else
                        {
                            #region 裁切页面

                            // Same trimming flow as the PDF branch, plus the skip for pages under
                            // 10 pixels.
                            string currentfolder2 = "a" + currentfolder;
                            if (LoadUtils.trimimages(currentfolder, currentfolder2))
                            {
                                string patht = LoadUtils.getfilepath(currentfolder2, "mett");
                                var filestr = Directory.EnumerateFiles(patht, "*.jpg", SearchOption.TopDirectoryOnly);
                                int numstr = Helps.Count(filestr);
                                if (numstr > 20)
                                {
                                    numstr = 20;
                                    MessageBox.Show("页数太多，只截取前20页");
                                }
                                for (int xx = 1; xx <= numstr; xx++)
                                {
                                    string oldname = currentfolder + xx + ".jpg";
                                    string oldfile = LoadUtils.MakeFolderPath("mett") + @"\" + currentfolder2 + @"\" + oldname;
                                    string newfilename = Guid.NewGuid().ToString() + ".jpg";
                                    string newfile = LoadUtils.MakeFolderPath("image") + @"\" + newfilename;
                                    File.Move(oldfile, newfile);
                                    var baseimage = new BaseImage(newfilename, ResourceTypeEnum.Image);
                                    if (baseimage.Width == 0 || baseimage.Height == 0)
                                    {
                                        MessageBox.Show("您的内存不足，无法加载图片!重启软件后再试看看！");
                                        baseimage = null;
                                    }
                                    else if (baseimage.Width < 10 || baseimage.Height < 10)
                                    {
                                        continue;
                                    }
                                    else
                                    {
                                        MoldViewModel.AddToLayouterImages(baseimage);
                                        if (isaddpaper)
                                        {
                                            UndoManager.ClearAll();
                                            UndoManager.IsIniting = true;
                                            var np = new Paper(baseimage, 0);
                                            paperfittoscreen(np);
                                            Papers.Add(np);
                                            UndoManager.IsIniting = false;
                                        }
                                        else
                                            AddContainer(CreateContainer(baseimage), new Point(), offset, true);
                                    }
                                }
                            }
                            else
                            {
                                Loader.ShowLoadingImageMask("去除白色边失败");
                                UIHelper.SetTimeout(200, () =>
                                {
                                    MoldType ms = new MoldType() { Width = 1080, Height = 1920, Margin = 0, DW = "像素", DPI = 72, };
                                    changeMold(ms);
                                });
                            }
                            #endregion
                        }
                    }
                    else
                    {
                        Loader.ShowLoadingImageMask("导入失败");
                        UIHelper.SetTimeout(200, () =>
                        {
                            MoldType ms = new MoldType() { Width = 1080, Height = 1920, Margin = 0, DW = "像素", DPI = 72, };
                            changeMold(ms);
                        });
                    }
                }
                else
                {
                    // Extensions that match none of the handled kinds end in the same failure
                    // message and mold reset.
                    Loader.ShowLoadingImageMask("导入失败");
                    UIHelper.SetTimeout(200, () =>
                    {
                        MoldType ms = new MoldType() { Width = 1080, Height = 1920, Margin = 0, DW = "像素", DPI = 72, };
                        changeMold(ms);
                    });
                }
            }
            catch
            {
                MessageBox.Show(string.Format("{0}添加错误！", file.Name));

            }
            finally
            {
                LoadUtils.DeleteFilesAndFolders("mett");
                Loader.HideLoading();
            }
        }

        /// <summary>
        /// Loads a saved work: the file is unzipped into a Paper and added as a group at the given
        /// position.
        /// </summary>
        public void inserttbi(FileInfo file, Point position)
        {
           
                Paper paper = ZipOp.UnZip(file.OpenRead(), new Paper()) as Paper;
            
            addGroup(paper, position, true);
        }

        /// <summary>
        /// Loads a single container saved as JSON and adds it straight to Containers, without going
        /// through AddContainer.
        /// </summary>
        public void inserttbt(FileInfo file)
        {
            using (Stream filestream = file.OpenRead())
            {
                DataContractJsonSerializer json = new DataContractJsonSerializer(typeof(ContainerBase));

                ContainerBase ib = json.ReadObject(filestream) as ContainerBase;
                // The container is set to Collapsed for InGroupVisibility before it is added.
                ib.InGroupVisibility = Visibility.Collapsed;
                Containers.Add(ib);

            }
        }

      
        /// <summary>
        /// Shared Closed handler for every resource window opened by addResource and
        /// addMediaResource. It detaches itself at once, so a window reused later does not run the
        /// handler twice. Only a true dialog result leads to an insert.
        /// </summary>
        private void resourceWindow_Closed(object sender, EventArgs e)
        {
            var window = sender as FloatableWindow;
            window.Closed -= resourceWindow_Closed;
            try
            {
                if (window.DialogResult.GetValueOrDefault(false) && window.DialogResult.HasValue)
                {
                    // IsIniting is set here and cleared in the finally block.
                    UndoManager.IsIniting = true;
                    // ResultFile is cleared on the window after being read, so the window does not
                    // keep the picked resource.
                    var resultFile = ((window as IResourceDialog).ResultFile);
                    (window as IResourceDialog).ResultFile = null;
                    IResource image = null;
                    #region 使用加载后的资源
                    #region 图片
                    // For image and media results, an item already loaded with the same ID is
                    // reused; only when none exists is the dialog's item added to the shared list.
                    if (resultFile is BaseImageInit)
                    {
                        image = GetImage(resultFile.ID, true);
                        if (image == null)
                        {
                            image = new BaseImage(resultFile as BaseImageInit);
                            LayouterImages.Add(image as BaseImage);
                        }
                    }

                    else if (resultFile is BaseImage)
                    {
                        image = GetImage((resultFile as BaseImage).ID, true);
                        if (image == null)
                        {
                            image = resultFile as BaseImage;
                            LayouterImages.Add(image as BaseImage);
                        }
                    }
                    #endregion
                    #region 视频
                    else if (resultFile is MediaResource)
                    {
                        image = GetMedia((resultFile as MediaResource).ID, true);
                        if (image == null)
                        {
                            image = resultFile as MediaResource;
                            LayouterMedias.Add(image as MediaResource);
                        }
                    }
                    #endregion
                    #region 本地文件
                    else if (resultFile is FileInfoResource)
                    {
                        // A picked local file goes through AddImagesByDrop as a plain insert with
                        // NaN sizes. The early return still runs the finally block, so IsIniting
                        // is reset.
                        var files = new FileInfo[] { (resultFile as FileInfoResource).FI };
                        AddImagesByDrop(files,false,double.NaN,double.NaN);
                        files[0] = null; (resultFile as FileInfoResource).FI = null; resultFile = null;
                        files = null;
                        return;
                    }
                    #endregion
                    #region 作品
                    else if (resultFile is Paper)
                    {
                        // The work is deep-cloned before grouping, so the added group does not
                        // share objects with the window's copy.
                        Paper paper = Helps.DeepClone<Paper>(resultFile as Paper);
                        addGroup(paper, new Point(), false);
                        return;

                    }
                    #endregion
                    #region 矢量
                    else if (resultFile is VectorResource)
                    {
                        image = GetVector(resultFile as VectorResource);
                    }
                    #region 路径
                    else if (resultFile is PathResource)
                    {
                        image = GetPath(resultFile as PathResource);
                    }
                    #endregion
                    else
                    {

                        // Results of another kind are looked up as an image when DataType is 1 and
                        // as a vector otherwise.
                        if ((resultFile as ResourceData).DataType == 1)
                        {
                   
                            image = GetImage(resultFile.ID, true);
                     
                        }
                        else
                        
                            image = GetVector(resultFile.ID, true);
                    }
                    #endregion

                    #endregion
                    #region 远程模板、作品……
                    // Nothing loaded locally: image and mask resources are first tried from local
                    // storage. If that fails, or the resource is of another type, it is
                    // downloaded.
                    if (image == null)
                    {
                        var datatype=(ResourceTypeEnum)(resultFile as ResourceData).DataType.Value;
                        if(datatype==ResourceTypeEnum.ImageMask || datatype==ResourceTypeEnum.Image)
                        {
                            image = LoadUtils.GetStorageBaseImage(resultFile.ID, datatype);
                            if(image!=null)
                            {

                                // The stored image takes the ID, user name and resource type of
                                // the picked item before being registered and placed.
                                image.ID = resultFile.ID;
                                image.UserName = resultFile.UserName;
                                (image as BaseImage).RT = datatype;
                                layouterImages.Add(image as BaseImage);
                                AddContainer(CreateContainer(image), new Point(), 0, true);
                                return;
                            }
                        }
                        var idl = new ResourceDownloader(resultFile.ID, (ResourceTypeEnum)(resultFile as ResourceData).DataType.Value + "");
                        // The completion handler unzips the download according to datatype, and
                        // any type not listed is read as a Paper and grouped. It may run after the
                        // finally block below has already cleared IsIniting.
                        idl.downloadCompleted += (ss, ee) =>
                        {



                            Loader.HideLoading();
                            if (ee.Result != null)
                                if (datatype==ResourceTypeEnum.Image || datatype==ResourceTypeEnum.ImageMask)

                                {

                                    var baseimage = ZipOp.UnZip(ee.Result, new BaseImage(resultFile as ResourceData)) as BaseImage;
                                    baseimage.RT = datatype;
                                    // An empty user name in the unzipped data is filled from the
                                    // picked item; the same is done for media, vectors and paths
                                    // below.
                                    if (baseimage.UserName == "")
                                    {
                                        baseimage.UserName = resultFile.UserName;
                                    }
                                    layouterImages.Add(baseimage);
                                    AddContainer(CreateContainer(baseimage), new Point(), 0, true);
                                }

                                else if (datatype == ResourceTypeEnum.MediaResource)
                                {
                                    image = ZipOp.UnZip(ee.Result, new MediaResource(resultFile as ResourceData)) as MediaResource;
                                    if (image.UserName == "")
                                    {
                                        image.UserName = resultFile.UserName;
                                    }
                                    LayouterMedias.Add(image as MediaResource);
                                    AddContainer(new MediaContainer(image as MediaResource), new Point(), 0, true);
                                }


                                else if (datatype==ResourceTypeEnum.Vector)
                                {
                                    var vector = ZipOp.UnZip(ee.Result, new VectorResource()) as VectorResource;
                                    if (vector.UserName == "")
                                    {
                                        vector.UserName = resultFile.UserName;
                                    }
                                    VectorResources.Add(vector);
                                    AddContainer(CreateContainer(vector), new Point(), 0, true);
                                }

                                else if (datatype == ResourceTypeEnum.Path)
                                {
                                    var path = ZipOp.UnZip(ee.Result, new PathResource()) as PathResource;
                                    if (path.UserName == "")
                                    {
                                        path.UserName = resultFile.UserName;
                                    }
                                    PathResources.Add(path );
                                    AddContainer(CreateContainer(path), new Point(), 0, true);
                                }

                                else
                                {

                                    var paper = ZipOp.UnZip(ee.Result, new Paper()) as Paper;
                                    addGroup(paper, new Point(), false);
                                }
                            else
                                Loader.ShowInfo("加载错误：" + ee.ErrorMessage, 2);
                        };

                        // Official shared resources are started with true, and everything else
                        // with false.
                        if (resultFile is ResourceData)
                        {
                            if ((resultFile as ResourceData).SharedStatus == (int)ResourceState.OfficialResource)
                            {
                                
                                    idl.Start(true);
                            }
                            else
                            {
                                idl.Start(false);
                            }
                        }
                        else
                            idl.Start(false);


                        // The progress loader is shown only while the download is still pending or
                        // loading after Start returns.
                        if (idl != null && (idl.Status == FileDownLoadStatus.Pending || idl.Status == FileDownLoadStatus.Loading))
                        {
                            Loader.ShowLoading(new ProgressLoading(idl,true));
                        }
                    }
                    #endregion
                    #region 可以显示
                    else
                        AddContainer(MoldViewModel.CreateContainer(image), new Point(),0,true);
                    #endregion

                }
            }
            finally
            {
                // Runs on every exit, including the early returns above. A LoadResourceWindow is
                // disposed here.
                UndoManager.IsIniting = false;
                if (window is LoadResourceWindow)
                {
                    (window as LoadResourceWindow).Dispose();
                    window = null;
                       new LoadResourceWindow("aa");        
                }
                window = null;
            }
        }

      

        #region gif格式
        /// <summary>
        /// Previews a GIF in a 500 by 400 control inside a confirmation dialog. The image is passed
        /// to LoadImage only when the user confirms.
        /// </summary>
        public void insertgif(FileInfo file)
        {
            // The GIF decoder is registered before SetSource so that ImageTools can decode the
            // stream.
            ImageTools.IO.Decoders.AddDecoder<GifDecoder>();
            ImageTools.ExtendedImage image = new ImageTools.ExtendedImage();
            image.SetSource(file.OpenRead());

            ImageTools.Controls.AnimatedImage gifui = new ImageTools.Controls.AnimatedImage();
            gifui.Source = image;


            string msg = "加载gif？";

            var us = new UserControl { Width = 500, Height = 400, Content = gifui };




            Loader.ShowOpDialog(msg, us, (load) =>
            {

                    LoadImage(image,false);
            }, "确定加载", false);


        }

        #endregion

        /// <summary>
        /// Adds an image to the shared list unless an image with the same ID is already there. The
        /// list is created on first use.
        /// </summary>
        public static void AddToLayouterImages(BaseImage bm)
        {
             {
                if (layouterImages == null)
                    LayouterImages = new List<BaseImage>();
                if(GetImage(bm.ID,true)==null)
                    LayouterImages.Add(bm);

            }

        }

        /// <summary>
        /// Adds a media resource only when the list does not already contain that item.
        /// </summary>
        public static void AddToLayouterMedias(MediaResource addingmedia)
        {

            if (!layouterMedias.Contains(addingmedia))
            {
                LayouterMedias.Add(addingmedia);
            }
                
        }

       
        /// <summary>
        /// Returns the registered image for a local file, or null for a non-image file or a failed
        /// copy. It reuses an earlier import, uses files already in the resource image folder where
        /// they are, or copies the file under a GUID name.
        /// </summary>
        public static BaseImage AddBaseImage(FileInfo file, int fixpx, ResourceTypeEnum rst)
        {
            if (!Helps.IsImage(file.Extension))
            {
                return null;
            }
            ResourceTypeEnum rts = ValriLia.Web.Models.ResourceTypeEnum.Image;
            // The lookup type is ImageMask only when rst is ImageMask; every other rst is looked
            // up as Image.
            if (rst == ValriLia.Web.Models.ResourceTypeEnum.ImageMask)
            {
                rts = ValriLia.Web.Models.ResourceTypeEnum.ImageMask;
            }

            BaseImage baseimage = isuploaded(file, rts);
            if (baseimage == null && file.DirectoryName.ToLower() == Config.resourcePath.ToLower() + @"\image")
            {
                // A file taken in place is always registered as Image, whatever rst was. Length
                // and local name are filled only when the image reports a length of 0.
                baseimage = new BaseImage(file.Name, ResourceTypeEnum.Image);
                if (baseimage.Length == 0)
                {
                    baseimage.LocalFileName = file.FullName; baseimage.Length = file.Length;
                }
                AddToLayouterImages(baseimage);
                return baseimage;
            }
            if (baseimage == null)
            {
                string exsion2 = file.Extension.ToLower().Replace(".jpeg", ".jpg").Replace(".bmp", ".jpg").Replace(".tiff", ".jpg").Replace(".tif", ".jpg");
                if (exsion2 != ".jpg" && exsion2 != ".png")
                {
                    exsion2 = ".jpg";
                }


                string filename = Guid.NewGuid().ToString() + exsion2;

                // Unlike insertbyinfocreatepaperorlayer, no cut dialog is offered. Only results 0
                // and -1 stop the import, and any other value goes on to load the copy.
                var insertresult = LoadUtils.InsertImageFromFileInfo(file, filename, rst, fixpx, false);
                if (insertresult == 0)
                {
                    MessageBox.Show("错误的文件格式或文件为空！");
                    return null;
                }
                if (insertresult == -1)
                {
                    MessageBox.Show("文件过大！");
                    return null;
                }

                baseimage = new BaseImage(filename, rst);


                if (rst == ResourceTypeEnum.ImageMask)
                {

                    baseimage.LocalFileName = file.FullName;
                }
                else
                    baseimage.LocalFileName = file.FullName;
                baseimage.Length = file.Length;
            }
            // Makes sure a reused image also carries the local path and length, because
            // IsInLayouterImages and isuploaded match on them.
            if (baseimage.Length == 0)
            {
                baseimage.LocalFileName = file.FullName; baseimage.Length = file.Length;
            }
            AddToLayouterImages(baseimage);
            return baseimage;

        }

        /// <summary>
        /// Opens the media window. Its result is handled by resourceWindow_Closed.
        /// </summary>
        private void addMediaResource()
        {
            FloatableWindow resourcewindow = null;
            resourcewindow = new LoadMediaWindow();
            resourcewindow.Closed += resourceWindow_Closed;
            resourcewindow.ShowDialog();
        }
        /// <summary>
        /// Chooses the resource window for the type. Types other than AllResource, ImageandVector
        /// and Path return without opening anything.
        /// </summary>
        private void addResource(ResourceTypeEnum type)
        {

            FloatableWindow resourcewindow = null;
            if (type == ResourceTypeEnum.AllResource)
            {
                resourcewindow = ResourceWindows.AllResourceWindow;
            }
            else
            {

                if (type == ResourceTypeEnum.ImageandVector)
                {
                    resourcewindow = ResourceWindows.ImageandVectorWindow;
                    resourcewindow = new LoadResourceWindow();
                }
                else if (type == ResourceTypeEnum.Path)
                {
                    resourcewindow = ResourceWindows.PathWindow;
                }
                else
                {
                    return;
                }
            }
            resourcewindow.Closed += resourceWindow_Closed;
            resourcewindow.ShowDialog();

        }

        /// <summary>
        /// Reports whether any image in the shared list matches the file's full path, byte length
        /// and resource type.
        /// </summary>
        public static bool IsInLayouterImages(FileInfo info, ValriLia.Web.Models.ResourceTypeEnum rt)
        {
            return layouterImages.Any((p) => p.LocalFileName == info.FullName && p.Length == info.Length&&p.RT==rt);
        }
        /// <summary>
        /// Same match as IsInLayouterImages, but returns the last matching image. It returns null
        /// when there is no match or when the lookup throws.
        /// </summary>
        public static BaseImage isuploaded(FileInfo info, ValriLia.Web.Models.ResourceTypeEnum rt)
        {
            try
            {
                return MoldViewModel.layouterImages.LastOrDefault(f => f.Length == info.Length && f.LocalFileName == info.FullName && f.RT == rt);
            }
            catch (Exception)
            {
                return null;
            }

        }

        /// <summary>
        /// Places a newly painted image. Position and size are divided by scale to turn canvas
        /// values into unscaled ones; for example, with scale 2 a left of 300 becomes 150 and a
        /// width of 400 becomes 200.
        /// </summary>
        public void FinishPaint(string imagename, double canvaseleft, double canvastop, double scale)
        {
            BaseImage nbaseimage = new BaseImage(imagename, ResourceTypeEnum.Image);
            LayouterImages.Add(nbaseimage);
            ImageContainer myic = new ImageContainer(nbaseimage) { };
            myic.CanvasLeft = canvaseleft / scale;
            myic.CanvasTop = canvastop / scale;
            myic.Width /= scale;
            myic.Height /= scale;
            AddContainer(myic);
            Loader.HideLoading();
        }

        /// <summary>
        /// With no selection the edited container is unscaled like FinishPaint and added. Otherwise
        /// its brush is rebuilt and it replaces the selected container, and in that case its
        /// position and size are not divided by scale.
        /// </summary>
        public void FinishEditPathText(ContainerBase cb, double scale)
        {
            if (selectedcontainer == null)
            {
                cb.CanvasLeft /= scale;
                cb.CanvasTop /= scale;
                cb.Width /= scale;
                cb.Height /= scale;
                AddContainer(cb);
            }
            else
            {
                var original = selectedcontainer;
                var newclone = cb;
                newclone.MakeBrush();
                replaceContainer(newclone, original);
            }
            Loader.HideLoading();
        }
    }
}
