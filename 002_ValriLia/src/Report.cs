/*
 * Lays out a list of paper containers as printable pages, one container per page, and drives
 * Silverlight preview and printing of those pages. BuildReport fills _pageTrees by asking
 * GetNewPage for a fresh page frame for each item; Preview and GetResizedPages move those frames
 * into a StackPanel for on-screen display; Print hooks the PrintDocument events, and
 * PrintDocumentPrintPageHandler hands out one stored page per callback. A single static
 * PrintAdorner is shared by every instance: clicking a page moves it onto that page and writes the
 * selection back to the view model through a two-way binding. Pages must be built before Print is
 * called, because printing never builds them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows;
using System.Windows.Data;
using System.Windows.Printing;
using System.IO;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Browser;
using System.Linq;


namespace ValriLia
{
    public class Report : FrameworkElement
    {
        #region cosnt
        /// <summary>
        /// Static, so one selection frame exists for every Report; each click handler detaches it
        /// from whatever page canvas currently holds it before adding it elsewhere.
        /// </summary>
        public static PrintAdorner adorner = new PrintAdorner();
        #endregion

        #region Fields
        private PrintDocument _printDocument = new PrintDocument();
        /// <summary>
        /// Position in SequenceReports during printing; InitPrint sets it to 0 and the print
        /// handler advances it once this report's pages are used up.
        /// </summary>
        private int _reportSeqIndex = -1;
        /// <summary>
        /// Index of the next page the print handler will hand out. GetResizedPages also reads it,
        /// and rebuilds the pages only while it is 0.
        /// </summary>
        private int _pageTreeIndex;
        /// <summary>
        /// Holds each page's outer root Grid, one per item, in the order BuildReport created them.
        /// </summary>
        private List<UIElement> _pageTrees = new List<UIElement>();
        private bool isPreview;
        #endregion

        #region  Constructors
        public Report(PrinterViewModel pvm)
        {
            PVM = pvm;

            this.Margin = new Thickness(15);
            DefaultPageSize = ValriLia.PageSizes.A4;
            // The Report element is never shown itself; only the page grids it builds are
            // displayed or printed.
            this.Visibility = Visibility.Collapsed;
            AutoResziePreview = true;
            IsTrustRun = false;
            ManualPager = new List<int>();
            this.Loaded += new RoutedEventHandler(Report_Loaded);
        }

        void Report_Loaded(object sender, RoutedEventArgs e)
        {
            // Detaches itself first so the binding and the mouse hook are set up only on the first
            // Loaded event.
            this.Loaded -= new RoutedEventHandler(Report_Loaded);
            Binding t = new Binding();
            t.Path = new PropertyPath("SelectedContainer");
            t.Source = PVM;
            t.Mode = BindingMode.TwoWay;
            // Two-way, so both a click on a page and a change of SelectedContainer elsewhere keep
            // the shared adorner and the view model in step.
            adorner.SetBinding(PrintAdorner._adornedObjectProperty, t);
            this.UpdateLayout();
            adorner.MouseRightButtonDown += new System.Windows.Input.MouseButtonEventHandler(adorner_MouseRightButtonDown);
        }

        void adorner_MouseRightButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Marking the right click handled stops Silverlight from opening its own context menu
            // over the adorner.
            e.Handled = true;
        }
        #endregion

        #region Properties
        public Report ParentReport { get; set; }
        public List<Report> SequenceReports { get; set; }
        
        private PrinterViewModel PVM;

        public List<int> ManualPager { get; set; }
        public bool AutoResziePreview
        {
            get { return (bool)GetValue(AutoResziePreviewProperty); }
            set { SetValue(AutoResziePreviewProperty, value); }
        }
        public bool IsTrustRun { get; set; }

        public DataTemplate ItemTemplate
        {
            get { return (DataTemplate)GetValue(ItemTemplateProperty); }
            set { SetValue(ItemTemplateProperty, value); }
        }

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public object TagData
        {
            get { return GetValue(TagDataProperty); }
            set { SetValue(TagDataProperty, value); }
        }

        public int CurrentPageNumber
        {
            get { return (int)GetValue(CurrentPageNumberProperty); }
            private set { SetValue(CurrentPageNumberProperty, value); }
        }

        public int TotalPageCount
        {
            get { return (int)GetValue(TotalPageCountProperty); }
            internal set { SetValue(TotalPageCountProperty, value); }
        }

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public int CurrentPageIndex
        {
            get { return (int)GetValue(CurrentPageIndexProperty); }
            set { SetValue(CurrentPageIndexProperty, value); }
        }

        /// <summary>
        /// Exposed so callers can inspect the PrintDocument; Print attaches and EndPrint detaches
        /// its handlers on this same instance.
        /// </summary>
        public PrintDocument PrintDocument
        {
            get { return _printDocument; }
        }

        public event EventHandler EndPrint;

        protected void OnEndPrint(EventArgs args)
        {
            if (EndPrint != null)
            {
                EndPrint(this, args);
            }
        }

        public event EventHandler BeginPrint;

        protected void OnBeginPrint(EventArgs args)
        {
            if (BeginPrint != null)
            {
                BeginPrint(this, args);
            }
        }

        public event EventHandler EndBuildReport;

        protected void OnEndBuildReport(EventArgs args)
        {
            if (EndBuildReport != null)
            {
                EndBuildReport(this, args);
            }
        }

        public event EventHandler BeginBuildReport;

        protected void OnBeginBuildReport(EventArgs args)
        {
            if (BeginBuildReport != null)
            {
                BeginBuildReport(this, args);
            }
        }

        public event EventHandler EndBuildReportItem;

        protected void OnEndBuildReportItem(EventArgs args)
        {
            if (EndBuildReportItem != null)
            {
                EndBuildReportItem(this, args);
            }
        }

        public event EventHandler<PrintingEventArgs> BeginBuildReportItem;

        protected void OnBeginBuildReportItem(PrintingEventArgs args)
        {
            if (BeginBuildReportItem != null)
            {
                BeginBuildReportItem(this, args);
            }
        }

        public event EventHandler<PrintingEventArgs> BeginBuildReportFooter;

        protected void OnBeginBuildReportFooter(PrintingEventArgs args)
        {
            if (BeginBuildReportFooter != null)
            {
                BeginBuildReportFooter(this, args);
            }
        }

        public bool Busy
        {
            get { return (bool)GetValue(BusyProperty); }
            set { SetValue(BusyProperty, value); }
        }

        public Size DefaultPageSize
        {
            get { return (Size)GetValue(DefaultPageSizeProperty); }
            set { SetValue(DefaultPageSizeProperty, value); }
        }

        public List<PrintPageSize> PageSizeList
        {
            get { return (List<PrintPageSize>)GetValue(PageSizeListProperty); }
            set { SetValue(PageSizeListProperty, value); }
        }

        public Func<FrameworkElement, Panel> PrintOnPageBreak { get; set; }

        public Action<FrameworkElement> PrintAfterPageBreak { get; set; }

        #endregion

        #region .Net Framework dependency properties

        public static readonly DependencyProperty AutoResziePreviewProperty =
            DependencyProperty.Register("AutoResziePreview", typeof(bool), typeof(Report), new PropertyMetadata(null));

        public static readonly DependencyProperty ItemTemplateProperty =
            DependencyProperty.Register("ItemTemplate", typeof(DataTemplate), typeof(Report), new PropertyMetadata(null));

        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource", typeof(System.Collections.IEnumerable), typeof(Report), new PropertyMetadata(null));

        public static readonly DependencyProperty TagDataProperty =
            DependencyProperty.Register("TagData", typeof(object), typeof(Report), new PropertyMetadata(null));

        public static readonly DependencyProperty CurrentPageNumberProperty =
            DependencyProperty.Register("CurrentPageNumber", typeof(int), typeof(Report), new PropertyMetadata(0));

        public static readonly DependencyProperty TotalPageCountProperty =
            DependencyProperty.Register("TotalPageCount", typeof(int), typeof(Report), new PropertyMetadata(0));

        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof(string), typeof(Report), new PropertyMetadata("Report"));

        /// <summary>
        /// Starts at 1, while CurrentPageNumber starts at 0 and is counted up as pages are built or
        /// printed.
        /// </summary>
        public static readonly DependencyProperty CurrentPageIndexProperty =
            DependencyProperty.Register("CurrentPageIndex", typeof(int), typeof(Report), new PropertyMetadata(1));
        #endregion

        #region Methods
        #region Print

        private void PrintDocumentPrintPageHandler(object sender, PrintPageEventArgs e)
        {

            // The adorner may sit on a page canvas inside the printed grid, so it is hidden before
            // any page is rendered to keep the selection frame off paper.
            adorner.Visibility = Visibility.Collapsed;
            // The first callback of a run fixes the total and restarts numbering from 0.
            if (_pageTreeIndex == 0)
            {
                TotalPageCount = _pageTrees.Count;
                CurrentPageNumber = 0;
            }
            if (_pageTrees.Count > 0)
            {
                CurrentPageNumber++;
                // Prints the inner page grid (child 0 of the root) instead of the root, so the
                // corner marks, margin overlay and outline border that GetNewPage adds around it
                // stay off the printout.
                Grid pageTree = (_pageTrees[_pageTreeIndex] as Grid).Children[0] as Grid;

                e.PageVisual = pageTree;
            }
            // Trace for three pages: calls with index 0 and 1 set HasMorePages and advance the
            // index; on the third call the index is 2 and the else branch runs.
            if (_pageTreeIndex < _pageTrees.Count - 1)
            {
                e.HasMorePages = true;
                _pageTreeIndex++;
                return;
            }
            else
            {
                // When this report's pages are exhausted, the sequence index moves on; if
                // SequenceReports holds more entries, the index resets to 0 and printing
                // continues, and the next callback again resets the counters and reads this
                // instance's _pageTrees from the start.
                _reportSeqIndex++;
                if (SequenceReports != null && SequenceReports.Count > _reportSeqIndex)
                {
                    _pageTreeIndex = 0;
                    e.HasMorePages = true;
                }
            }
        }


        private void PrintDocumentBeginPrintHandler(object sender, BeginPrintEventArgs e)
        {
            OnBeginPrint(EventArgs.Empty);
        }
        private void PrintDocumentEndPrintHandler(object sender, EndPrintEventArgs e)
        {
            OnEndPrint(EventArgs.Empty);
            // Print attaches all three handlers on every call, so removing them here keeps a later
            // Print from raising each event twice.
            _printDocument.PrintPage -= new EventHandler<PrintPageEventArgs>(PrintDocumentPrintPageHandler);
            _printDocument.BeginPrint -= new EventHandler<BeginPrintEventArgs>(PrintDocumentBeginPrintHandler);
            _printDocument.EndPrint -= new EventHandler<EndPrintEventArgs>(PrintDocumentEndPrintHandler);
        }
        
        public void Preview()
        {
            // Busy is set and cleared within this synchronous call, around building the pages and
            // opening the preview window.
            Busy = true;
            CurrentPageIndex = 1;
            CurrentPageNumber = 0;
            PrintPreview pp = new PrintPreview(PVM);
            pp.Report = this;
            pp.DataContext = this;
            // Builds the pages if needed and shows them stacked in the preview's layout area.
            pp.layout.Content =this.GetResizedPages();
            pp.Show();
            this.Busy = false;
        }
        public Panel GetResizedPages()
        {
            // Pages are built only while no print run has advanced _pageTreeIndex; otherwise the
            // existing _pageTrees are reused as they stand.
            if (_pageTreeIndex == 0)
            {
                this.BuildReport(this.DefaultPageSize);
                TotalPageCount = _pageTrees.Count;
                isPreview = true;
            }
            StackPanel pages = new StackPanel();
            for (int i = 0; i < _pageTrees.Count; i++)
            {
                // Each entry is a root Grid from GetNewPage; it is sized to DefaultPageSize and
                // given the report's Margin as the gap between stacked pages.
                Panel p = _pageTrees[i] as Panel;
                p.Width = this.DefaultPageSize.Width;
                p.Height = this.DefaultPageSize.Height;
                p.Margin = this.Margin;
                // An element can have only one parent, so a page still hosted by an earlier
                // StackPanel is detached before being added here; calling this twice therefore
                // moves the pages out of the first panel.
                if (p.Parent is Panel)
                    (p.Parent as Panel).Children.Remove(p);
                pages.Children.Add(p);
            }
            return pages;
        }
        /// <summary>
        /// Resets all print cursors. The page number, the page index and the sequence index all
        /// restart, so the print handler starts with this report's first page.
        /// </summary>
        internal void InitPrint()
        {
            isPreview = false;
            CurrentPageNumber  = 0;
            _pageTreeIndex = 0;
            _reportSeqIndex = 0;
        }
        public void PrintForceVector(bool useDefaultPrinter = false)
        {
            PrinterFallbackSettings settings = new PrinterFallbackSettings() { ForceVector = true };
            Print(settings, useDefaultPrinter);
        }
        public void Print(bool useDefaultPrinter = false)
        {
            Print(null, useDefaultPrinter);
        }
        /// <summary>
        /// Prints whatever _pageTrees already holds; BuildReport, Preview or GetResizedPages must
        /// have run before, or the handler produces no page visual. Title becomes the print job
        /// name.
        /// </summary>
        public void Print(PrinterFallbackSettings settings, bool useDefaultPrinter = false)
        {

            InitPrint();
            CurrentPageNumber = 0;
            _pageTreeIndex = 0;
            _printDocument.PrintPage += new EventHandler<PrintPageEventArgs>(PrintDocumentPrintPageHandler);
            _printDocument.BeginPrint += new EventHandler<BeginPrintEventArgs>(PrintDocumentBeginPrintHandler);
            _printDocument.EndPrint += new EventHandler<EndPrintEventArgs>(PrintDocumentEndPrintHandler);
            // Optional fallback settings; PrintForceVector passes settings with ForceVector set to
            // request vector output.
            if (settings != null)
                _printDocument.Print(this.Title, settings, useDefaultPrinter);
            else
                _printDocument.Print(this.Title, null, useDefaultPrinter);
        }
        #endregion

        public List<UIElement> PageTrees
        {
            get { return _pageTrees; }
        }


        #region Private Methods
        /// <summary>
        /// Walks the grid's children looking for rectangles exactly 1 unit wide. A rectangle
        /// followed by a child on a different row is removed, with i stepped back so the next child
        /// is not skipped, and the last index visited that way is removed at the end.
        /// </summary>
        private void RemoveMostRightLine(Grid grid)
        {
            int ind = 0;
            for (int i = 0; i < grid.Children.Count; i++)
            {
                FrameworkElement ee = grid.Children[i] as FrameworkElement;
                if (ee is System.Windows.Shapes.Rectangle && (ee as System.Windows.Shapes.Rectangle).Width == 1)
                {
                    FrameworkElement next = (i + 1 == grid.Children.Count ? (null) : grid.Children[i + 1] as FrameworkElement);
                    int col = Grid.GetColumn(ee);
                    int row = Grid.GetRow(ee);
                    if (next != null && Grid.GetRow(next) != row)
                    {
                        grid.Children.RemoveAt(i);
                        i--;
                    }
                    ind = i;

                }
            }
            grid.Children.RemoveAt(ind);
        }
        public void BuildReport()
        {
            BuildReport(DefaultPageSize);
        }
        /// <summary>
        /// Discards any previous pages and rebuilds them from ItemsSource for the given page size;
        /// every item is expected to be a PaperContainer.
        /// </summary>
        public void BuildReport(Size printableArea)
        {

            _pageTrees.Clear();
            CurrentPageNumber = 0;
            OnBeginBuildReport(EventArgs.Empty);
            // BeginBuildReport has already been raised here, but with no source the method returns
            // without raising EndBuildReport and leaves _pageTrees empty.
            if (ItemsSource == null)
                return;
            Panel contentPanel = null;
            Grid pageTree = null;
            Size contentPanelMaxSize=new Size();
            // Cast throws InvalidCastException as soon as an item is not a PaperContainer.
            List<PaperContainer> items = ItemsSource.Cast<PaperContainer>().ToList();
            // The first page is created before the loop, so even a source counting zero items
            // leaves one empty page in _pageTrees.
            pageTree = GetNewPage(printableArea, out contentPanel, out contentPanelMaxSize);
            int k = 0;
            int cnt = ValriLia.Helps.Count(ItemsSource.Cast<PaperContainer>());
            PrintPagerArea cc;
            // One item per page: the item is placed on the current page, and a new page is created
            // only if another item follows. For three items, pages are created at k = 0, after k
            // becomes 1, and after k becomes 2, giving three pages.
            while (k < cnt)
            {
                Canvas pager = new Canvas();
                pager.HorizontalAlignment = HorizontalAlignment.Left;
                pager.VerticalAlignment = VerticalAlignment.Top;

                cc = new PrintPagerArea();

                // Declared inside the loop so each click handler captures its own item instead of
                // the last one.
                PaperContainer cpp = items[k];
                
                // The item becomes the data context of its PrintPagerArea, which renders it.
                cc.DataContext = items[k];
                // The canvas goes directly into the page grid that GetNewPage returns, not into
                // the items panel handed out through contentPanel.
                pageTree.Children.Add(pager);
                pager.Children.Add(cc);
                // Clicking an item selects it: the shared adorner leaves its previous page, is
                // made visible, targets this item, and joins this page's canvas, while
                // SelectedContainer is updated on the view model.
                cc.MouseLeftButtonDown += (ss, ee) =>
                    {
                        if (adorner.Parent != null)
                        {
                            (adorner.Parent as Canvas).Children.Remove(adorner);
                        }
                        adorner.Visibility = System.Windows.Visibility.Visible;
                        this.PVM.SelectedContainer = cpp;
                        adorner.SetAdornedObject(cpp);
                        pager.Children.Add(adorner);
                    };
                k++;
                if (k < cnt)
                    pageTree=GetNewPage(printableArea,out contentPanel,out contentPanelMaxSize);
                // Measures the items panel of the newest page against the full printable area.
                contentPanel.Measure(printableArea);
                
            }
            OnEndBuildReport(EventArgs.Empty);
        }
        /// <summary>
        /// Creates one page frame, appends its root to _pageTrees and returns the inner page grid
        /// that content goes into; the items panel and its maximum size come back through the out
        /// parameters.
        /// </summary>
        private Grid GetNewPage(Size printableArea, out Panel itemsPanel, out Size itemsPanelMaxSize)
        {
            // Each new page advances the counter, so after BuildReport CurrentPageNumber equals
            // the number of pages built.
            CurrentPageNumber++;

            #region Build Page
            Grid rootGrid = new Grid();
            rootGrid.Margin = new Thickness(0);
            rootGrid.Background = new SolidColorBrush(Colors.White);
            // The inner grid is inset by the report's Margin; this is the part that gets printed.
            Grid pageGrid = new Grid();
            pageGrid.Margin = this.Margin;
            pageGrid.Background = new SolidColorBrush(Colors.White);
            rootGrid.Children.Add(pageGrid);
            
            Border topLeft = new Border();
            topLeft.BorderThickness = new Thickness(0,0,4,4);
            topLeft.BorderBrush = new SolidColorBrush(Colors.Gray);
            topLeft.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            topLeft.VerticalAlignment = System.Windows.VerticalAlignment.Top;
            topLeft.CornerRadius = new CornerRadius(0);
            topLeft.Width = 30;
            topLeft.Height = 30;
            // The 30-unit corner marks are pulled outward by their own size minus the margin: with
            // the default margin of 15 the left and top offsets are 15 - 30 = -15, so each mark
            // pokes 15 units beyond the page edge.
            topLeft.Margin = new Thickness(this.Margin.Left - topLeft.Width, this.Margin.Top - topLeft.Height, 0, 0);


            Border topRight = new Border();
            topRight.BorderThickness = new Thickness(4, 0, 0, 4);
            topRight.BorderBrush = new SolidColorBrush(Colors.Gray);
            topRight.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
            topRight.VerticalAlignment = System.Windows.VerticalAlignment.Top;
            topRight.CornerRadius = new CornerRadius(0);
            topRight.Width = 30;
            topRight.Height = 30;
            topRight.Margin = new Thickness(0, this.Margin.Top - topLeft.Height, this.Margin.Right - topLeft.Width, 0);

            Border bottomRight = new Border();
            bottomRight.BorderThickness = new Thickness(4, 4, 0, 0);
            bottomRight.BorderBrush = new SolidColorBrush(Colors.Gray);
            bottomRight.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
            bottomRight.VerticalAlignment = System.Windows.VerticalAlignment.Bottom;
            bottomRight.CornerRadius = new CornerRadius(0);
            bottomRight.Width = 30;
            bottomRight.Height = 30;
            bottomRight.Margin = new Thickness(0, 0, this.Margin.Right - topLeft.Width, this.Margin.Bottom - topLeft.Height);

            Border bottomLeft = new Border();
            bottomLeft.BorderThickness = new Thickness(0, 4, 4, 0);
            bottomLeft.BorderBrush = new SolidColorBrush(Colors.Gray);
            bottomLeft.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            bottomLeft.VerticalAlignment = System.Windows.VerticalAlignment.Bottom;
            bottomLeft.CornerRadius = new CornerRadius(0);
            bottomLeft.Width = 30;
            bottomLeft.Height = 30;
            bottomLeft.Margin = new Thickness(this.Margin.Left - topLeft.Width, 0, 0, this.Margin.Bottom - topLeft.Height);
            Border rct = new Border();
            rct.BorderThickness = new Thickness(1);
            rct.BorderBrush = new SolidColorBrush(Colors.Black);
            rct.Opacity = 0.6;


            Border rctPadding = new Border();
            // Border thickness equal to the margin paints a half-transparent white band over
            // exactly the margin area; it ignores hit tests so clicks reach the content below.
            rctPadding.BorderThickness = this.Margin;
            rctPadding.BorderBrush = new SolidColorBrush(Colors.White);
            rctPadding.Opacity = 0.5;
            rctPadding.IsHitTestVisible = false;



            // Children of one Grid cell draw in insertion order, so the overlay band goes under
            // the corner marks and the black outline is drawn last, on top.
            rootGrid.Children.Add(rctPadding);
            rootGrid.Children.Add(topLeft);
            rootGrid.Children.Add(topRight);
            rootGrid.Children.Add(bottomRight);
            rootGrid.Children.Add(bottomLeft);
            rootGrid.Children.Add(rct);
            itemsPanel = new Grid() { HorizontalAlignment = HorizontalAlignment.Stretch, VerticalAlignment = VerticalAlignment.Top };
            Grid.SetRow(itemsPanel, 0);
            pageGrid.Children.Add(itemsPanel);

            // The clip reaches far to the left, right and bottom but starts at y = 0, so anything
            // drawn above the root's top edge, such as the upper parts of the top corner marks, is
            // cut off.
            rootGrid.Clip = new RectangleGeometry() { Rect = new Rect(-2000, 0, 15000, 15000) };

            #endregion

            // Printable area minus the margins; for example an 800 by 1100 area with the default
            // 15 margin on each side gives 770 by 1070.
            itemsPanelMaxSize = new Size(printableArea.Width - this.Margin.Left - this.Margin.Right, printableArea.Height - (this.Margin.Top) - (this.Margin.Bottom));
            _pageTrees.Add(rootGrid);
            return pageGrid;
        }
        #endregion

        #endregion

        

        #region big sealer for loading xaml
        public static object LoadFromXaml(Uri uri)
        {
            // Returns null when the resource or its stream is missing; otherwise the whole stream
            // is read as one string and parsed by XamlReader.
            System.Windows.Resources.StreamResourceInfo info = Application.GetResourceStream(uri);
            if (info == null || info.Stream == null)
                return null;
            using (StreamReader sr = new StreamReader(info.Stream))
            {
                return System.Windows.Markup.XamlReader.Load(sr.ReadToEnd());
            }
        }
        public static object LoadFromXaml(string xaml)
        {
            return System.Windows.Markup.XamlReader.Load(xaml);
        }
        public static DataTemplate LoadDataTemplate(Uri uri)
        {
            System.Windows.Resources.StreamResourceInfo info = Application.GetResourceStream(uri);
            if (info == null || info.Stream == null)
                return null;
            using (StreamReader sr = new StreamReader(info.Stream))
            {
                string t = sr.ReadToEnd();
                // Wraps the resource text in a DataTemplate element that declares Silverlight's
                // default XAML namespace, so the resource holds only the template body; the as
                // cast yields null if parsing produces something else.
                return System.Windows.Markup.XamlReader.Load(string.Format("<DataTemplate xmlns=\"http://schemas.microsoft.com/client/2007\">{0}</DataTemplate>", t)) as DataTemplate;
            }
        }
        #endregion
        #region PageSize
        public static readonly DependencyProperty BusyProperty =
            DependencyProperty.Register("Busy", typeof(bool), typeof(Report), new PropertyMetadata(true));

        public static readonly DependencyProperty DefaultPageSizeProperty =
            DependencyProperty.Register("DefaultPageSize", typeof(Size), typeof(Report), new PropertyMetadata(ValriLia.PageSizes.A4));

        public static readonly DependencyProperty PageSizeListProperty =
            DependencyProperty.Register("PageSizeList", typeof(List<PrintPageSize>), typeof(Report), new PropertyMetadata(PageSizes.GetPages()));
        #endregion
    }
}
