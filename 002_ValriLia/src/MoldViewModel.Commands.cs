using System;
using System.IO;
using System.Linq;
using System.ServiceModel.DomainServices.Client;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Quarafen.ImageEditor;
using ValriLia.Web.Models;
using ValriLia.Web.Services;

namespace ValriLia
{
    /// <summary>
    /// The commands of the windows the toolbar opens (compress, page border, other pages placed in
    /// this one, the template's information, find and replace), and the start's, the page size's
    /// and the designer file's windows, each handing the window's result to the design.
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
