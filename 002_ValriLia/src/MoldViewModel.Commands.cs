using System;
using System.IO;
using System.Linq;
using System.ServiceModel.DomainServices.Client;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Quarafen.ImageEditor;
using ValriLia.Web.Models;
using ValriLia.Web.Services;

namespace ValriLia
{
    /// <summary>
    /// The commands of the windows the toolbar opens (compress, page border, other pages placed in
    /// this one, the template's information, the design put up in the template store, find and
    /// replace), and the start's, the page size's and the designer file's windows, each handing the
    /// window's result to the design.
    /// </summary>
    public partial class MoldViewModel
    {
        /// <summary>
        /// Saves the design with its pictures cut to the size they are shown at, as it is, or as a
        /// snapshot.
        /// </summary>
        public ICommand CompressCommand
        {
            get
            {
                if (compressCommand == null)
                    compressCommand = new RelayCommand(() =>
                    {
                        CompressWindow w = new CompressWindow();
                        EventHandler closed = null;
                        closed = (s, e) =>
                        {
                            w.Closed -= closed;
                            MatModeClass mode = w.modeListbox.SelectedItem as MatModeClass;
                            if (w.DialogResult != true || mode == null)
                                return;
                            if ((CompressMode)mode.Mode == CompressMode.snap)
                            {
                                createHistory();
                                return;
                            }
                            if ((CompressMode)mode.Mode == CompressMode.mat)
                                CutAllImage(true);
                            Save();
                        };
                        w.Closed += closed;
                        w.ShowDialog();
                    });
                return compressCommand;
            }
        }

        /// <summary>
        /// Borders the selected page in a colour of Config\bordercolor.txt.
        /// </summary>
        public ICommand SetPageBorderCommand
        {
            get
            {
                if (setPageBorderCommand == null)
                    setPageBorderCommand = new RelayCommand(() =>
                    {
                        Paper paper = selectedPaper;
                        if (paper == null)
                            return;
                        PageBorderDialog w = new PageBorderDialog();
                        EventHandler closed = null;
                        closed = (s, e) =>
                        {
                            w.Closed -= closed;
                            if (w.DialogResult != true || !(w.colorLBX.SelectedItem is Color))
                                return;
                            paper.BorderBrush.TypeBrush = TypeBrush.SolidBrush;
                            paper.BorderBrush.SolidColor = (Color)w.colorLBX.SelectedItem;
                            if (paper.BorderThickness == 0)
                                paper.BorderThickness = 1;
                        };
                        w.Closed += closed;
                        w.ShowDialog();
                    });
                return setPageBorderCommand;
            }
        }

        /// <summary>
        /// Places another page of the design in the selected one, as a page layer.
        /// </summary>
        public ICommand InsertPapersCommand
        {
            get
            {
                if (insertPapersCommand == null)
                    insertPapersCommand = new RelayCommand(() =>
                    {
                        AddFromPapersWindow w = new AddFromPapersWindow();
                        EventHandler closed = null;
                        closed = (s, e) =>
                        {
                            w.Closed -= closed;
                            Paper paper = w.plist.SelectedItem as Paper;
                            if (w.DialogResult == true && paper != null)
                                AddContainer(new PaperContainer(paper));
                        };
                        w.Closed += closed;
                        w.ShowDialog();
                    });
                return insertPapersCommand;
            }
        }

        /// <summary>
        /// The store's record of this design (found by its file ID), whose template can be loaded
        /// again in place of the design.
        /// </summary>
        public ICommand GetProductInfoCommand
        {
            get
            {
                if (getProductInfoCommand == null)
                    getProductInfoCommand = new RelayCommand(() =>
                    {
                        ProductDomainContext context = new ProductDomainContext();
                        context.Load(context.GetProductByFileIDQuery(GetFileID()), op =>
                        {
                            if (op.HasError)
                            {
                                op.MarkErrorAsHandled();
                                MessageBox.Show(op.Error.Message);
                                return;
                            }
                            Product product = op.Entities.FirstOrDefault();
                            if (product == null)
                            {
                                MessageBox.Show("该文件未上传到模板库");
                                return;
                            }
                            ProductInfoDialog w = new ProductInfoDialog(product);
                            EventHandler closed = null;
                            closed = (s, e) =>
                            {
                                w.Closed -= closed;
                                if (w.DialogResult == true && w.Action == ProductInfoAction.ReloadMold)
                                    ChangeSelectingPapers(product);
                            };
                            w.Closed += closed;
                            w.ShowDialog();
                        }, null);
                    });
                return getProductInfoCommand;
            }
        }

        /// <summary>
        /// Puts the design up in the template store as a product. A design that is one already (its
        /// file ID) is uploaded again in its place, unless it is on sale, or as a copy
        /// (UploadConfirmDialog); SaleGuard takes the product's classes and words, and its OK sends
        /// the product with the design's file and cover.
        /// </summary>
        public ICommand TosaleCommand
        {
            get
            {
                if (tosaleCommand == null)
                    tosaleCommand = new RelayCommand(() =>
                    {
                        Paper paper = selectedPaper;
                        if (paper == null)
                            return;
                        if (!WebContext.Current.User.IsAuthenticated)
                        {
                            MessageBox.Show("请先登陆！");
                            return;
                        }
                        ProductDomainContext context = ResourceWindows.MoldWindow.context;
                        context.Load(context.GetProductByFileIDQuery(GetFileID()), op =>
                        {
                            if (op.HasError)
                            {
                                op.MarkErrorAsHandled();
                                MessageBox.Show(op.Error.Message);
                                return;
                            }
                            Product product = op.Entities.FirstOrDefault();
                            if (product == null)
                            {
                                toSale(null, GetFileID(), paper);
                                return;
                            }
                            UploadConfirmDialog w = new UploadConfirmDialog(product.Uploadable);
                            EventHandler closed = null;
                            closed = (s, e) =>
                            {
                                w.Closed -= closed;
                                if (w.DialogResult == true)
                                    toSale(w.reupload.IsChecked == true ? product : null, Guid.NewGuid(), paper);
                            };
                            w.Closed += closed;
                            w.ShowDialog();
                        }, null);
                    });
                return tosaleCommand;
            }
        }

        /// <summary>
        /// SaleGuard for the product, or for a new one under the file ID given, with the page as its
        /// cover; its OK gives the design that file ID and submits the product with the design's
        /// file and the cover (FileData).
        /// </summary>
        private void toSale(Product product, Guid fileid, Paper paper)
        {
            ProductDomainContext context = ResourceWindows.MoldWindow.context;
            bool isreupload = product != null;
            if (!isreupload)
            {
                product = new Product(papers.Count, Title, (int)DPI, WebContext.Current.User.Name, (int)paper.Width, (int)paper.Height);
                product.FileID = fileid;
                product.CreatTime = DateTime.Now;
                context.Products.Add(product);
            }
            SaleGuard w = new SaleGuard(product, paper, isreupload);
            EventHandler closed = null;
            closed = (s, e) =>
            {
                w.Closed -= closed;
                if (w.DialogResult != true)
                {
                    context.RejectChanges();
                    return;
                }
                info.FileID = product.FileID;
                FileData file = product.FileData;
                if (file == null)
                {
                    file = new FileData() { FileID = product.FileID };
                    if (isreupload)
                        context.FileDatas.Attach(file);
                    else
                        context.FileDatas.Add(file);
                }
                SelectedContainer = null;
                MemoryStream ms = new MemoryStream();
                SaveMoldToStream(ms);
                file.Data = ms.ToArray();
                file.ICO = LoadUtils.ImageToByteArray(new WriteableBitmap(w.IndexICO, null));
                context.SubmitChanges(ResourceWindows.MoldWindow.Releasereturn, null);
            };
            w.Closed += closed;
            w.ShowDialog();
        }

        /// <summary>
        /// Replaces a text by another in every page (ReplaceTextDialog's fields).
        /// </summary>
        public ICommand ReplaceAllCommand
        {
            get
            {
                if (replaceAllCommand == null)
                    replaceAllCommand = new RelayCommand(() =>
                    {
                        if (rt == null || string.IsNullOrEmpty(rt.searchtext.Text))
                            return;
                        foreach (Paper p in papers)
                            p.ReplaceText(rt.searchtext.Text, rt.newtext.Text ?? "", rt.isignoreupper.IsChecked == true);
                    });
                return replaceAllCommand;
            }
        }

        /// <summary>
        /// The start's choice when no file was opened: the template store (on the tab chosen), a
        /// new design, or a file.
        /// </summary>
        public void ShowStartDialog()
        {
            StartDialog w = new StartDialog();
            EventHandler closed = null;
            closed = (s, e) =>
            {
                w.Closed -= closed;
                if (w.itemselected == 0)
                    ResourceWindows.MoldWindow.Show();
                else if (w.itemselected == 1)
                    creatnewfile();
                else if (w.itemselected == 2)
                    openbykey();
            };
            w.Closed += closed;
            w.ShowDialog();
        }

        /// <summary>
        /// Resizes the selected page, or every page, to the size (pixels, or millimetres at a DPI)
        /// entered in ResizeWindow; the layers are scaled with the page.
        /// </summary>
        public void ShowResizeWindow()
        {
            Paper paper = selectedPaper;
            if (paper == null)
                return;
            ResizeWindow w = new ResizeWindow(new Size(paper.Width, paper.Height), papers.Count > 1, paper.DPI);
            EventHandler closed = null;
            closed = (s, e) =>
            {
                w.Closed -= closed;
                if (w.DialogResult != true || w.ReturnSize.Width <= 0 || w.ReturnSize.Height <= 0)
                    return;
                paper.DPI = w.DPI;
                foreach (Paper p in w.usetoall ? papers.ToList() : new[] { paper }.ToList())
                    ResizePaper(p, 0, 0, w.ReturnSize.Width / p.Width, w.ReturnSize.Height / p.Height);
                UndoManager.ClearAll();
                RaisePropertyChanged("SelectedPaper");
            };
            w.Closed += closed;
            w.ShowDialog();
        }

        /// <summary>
        /// A page made from a designer's XAML export (the .xaml and its _images folder dropped on
        /// the window).
        /// </summary>
        public void ShowAddPaperByXAML()
        {
            AddPaperByXAMLWindow w = new AddPaperByXAMLWindow();
            EventHandler closed = null;
            closed = (s, e) =>
            {
                w.Closed -= closed;
                if (w.DialogResult == true && w.paper != null)
                    AddPaper(w.paper);
            };
            w.Closed += closed;
            w.ShowDialog();
        }
    }
}
