using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using ICSharpCode.SharpZipLib.Zip;
using GeneralInterFace;
using ValriLia.Web.Models;

namespace ValriLia
{
    /// <summary>
    /// What a design file (.tbf) says about the design besides its pages.
    /// </summary>
    [DataContract]
    public class MoldFileHeader
    {
        [DataMember]
        public MoldInfo MoldInfo { get; set; }
        [DataMember]
        public double DPI { get; set; }
        [DataMember]
        public int PaperCount { get; set; }
        [DataMember]
        public bool HasIndexPaper { get; set; }
    }

    /// <summary>
    /// Design files and snapshots. A .tbf holds "0.txt" (MoldFileHeader as JSON) and one entry per
    /// page, "p0.tbi", "p1.tbi"..., each a page packed by ZipOp with its pictures, media, vectors,
    /// paths and fonts (the same form as a saved piece, .tbi); "index.tbi" is the cover when there
    /// is one. Snapshots are .tbf files in the store's "temp" folder (made by the user) and
    /// "autotemp" folder (made before risky operations and by the timer: "自动快照" is the one the
    /// timer rewrites, used to recover after a crash).
    /// </summary>
    public partial class MoldViewModel
    {
        private const string BrokenFileName = "自动快照";

        public ObservableCollection<fileandtime> Histories
        {
            get { return histories; }
        }

        public ObservableCollection<string> AutoHistories
        {
            get { return autoHistories; }
        }

        #region write and read

        /// <summary>
        /// Writes the design as a .tbf to the stream (the stream is closed).
        /// </summary>
        public void SaveMoldToStream(Stream stream)
        {
            bool initing = UndoManager.IsIniting;
            UndoManager.IsIniting = true;
            try
            {
                using (ZipOutputStream zip = new ZipOutputStream(stream))
                {
                    zip.IsStreamOwner = true;
                    zip.SetLevel(0);
                    MoldFileHeader header = new MoldFileHeader() { MoldInfo = info, DPI = DPI, PaperCount = papers.Count, HasIndexPaper = IndexPaper != null };
                    using (MemoryStream ms = new MemoryStream())
                    {
                        new DataContractJsonSerializer(typeof(MoldFileHeader)).WriteObject(ms, header);
                        putEntry(zip, "0.txt", ms.ToArray());
                    }
                    for (int i = 0; i < papers.Count; i++)
                        putEntry(zip, "p" + i + ".tbi", paperBytes(papers[i]));
                    if (IndexPaper != null)
                        putEntry(zip, "index.tbi", paperBytes(IndexPaper));
                    zip.Finish();
                }
            }
            finally
            {
                UndoManager.IsIniting = initing;
            }
        }

        private static byte[] paperBytes(Paper paper)
        {
            MemoryStream ms = new MemoryStream();
            ZipOp.SaveResourceToLocal(ms, paper);
            return ms.ToArray();
        }

        private static void putEntry(ZipOutputStream zip, string name, byte[] bytes)
        {
            ZipEntry entry = new ZipEntry(name);
            entry.DateTime = DateTime.Now;
            entry.Size = bytes.Length;
            zip.PutNextEntry(entry);
            zip.Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// Reads a .tbf: its header and its pages, in order. Null when the stream is not a design.
        /// </summary>
        private Mold readMold(Stream stream)
        {
            MoldFileHeader header = null;
            SortedDictionary<int, Paper> pages = new SortedDictionary<int, Paper>();
            Paper indexpaper = null;
            using (ZipInputStream zip = new ZipInputStream(stream))
            {
                ZipEntry entry;
                while ((entry = zip.GetNextEntry()) != null)
                {
                    // A saved page (.tbi) is a zip of entries under the key: not a design.
                    if (entry.IsCrypted)
                        return null;
                    byte[] bytes = readEntry(zip);
                    if (entry.Name == "0.txt")
                    {
                        header = new DataContractJsonSerializer(typeof(MoldFileHeader)).ReadObject(new MemoryStream(bytes)) as MoldFileHeader;
                    }
                    else if (entry.Name == "index.tbi")
                    {
                        indexpaper = ZipOp.UnZip(new MemoryStream(bytes), new Paper()) as Paper;
                    }
                    else if (entry.Name.StartsWith("p") && entry.Name.EndsWith(".tbi"))
                    {
                        int index;
                        if (int.TryParse(entry.Name.Substring(1, entry.Name.Length - 5), out index))
                        {
                            Paper p = ZipOp.UnZip(new MemoryStream(bytes), new Paper()) as Paper;
                            if (p != null)
                                pages[index] = p;
                        }
                    }
                }
            }
            if (header == null || pages.Count == 0)
                return null;
            Mold mold = new Mold();
            mold.MoldInfo = header.MoldInfo ?? mold.MoldInfo;
            mold.IndexPaper = indexpaper;
            mold.PapersTemplate = new PapersTemplate(pages.Values.First(), header.DPI > 0 ? header.DPI : 72);
            foreach (Paper p in pages.Values.Skip(1))
                mold.PapersTemplate.Papers.Add(p);
            return mold;
        }

        private static byte[] readEntry(ZipInputStream zip)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                byte[] buffer = new byte[81920];
                int read;
                while ((read = zip.Read(buffer, 0, buffer.Length)) > 0)
                    ms.Write(buffer, 0, read);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Opens a .tbf file as the design being edited. A single saved page (.tbi) opens as a
        /// design of that page.
        /// </summary>
        private bool openMoldFile(string path, bool remember)
        {
            try
            {
                Mold mold;
                using (Stream s = File.OpenRead(path))
                {
                    mold = readMold(s);
                }
                if (mold == null)
                {
                    Paper single;
                    using (Stream s = File.OpenRead(path))
                    {
                        single = ZipOp.UnZip(s, new Paper()) as Paper;
                    }
                    if (single == null)
                        return false;
                    mold = new Mold(Path.GetFileNameWithoutExtension(path), single, GlobalConfig.DPI);
                }
                setMold(mold, null);
                if (remember)
                    filepath = path;
                return true;
            }
            catch (Exception ex)
            {
                UndoManager.IsIniting = false;
                MessageBox.Show("打开文件失败：" + ex.Message);
                return false;
            }
            finally
            {
                Loader.HideLoading();
            }
        }

        private bool saveMoldFile(string path)
        {
            try
            {
                string temp = path + ".saving";
                using (FileStream fs = new FileStream(temp, FileMode.Create, FileAccess.Write))
                {
                    SaveMoldToStream(fs);
                }
                if (File.Exists(path))
                    File.Delete(path);
                File.Move(temp, path);
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show("保存失败：" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// The design and its resources as one object (the form uploaded and opened from the
        /// mini-program files).
        /// </summary>
        public MoldAndResource jsonSaveResource()
        {
            Mold mold = new Mold();
            mold.MoldInfo = info;
            mold.IndexPaper = IndexPaper;
            paperTemplate.Papers = papers;
            mold.PapersTemplate = paperTemplate;
            return new MoldAndResource() { Mold = mold, MoldResources = collectResources() };
        }

        private MoldResources collectResources()
        {
            MoldResources resources = new MoldResources();
            List<Paper> pages = papers.ToList();
            if (IndexPaper != null) pages.Add(IndexPaper);
            foreach (Paper p in pages)
            {
                foreach (string name in p.GetImageNameList(true))
                {
                    BaseImage bi = GetImage(name, true);
                    if (bi != null && !resources.ImageFileList.Contains(bi))
                        resources.ImageFileList.Add(bi);
                }
                foreach (string name in p.GetMediaNameList())
                {
                    MediaResource mr = GetMedia(name, true);
                    if (mr != null && !resources.MediaFileList.Contains(mr))
                        resources.MediaFileList.Add(mr);
                }
                List<FontClass> used = new List<FontClass>();
                p.UsedFonts(used);
                foreach (FontClass f in used)
                    if (f != null && !resources.FontsList.Any(q => q.ID == f.ID) && !GlobalConfig.defaultfonts.Contains(f.FontFamily))
                        resources.FontsList.Add(f.IsServerFont && !f.IsCustomerFont ? f.CreateSaveEntry() : f);
            }
            resources.VectorList.AddRange(VectorResources.Where(v => v != null && v.UserCount > 0));
            resources.PathList.AddRange(PathResources.Where(v => v != null && v.UserCount > 0));
            return resources;
        }

        /// <summary>
        /// Opens a design given as MoldAndResource JSON bytes.
        /// </summary>
        public void unzipMoldBystream(byte[] bytes)
        {
            try
            {
                MoldAndResource m = new DataContractJsonSerializer(typeof(MoldAndResource)).ReadObject(new MemoryStream(bytes)) as MoldAndResource;
                if (m == null || m.Mold == null)
                {
                    MessageBox.Show("打开失败：文件格式错误");
                    return;
                }
                filepath = null;
                setMold(m.Mold, m.MoldResources);
            }
            catch (Exception ex)
            {
                UndoManager.IsIniting = false;
                MessageBox.Show("打开失败：" + ex.Message);
            }
        }

        #endregion

        #region new, open, save

        /// <summary>
        /// Ctrl+N: the new-design dialog (preset types, or a custom size in BlankMoldDialog).
        /// </summary>
        public void creatnewfile()
        {
            newfiledialog = new BlankTypesDialog();
            newfiledialog.Closed += newfiledialog_Closed;
            newfiledialog.ShowDialog();
        }

        private void newfiledialog_Closed(object sender, EventArgs e)
        {
            BlankTypesDialog dialog = sender as BlankTypesDialog;
            dialog.Closed -= newfiledialog_Closed;
            newfiledialog = null;
            if (dialog.DialogResult == true && dialog.mt != null)
            {
                if (!Autoquicksave("新建前"))
                    return;
                changeMold(dialog.mt);
            }
            else if (dialog.isopenmoldfiles)
            {
                openbykey();
            }
            else if (dialog.isopenpsdfiles)
            {
                OpenFileDialog dlg = new OpenFileDialog();
                dlg.Filter = "PSD文件 (*.psd;*.psb)|*.psd;*.psb";
                if (dlg.ShowDialog() == true)
                    OpenpsdMold(new FileInfo(dlg.File.FullName), false);
            }
        }

        /// <summary>
        /// Ctrl+O: picks a design file (or a picture, PSD...) and opens it.
        /// </summary>
        public void openbykey()
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Filter = "图旺旺源文件 (*.tbf)|*.tbf|PSD文件 (*.psd;*.psb)|*.psd;*.psb|图片 (*.jpg;*.jpeg;*.png;*.gif;*.bmp)|*.jpg;*.jpeg;*.png;*.gif;*.bmp";
            dlg.FilterIndex = 1;
            dlg.Multiselect = false;
            if (dlg.ShowDialog() == true)
            {
                LoadUtils.InitialDirectory = dlg.InitialDirectory;
                OpenFile(new FileInfo(dlg.File.FullName));
            }
        }

        /// <summary>
        /// Ctrl+M: a new design made of the chosen files, one page each (pictures, video, PDF,
        /// Word).
        /// </summary>
        public void creatfromfile()
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Filter = "图片视频文档 (*.jpg;*.jpeg;*.png;*.gif;*.bmp;*.mp4;*.pdf;*.doc;*.docx)|*.jpg;*.jpeg;*.png;*.gif;*.bmp;*.mp4;*.pdf;*.doc;*.docx";
            dlg.Multiselect = true;
            if (dlg.ShowDialog() != true)
                return;
            FileInfo[] files = dlg.Files.Select(f => new FileInfo(f.FullName)).ToArray();
            if (files.Length == 0)
                return;
            if (!Autoquicksave("从文件新建前"))
                return;
            Mold mold = new Mold(Path.GetFileNameWithoutExtension(files[0].Name), 1080, 1920, 72);
            filepath = null;
            setMold(mold, null);
            Paper blank = papers[0];
            AddPaper(files, double.NaN, double.NaN);
            if (papers.Count > 1 && blank.Containers.Count == 0)
            {
                UndoManager.IsIniting = true;
                papers.Remove(blank);
                UndoManager.IsIniting = false;
            }
            UndoManager.ClearAll();
        }

        /// <summary>
        /// Opens a file by its kind: a design (.tbf), a piece (.tbi), a PSD/PSB/AI/CDR, a design as
        /// JSON, or pictures and video as a new design.
        /// </summary>
        public void OpenFile(FileInfo file)
        {
            if (file == null || !file.Exists)
            {
                Loader.HideLoading();
                return;
            }
            string ext = file.Extension.ToLower();
            if (ext == ".psd" || ext == ".psb" || ext == ".ai" || ext == ".cdr")
            {
                OpenpsdMold(file, false);
            }
            else if (ext == ".tbf" || ext == ".tbi")
            {
                Loader.ShowLoading("打开文件中，请稍候");
                openMoldFile(file.FullName, ext == ".tbf");
            }
            else if (ext == ".json")
            {
                unzipMoldBystream(File.ReadAllBytes(file.FullName));
            }
            else
            {
                Mold mold = new Mold(Path.GetFileNameWithoutExtension(file.Name), 1080, 1920, 72);
                filepath = null;
                setMold(mold, null);
                Paper blank = papers[0];
                AddPaper(new FileInfo[] { file }, double.NaN, double.NaN);
                if (papers.Count > 1)
                {
                    UndoManager.IsIniting = true;
                    papers.Remove(blank);
                    UndoManager.IsIniting = false;
                }
                UndoManager.ClearAll();
            }
            Loader.HideLoading();
        }

        /// <summary>
        /// Imports a layered file. PSD/PSB are read here (layers, texts, paths) or converted on the
        /// server, as the user chooses; isaddpaper adds the result as a new page of this design,
        /// otherwise it becomes the design. AI and CDR are converted on the server.
        /// </summary>
        public void OpenpsdMold(FileInfo file, bool isaddpaper = true)
        {
            string ext = file.Extension.ToLower();
            if (ext == ".psd" || ext == ".psb")
            {
                // The user chooses between reading the file here and the server's conversion.
                PsdImportModeWindow mode = new PsdImportModeWindow();
                mode.Closed += (s, e) =>
                {
                    if (mode.DialogResult == true && mode.UseNewMode)
                        ImportpsdMold(file, isaddpaper);
                    else
                        OpenpsdOnServer();
                };
                mode.Show();
                return;
            }
            if (ext == ".ai" || ext == ".cdr")
            {
                OpenpsdOnServer();
                return;
            }
            ImportpsdMold(file, isaddpaper);
        }

        /// <summary>Converts a layered file on the server, which needs a signed-in user.</summary>
        void OpenpsdOnServer()
        {
            if (!WebContext.Current.User.IsAuthenticated)
            {
                MessageBox.Show("请先登陆！");
                return;
            }
            ProductDialog dialog = ResourceWindows.MoldWindow;
            dialog.isopenpsdfiles = true;
            dialog.Show();
        }

        /// <summary>Reads a PSD/PSB here (layers, texts, paths) into a new page or the design.</summary>
        void ImportpsdMold(FileInfo file, bool isaddpaper)
        {
            Loader.ShowLoading("导入中，请稍候");
            try
            {
                ValriLia.PSDImport.PsdImportResult result;
                using (Stream s = file.OpenRead())
                {
                    result = ValriLia.PSDImport.PsdImporter.Import(s, file.Name);
                }
                if (result == null || result.Paper == null)
                {
                    MessageBox.Show("导入失败");
                    return;
                }
                foreach (BaseImage bi in result.Images)
                    AddToLayouterImages(bi);
                foreach (PathResource pr in result.Paths)
                    if (GetPath(pr.ID, true) == null)
                        PathResources.Add(pr);
                if (isaddpaper)
                {
                    AddPaper(result.Paper);
                    SelectedPaper = result.Paper;
                }
                else
                {
                    filepath = null;
                    setMold(new Mold(Path.GetFileNameWithoutExtension(file.Name), result.Paper, GlobalConfig.DPI), null);
                }
                if (result.Warnings.Count > 0)
                    Loader.ShowInfo(string.Join("\r\n", result.Warnings.ToArray()), 5);
            }
            catch (Exception ex)
            {
                MessageBox.Show("导入失败：" + ex.Message);
            }
            finally
            {
                UndoManager.IsIniting = false;
                Loader.HideLoading();
            }
        }

        /// <summary>
        /// Saves the design as a source file (.tbf) where the user chooses.
        /// </summary>
        public void Save()
        {
            SaveFileDialog sfd = new SaveFileDialog();
            sfd.Filter = "图旺旺源文件 (*.tbf)|*.tbf";
            sfd.DefaultExt = ".tbf";
            sfd.DefaultFileName = Title + ".tbf";
            if (sfd.ShowDialog() != true)
                return;
            Loader.ShowLoading("保存中");
            try
            {
                SelectedContainer = null;
                SaveMoldToStream(sfd.OpenFile());
                unsavetime = 0;
                MessageBox.Show("保存成功！");
            }
            catch (Exception ex)
            {
                MessageBox.Show("保存失败：" + ex.Message);
            }
            finally
            {
                Loader.HideLoading();
            }
        }

        private Product selectingproduct;

        /// <summary>
        /// Opens a template of the store (a product) in place of this design: its file is
        /// downloaded, then read as a design file, a design as JSON, or a single page.
        /// </summary>
        public void ChangeSelectingPapers(Product product)
        {
            if (product == null)
                return;
            selectingproduct = product;
            downloadProduct(new ResourceDownloader(product.ID.ToString(), product.FileID, "Product", product.Title), product.Title);
        }

        /// <summary>
        /// The same for the product with this number (typed in the template search box).
        /// </summary>
        public void ChangeSelectingPapers(int productid)
        {
            downloadProduct(new ResourceDownloader(productid.ToString(), "Product", productid.ToString()), null);
        }

        private void downloadProduct(ResourceDownloader downloader, string title)
        {
            downloader.downloadCompleted += (s, e) =>
            {
                Loader.HideLoading();
                if (e == null || e.Result == null)
                {
                    MessageBox.Show("加载错误：" + (e == null ? "" : e.ErrorMessage));
                    return;
                }
                byte[] bytes;
                using (MemoryStream ms = new MemoryStream())
                {
                    e.Result.CopyTo(ms);
                    bytes = ms.ToArray();
                }
                if (!openMoldBytes(bytes, title))
                    MessageBox.Show("模板格式错误");
            };
            downloader.Start(true);
            if (downloader.Status == FileDownLoadStatus.Pending || downloader.Status == FileDownLoadStatus.Loading)
                Loader.ShowLoading(new ProgressLoading(downloader, true));
        }

        /// <summary>
        /// A design given as bytes: a design file, a design as JSON (MoldAndResource), or one page
        /// packed by ZipOp.
        /// </summary>
        private bool openMoldBytes(byte[] bytes, string title)
        {
            Mold mold = null;
            try
            {
                mold = readMold(new MemoryStream(bytes));
            }
            catch (Exception)
            {
            }
            if (mold != null)
            {
                filepath = null;
                setMold(mold, null);
                return true;
            }
            try
            {
                MoldAndResource m = new DataContractJsonSerializer(typeof(MoldAndResource)).ReadObject(new MemoryStream(bytes)) as MoldAndResource;
                if (m != null && m.Mold != null && m.Mold.PapersTemplate != null && m.Mold.PapersTemplate.Papers != null && m.Mold.PapersTemplate.Papers.Count > 0)
                {
                    filepath = null;
                    setMold(m.Mold, m.MoldResources);
                    return true;
                }
            }
            catch (Exception)
            {
            }
            try
            {
                Paper paper = ZipOp.UnZip(new MemoryStream(bytes), new Paper()) as Paper;
                if (paper != null)
                {
                    filepath = null;
                    setMold(new Mold(title ?? "", paper, GlobalConfig.DPI), null);
                    return true;
                }
            }
            catch (Exception)
            {
                UndoManager.IsIniting = false;
            }
            return false;
        }

        #endregion

        #region snapshots

        /// <summary>
        /// Reads the snapshot lists again from the store.
        /// </summary>
        public void UpdateHistories()
        {
            if (histories == null) histories = new ObservableCollection<fileandtime>();
            if (autoHistories == null) autoHistories = new ObservableCollection<string>();
            histories.Clear();
            autoHistories.Clear();
            try
            {
                LoadUtils.CreateDir("temp"); LoadUtils.CreateDir("autotemp");
                string temp = LoadUtils.MakeFolderPath("temp");
                foreach (string f in Directory.EnumerateFiles(temp, "*.tbf", SearchOption.TopDirectoryOnly).OrderByDescending(p => File.GetLastWriteTime(p)))
                {
                    histories.Add(new fileandtime() { FileName = Path.GetFileNameWithoutExtension(f), CreatTime = File.GetLastWriteTime(f), Folder = "temp", DisPlayFolderName = "本地快照", IsEditable = true });
                }
                string auto = LoadUtils.MakeFolderPath("autotemp");
                foreach (string f in Directory.EnumerateFiles(auto, "*.tbf", SearchOption.TopDirectoryOnly).OrderByDescending(p => File.GetLastWriteTime(p)))
                {
                    string name = Path.GetFileNameWithoutExtension(f);
                    if (name != BrokenFileName)
                        autoHistories.Add(name);
                }
            }
            catch (Exception)
            {
            }
            RaisePropertyChanged("Histories");
            RaisePropertyChanged("AutoHistories");
        }

        /// <summary>
        /// Saves a snapshot the user keeps (in "temp"), named after the design and the time.
        /// </summary>
        public void createHistory()
        {
            string name = safeName(Title) + DateTime.Now.ToString("yyyyMMddHHmmss");
            Loader.ShowLoading("创建快照中");
            try
            {
                if (saveMoldFile(LoadUtils.MakeFilePath("temp", name + ".tbf")))
                {
                    UpdateHistories();
                    Loader.ShowInfo("已创建快照：" + name, 2);
                }
            }
            finally
            {
                Loader.HideLoading();
            }
        }

        /// <summary>
        /// Saves an automatic snapshot (in "autotemp") before an operation that may fail; false
        /// when it could not be written, and then the operation does not go on. isbroken writes the
        /// crash-recovery snapshot the timer keeps.
        /// </summary>
        public bool Autoquicksave(string title, bool isbroken = false)
        {
            if (papers == null || papers.Count == 0)
                return true;
            string name = isbroken ? BrokenFileName : safeName(title) + DateTime.Now.ToString("yyyyMMddHHmmssfff");
            bool ok = saveMoldFile(LoadUtils.MakeFilePath("autotemp", name + ".tbf"));
            if (ok && !isbroken)
            {
                lastAutoHistory = name;
                trimAutoHistories();
                UpdateHistories();
            }
            return ok;
        }

        private string lastAutoHistory;

        /// <summary>
        /// The title without the characters a file name cannot hold.
        /// </summary>
        private static string safeName(string title)
        {
            string name = string.IsNullOrEmpty(title) ? "未命名" : title;
            foreach (char c in Path.GetInvalidFileNameChars().Concat(new char[] { '?', '<', '>', ':', '/', '\\', '*', '|', '"' }))
                name = name.Replace(c.ToString(), "");
            return name.Trim() == "" ? "未命名" : name.Trim();
        }

        private void trimAutoHistories()
        {
            try
            {
                List<string> files = Directory.EnumerateFiles(LoadUtils.MakeFolderPath("autotemp"), "*.tbf", SearchOption.TopDirectoryOnly)
                    .Where(f => Path.GetFileNameWithoutExtension(f) != BrokenFileName)
                    .OrderByDescending(f => File.GetLastWriteTime(f)).ToList();
                foreach (string f in files.Skip(MaxAutoHistoryCount))
                    File.Delete(f);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Puts every picture of the design into the store and gives back the design and its
        /// resources, without writing a .tbf (the upload to the phone reads the store).
        /// </summary>
        public bool AutoquicksavewithoutTBF(out Mold mold, out MoldResources resources)
        {
            mold = null;
            resources = null;
            try
            {
                MoldAndResource mr = jsonSaveResource();
                foreach (BaseImage bi in mr.MoldResources.ImageFileList)
                {
                    if (!LoadUtils.IsInStore(bi.ID, "image"))
                    {
                        if (bi.Image == null)
                            return false;
                        LoadUtils.WriteBitmapSourceToStore(bi.Image, bi.ID, "image");
                    }
                }
                mold = mr.Mold;
                resources = mr.MoldResources;
                using (MemoryStream ms = new MemoryStream())
                {
                    new DataContractJsonSerializer(typeof(MoldAndResource)).WriteObject(ms, mr);
                    File.WriteAllBytes(LoadUtils.MakeFilePath("autotemp", safeName(Title) + DateTime.Now.ToString("yyyyMMddHHmmss") + ".json"), ms.ToArray());
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Brings back the newest automatic snapshot (the one taken before a failed operation).
        /// </summary>
        public void recoverAutoHistoryLast()
        {
            string name = lastAutoHistory;
            if (name == null)
            {
                try
                {
                    name = Directory.EnumerateFiles(LoadUtils.MakeFolderPath("autotemp"), "*.tbf", SearchOption.TopDirectoryOnly)
                        .Where(f => Path.GetFileNameWithoutExtension(f) != BrokenFileName)
                        .OrderByDescending(f => File.GetLastWriteTime(f)).Select(f => Path.GetFileNameWithoutExtension(f)).FirstOrDefault();
                }
                catch (Exception)
                {
                }
            }
            if (name == null)
            {
                MessageBox.Show("没有可恢复的快照");
                return;
            }
            recoverAutoHistory(name);
        }

        public void recoverAutoHistory(string name)
        {
            if (string.IsNullOrEmpty(name))
                return;
            string path = LoadUtils.MakeFilePath("autotemp", name + ".tbf");
            if (!File.Exists(path))
            {
                MessageBox.Show("快照文件不存在");
                return;
            }
            string keepfile = filepath;
            if (openMoldFile(path, false))
                filepath = keepfile;
        }

        public void recoverHistory(fileandtime file)
        {
            if (file == null)
                return;
            string path = LoadUtils.MakeFilePath(string.IsNullOrEmpty(file.Folder) ? "temp" : file.Folder, file.FileName + ".tbf");
            if (!File.Exists(path))
            {
                MessageBox.Show("快照文件不存在");
                UpdateHistories();
                return;
            }
            openMoldFile(path, false);
        }

        /// <summary>
        /// Opens a snapshot chosen in the snapshot manager (.tbf, or a design saved as .json).
        /// </summary>
        public void Loadtemp(fileandtime file)
        {
            if (file == null)
                return;
            string folder = string.IsNullOrEmpty(file.Folder) ? "temp" : file.Folder;
            string json = LoadUtils.MakeFilePath(folder, file.FileName + ".json");
            if (!File.Exists(LoadUtils.MakeFilePath(folder, file.FileName + ".tbf")) && File.Exists(json))
            {
                unzipMoldBystream(File.ReadAllBytes(json));
                return;
            }
            recoverHistory(new fileandtime() { FileName = file.FileName, Folder = folder });
        }

        public void DeleteHistory(fileandtime file)
        {
            if (file == null)
                return;
            try
            {
                File.Delete(LoadUtils.MakeFilePath("temp", file.FileName + ".tbf"));
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            histories.Remove(file);
        }

        public void RenameHistory(fileandtime file)
        {
            if (file == null)
                return;
            SetHistroyNameWindow w = new SetHistroyNameWindow(file);
            EventHandler closed = null;
            closed = (s, e) =>
            {
                w.Closed -= closed;
                UpdateHistories();
            };
            w.Closed += closed;
            w.ShowDialog();
        }

        public void DeleteAutoHistory(string name)
        {
            try
            {
                File.Delete(LoadUtils.MakeFilePath("autotemp", name + ".tbf"));
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            autoHistories.Remove(name);
        }

        /// <summary>
        /// Whether the last run ended without closing the design (its recovery snapshot is still
        /// there).
        /// </summary>
        public static bool HasBrokenFile()
        {
            try
            {
                return File.Exists(LoadUtils.MakeFilePath("autotemp", BrokenFileName + ".tbf"));
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Offers to open the design the last run left; either way the recovery snapshot is then
        /// kept as an ordinary automatic snapshot.
        /// </summary>
        public void RecoverBrokenFile()
        {
            string path = LoadUtils.MakeFilePath("autotemp", BrokenFileName + ".tbf");
            if (!File.Exists(path))
                return;
            string kept = LoadUtils.MakeFilePath("autotemp", "上次未正常退出" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".tbf");
            if (MessageBox.Show("上次没有正常退出，是否恢复上次编辑的作品？", "恢复", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                openMoldFile(path, false);
            }
            try
            {
                File.Move(path, kept);
            }
            catch (Exception)
            {
            }
            UpdateHistories();
        }

        /// <summary>
        /// Clears the recovery snapshot when the design is closed normally.
        /// </summary>
        public static void ClearBrokenFile()
        {
            try
            {
                string path = LoadUtils.MakeFilePath("autotemp", BrokenFileName + ".tbf");
                if (File.Exists(path))
                    File.Delete(path);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Puts back the pages kept in PaperTemplate before a large export split them.
        /// </summary>
        public void recoverOldPapers(bool isclearmemory)
        {
            UndoManager.IsIniting = true;
            if (paperTemplate != null && paperTemplate.Papers != null && paperTemplate.Papers != papers)
            {
                int index = Math.Max(0, papers.IndexOf(selectedPaper));
                ObservableCollection<Paper> old = paperTemplate.Papers;
                selectedPaper = null;
                Papers = old;
                foreach (Paper p in old)
                    p.MakeBrush();
                SelectedPaper = old[Math.Min(index, old.Count - 1)];
            }
            UndoManager.IsIniting = false;
            UndoManager.ClearAll();
            if (isclearmemory)
            {
                clearUnUsedResource();
                Helps.clearMemory(1000);
            }
        }

        /// <summary>
        /// When memory runs short the program restarts itself with the design: it is saved as the
        /// recovery snapshot and the launcher starts the program again (which offers to recover).
        /// </summary>
        public void RequestReopenForMemory(bool isask)
        {
            RequestReopenForMemory(isask, null, false);
        }

        public void RequestReopenForMemory(bool isask, string appid, bool isupdate)
        {
            if (reopenFlowActive)
                return;
            if (isask && MessageBox.Show(isupdate ? "新版本已下载，是否重启软件？" : "内存占用较高，是否保存后重启软件？", "请确认", MessageBoxButton.OKCancel) != MessageBoxResult.OK)
                return;
            reopenFlowActive = true;
            try
            {
                if (!Autoquicksave(BrokenFileName, true))
                    return;
                string id = appid;
                if (string.IsNullOrEmpty(id))
                {
                    string fullAppId;
                    id = System.Windows.Deployment.GetAppIdForUri(Application.Current.Host.Source, out fullAppId);
                }
                // The launcher starts the installed application again; the new instance finds
                // the recovery snapshot and offers it.
                Helps.SilverlightExcuteCommand(id);
            }
            catch (Exception ex)
            {
                MessageBox.Show("重启失败：" + ex.Message);
            }
            finally
            {
                reopenFlowActive = false;
            }
        }

        /// <summary>
        /// Lets go of what the undo history and the unused resources hold; the design stays (the upload to the phone
        /// converts and sends it after this).
        /// </summary>
        public void clear()
        {
            UndoManager.ClearAll();
            clearUnUsedResource();
        }

        /// <summary>
        /// Lets go of the selection and of what the undo history holds.
        /// </summary>
        public void clear1()
        {
            SelectedContainer = null;
            UndoManager.ClearAll();
            clearUnUsedResource();
        }

        #endregion
    }
}
