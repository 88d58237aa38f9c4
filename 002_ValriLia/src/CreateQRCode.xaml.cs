/*
 * Creates a QR code entry on a web service from a title, either directly or from a chosen PDF or
 * Word document. With no file, createscan posts the title and opens the editor page from the
 * reply. With a file, an external tool turns the document into numbered JPEG pages, trimimages
 * trims and resizes them in one cmd chain, uploadimages sends each page, and createScanWithImages
 * posts the folder, base name and page count. Each stage runs only if the one before it succeeded.
 * The dialog closes with DialogResult true once the id, guid and title are stored.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.Windows.Input;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.ComponentModel.DataAnnotations;
using QuarafenNative.Utility;
using System.Windows.Controls.Primitives;
using System.Runtime.InteropServices.Automation;

namespace ValriLia
{
    public partial class CreateQRCode : FloatableWindow
    {

        /// <summary>
        /// These are set from the service reply just before DialogResult is set to true, so a
        /// caller reads all three after the dialog closes; qrcodeTitle holds the trimmed title.
        /// </summary>
        public string qrguid { set; get; }
        public int    qrcodid { set; get; }
        public string qrcodeTitle { set; get; }
        public CreateQRCode()
        {
            InitializeComponent();
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            string  title = this.qrcodetitle.Text.Trim();
            // Titles over 100 characters are rejected before any work starts, and the length is
            // measured after trimming.
            if (title.Length > 100)
            {
                MessageBox.Show("标题太长");
                return;
            }

            // A chosen file picks the document path: names ending in pdf, in any letter case, go
            // to createbypdf, and every other file, such as .doc or .docx, goes to createbydoc. No
            // file means a plain scan entry.
            if (this.uploadName.Text!="")
            {
                if (this.uploadName.Text.ToLower().EndsWith ("pdf"))
                {
                    createbypdf();
                }else
                {
                    createbydoc();
                } 
            }else
            {
                createscan();
            }
          
            
        }

        private void createbydoc()
        {
            // okinfo shows progress and is collapsed again on every failure branch; on success it
            // stays visible through the upload stages.
            this.okinfo.Visibility = Visibility.Visible;
            this.stepinfo.Text = "第1步：word转图片，共3步（这步时间较久）";
            Random r=new Random ();
            // Base name for every file and folder of this job: pcewm, then the time as
            // yyyyMMddHmmss, then r.Next(10,99), which gives 10 to 98. folder is the date part
            // only and is sent to the server later.
            string randomname = string.Format("pcewm{0}{1}", DateTime.Now.ToString("yyyyMMddHmmss"), r.Next(10,99));
            string folder = DateTime.Now.ToString("yyyyMMdd");
            bool done=  doctoimages(this.uploadName.Text , randomname);
            if (done)
            {
                this.stepinfo.Text = "第2步：处理图片，共3步";

                bool donetrim = trimimages(randomname);
                if (donetrim)
                {
                    uploadimages(randomname, folder);
                }
                
                else
                {
                    MessageBox.Show("图片处理失败");
                    this.okinfo.Visibility = Visibility.Collapsed;
                }
            }else
            {
                MessageBox.Show("pdf转化失败");
                this.okinfo.Visibility = Visibility.Collapsed;
            }
        }

        private void createbypdf()
        {
            this.okinfo.Visibility = Visibility.Visible;
            this.stepinfo.Text = "第1步：pdf转图片，共3步（这步时间较久）";
            Random r = new Random();
            // Same naming as createbydoc, but the suffix comes from r.Next(1000, 9999), so it
            // falls between 1000 and 9998.
            string randomname = string.Format("pcewm{0}{1}", DateTime.Now.ToString("yyyyMMddHmmss"), r.Next(1000, 9999));
            string folder = DateTime.Now.ToString("yyyyMMdd");
            bool done = pdftoimages(this.uploadName.Text, randomname);
            if (done)
            {
                this.stepinfo.Text = "第2步：处理图片，共3步";

                bool donetrim = trimimages(randomname);
                if (donetrim)
                {
                    uploadimages(randomname, folder);
                }

                else
                {
                    MessageBox.Show("图片处理失败");
                    this.okinfo.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                MessageBox.Show("pdf转化失败");
                this.okinfo.Visibility = Visibility.Collapsed;
            }
        }

        private void createscan()
        {
            string title = this.qrcodetitle.Text.Trim();
            // The title goes into the form body as it is, without URL encoding.
            string postDatas = "name=" + this.qrcodetitle.Text.Trim();
            ApiDownloader downloader = new ApiDownloader("http://www.qrservice.example/Scan/CreateScan", postDatas, "", false);
            downloader.downloadCompleted += (ss, ee) =>
                {
                    if (ee.Error == null) //没错
                    {
                        WebApiCallBack<QRCodeCreateFeedback> re = null;
                        // The reply is JSON wrapped in WebApiCallBack. A false status throws from
                        // inside the completion handler, while a set ee.Error skips the handler
                        // body entirely.
                        re = Helps.GetOjectFromJson<WebApiCallBack<QRCodeCreateFeedback>>(re, ee.Result);
                        if (re.status)
                        {
                            string lobook_login_ticket = re.data.login_ticket ;
                            int scan_id = re.data.scan_id;
                            string key = re.data.guid;
                            this.qrcodid = scan_id;
                            this.qrguid  = key;
                            this.qrcodeTitle = title;

                            // Opens the editor page through COM automation with the default
                            // handler, passing the new scan id and the login ticket from the
                            // reply.
                            dynamic shell = AutomationFactory.CreateObject("Shell.Application");
                            shell.ShellExecute("https://editor.qrservice.example/ScanEditor/HighEditor?id=" + scan_id + "&ticket=" + lobook_login_ticket);
                            this.DialogResult = true;
                        }
                        else
                        {
                            throw new Exception("创建二维码失败");
                        }
                    }
                };
            downloader.Start(false);
        }

        private void uploadimages(  string jpgfilename, string folder)
        {
            List<Iossuploader> downloaders = new List<Iossuploader>();

            int imagecount = 0;
            // Reads from mett\a<name>, the folder trimimages writes to, where pages are named
            // <name>_1.jpg, <name>_2.jpg and so on.
            string finalfolder = LoadUtils.getfilepath("a" + jpgfilename, "mett");
            for (int i = 1; i < 1000; i++)
            {
                string imagename = jpgfilename + "_" + i + ".jpg";
                string filepath = finalfolder + "\\" + imagename;
                // Stops at the first missing page: with _1 to _3 present and _4 absent, i is 4 and
                // imagecount becomes 3.
                if (!File.Exists(filepath))
                {
                    imagecount = i - 1;
                    break;
                }
                FileInfo file = new FileInfo(filepath);
                ossuploader newdown = new ossuploader(file);
                downloaders.Add(newdown);
            }

            MultiLoading multi = new MultiLoading(downloaders);
            Loader.ShowLoading(multi);
            // Runs once all uploads finish: it waits 2 s, deletes the local trimmed folder through
            // cmd, then after another 2 s asks the server to build the code from the uploaded
            // pages.
            multi.downloadCompleted += (downloadsender, downloadargs) =>
            {
                System.Threading.Thread.Sleep(2000);
                Helps.ExcuteCommand(string.Format("/c {0}", string.Format("rd /s/q {0}", finalfolder)));
                stepinfo.Text = "第3步：生成二维码，共3步";
                UIHelper.SetTimeout(2000, () =>
                    {
                        createScanWithImages(folder, jpgfilename, imagecount);  
                    });
                
            };

            // Uploads start staggered: the first after 100 ms and each next one 100 ms later, so
            // page 5 starts at 500 ms.
            int imagetimeout = 100;
            foreach (var downloader in downloaders)
            {
                UIHelper.SetTimeout(imagetimeout, () => {
                        downloader.Start(true);
                });
                imagetimeout += 100;
            }
        }

        private void createScanWithImages(string folder,string imagename,int imagecount)
        {
            string title = this.qrcodetitle.Text.Trim();
            string postDatas = "name=" + title;
            // The server finds the pages by date folder, base name and count, which match the
            // names uploadimages used.
            postDatas += "&folder=" + folder+ "&imagefilename="+imagename +"&imagecount="  + imagecount;
            ApiDownloader downloader = new ApiDownloader("http://www.qrservice.example/Scan/CreateScanByImages", postDatas, "", false);
            downloader.downloadCompleted += (ss, ee) =>
            {
                if (ee.Error == null) //没错
                {
                    WebApiCallBack<QRCodeCreateFeedback> re = null;
                    re = Helps.GetOjectFromJson<WebApiCallBack<QRCodeCreateFeedback>>(re, ee.Result);
                    if (re.status)
                    {
                        int scan_id = re.data.scan_id;
                        string key = re.data.guid;
                        this.qrcodid = scan_id;
                        this.qrguid = key; this.qrcodeTitle = title;

                        
                        // Setting DialogResult closes the window with success; unlike createscan,
                        // no editor page is opened.
                        this.DialogResult = true;
                    }
                    else
                    {
                        MessageBox.Show("创建二维码失败");
                        this.okinfo.Visibility = Visibility.Collapsed;
                    }
                }
                else
                {
                    MessageBox.Show("创建二维码失败," + ee.Error.Message);
                    this.okinfo.Visibility = Visibility.Collapsed;
                }
            };
            downloader.Start(false);
        }

        private Boolean trimimages(string  jpgfilename)
        {       
            //剪切图像尺寸,这里生成了1000个图，在别的机器可能要提高
            LoadUtils.CreateDir("mett\\a"+jpgfilename);
            // jpgfolder holds the converter's pages and jpgfolder_trim receives the trimmed ones;
            // the a-prefixed folder is created just above so the command can write into it.
            string jpgfolder = LoadUtils.getfilepath(jpgfilename,"mett");
            string jpgfolder_trim = LoadUtils.getfilepath("a" + jpgfilename, "mett");
            string mdd = string.Empty;
            // All work goes into one cmd line. set commands define mdd, amdd and nav as path
            // prefixes, then each page adds a && step, so a failing step stops the rest of the
            // chain.
            mdd = "set mdd=" + jpgfolder + @"\&&";
            mdd += @"set amdd=" + jpgfolder_trim + @"\&&";
            mdd += @"set nav=" + NativeDllHP.GetCALTEVONavPath() ;
            string cd = @"call %nav%twwconvert86";
            for (int i = 1; i < 1000; i++)
            {
                // Input is <name><i>.jpg, the numbering the converters produce, and output is
                // <name>_<i>.jpg in the a-prefixed folder. The loop ends at the first page not on
                // disk.
                string inputfilename = "%mdd%" + jpgfilename + i + ".jpg";
                string checkfile = LoadUtils.getfilepath(jpgfilename + i + ".jpg", "mett\\"+jpgfilename);
                if (! File.Exists(checkfile))
                {
                    break;
                }
                string outinputfilename = "%amdd%" + jpgfilename + "_" + i + ".jpg";
                // Each step calls twwconvert86 on one page with -trim, +repage and a resize to
                // 1280x4000>.
                mdd += string.Format(@"&&{2} ""{0}"" -trim +repage -resize ""1280x4000>"" ""{1}""", inputfilename, outinputfilename, cd);
            }
            // Removing the source folder is the last step, so its disappearance below signals that
            // the whole chain finished.
            mdd += string.Format(@"&&rd /s/q {0}", jpgfolder);
            //cmd 命令不能大于8191个字符 
            if (mdd.Length >(8191 -91))
            {
                // The chain plus the /c prefix must stay under cmd's 8191-character limit. With 91
                // characters kept in reserve, anything over 8100 is refused before running.
                MessageBox.Show("页数太多");
                return false;
            }
            Helps.ExcuteCommand(string.Format ( "/c {0}" ,mdd));


            // Polls once a second for the source folder to vanish. After 60 s the user may wait
            // another 60 s or give up, and the loop blocks the calling thread while it sleeps.
            int cd_max = 60;
            for (int i = 0 ;i< cd_max ;i++)
            {
                if (!Directory.Exists (jpgfolder))
                {
                    break;
                }
               System.Threading.Thread.Sleep(1000);
               if (i == cd_max -1)
               {
                   if (MessageBox.Show("处理图片比较慢，是否继续等待？","请确认",MessageBoxButton .OKCancel ) ==   MessageBoxResult .OK  )
                   {
                       cd_max += 60;
                   }
                   else
                   {
                       return false;
                   }
               }
            }
            return true;
            
        }

        private bool doctoimages(string docfilepath,string  jpgfilename)
        {
            // Pages are written to mett\<name>. Because of &&, md creates mett\a<name> only after
            // w2p.exe ends with success, so that folder serves as the completion signal.
            string mdd = LoadUtils.getfilepath(jpgfilename ,"mett");
            LoadUtils.CreateDir("mett" + "\\" +jpgfilename);
            string jpgfilepath = mdd + @"\" + jpgfilename  + "%d.jpg";
            string end = @"w2p.exe";

            string cd = string.Format ("{0} \"{1}\" {2} {3}" , end, docfilepath  ,mdd, jpgfilename);
            string cd_docfolder = LoadUtils.getfilepath("a" + jpgfilename, "mett");
            cd += string.Format (@"&&md {0}",cd_docfolder);
            Helps.ExcuteCommand(string.Format("/c {0}", cd));

            //这里的文件执行有异常，故需要使用其文件夹是否存在进行判断
            int cd_max = 60;
            // Waits up to 60 s for that folder to appear and offers another 60 s each time the
            // limit is hit; cancelling returns false.
            for (int i = 0; i < cd_max; i++)
            {
                if (Directory.Exists ( cd_docfolder))
                {
                    break;
                }
                System.Threading.Thread.Sleep(1000);
                if (i == cd_max - 1)
                {
                    if (MessageBox.Show("生成图片比较慢，是否继续等待？", "请确认",MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                    {
                        cd_max += 60;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        private bool pdftoimages(string pdffilepath, string jpgfilename)
        {
            string mdd = LoadUtils.getfilepath(jpgfilename, "mett");
            LoadUtils.CreateDir("mett" + "\\" + jpgfilename);
            string jpgfilepath = mdd + @"\" + jpgfilename + "%d.jpg";
            // The 32-bit gswin executable is tried first, then the 64-bit name is used without
            // checking that it exists.
            string gswin = NativeDllHP.GetCALTEVOPathForCommand("gswin32c.exe");
            if (!File.Exists(gswin))
            {
                gswin = "gswin64c.exe"; gswin = NativeDllHP.GetCALTEVOPathForCommand(gswin);
            }
            // Renders each page at 200 dpi into JPEGs fitted to 960 by 960 points. The %d in the
            // output pattern is filled with page numbers, giving <name>1.jpg onward, which is the
            // naming trimimages expects.
            string cd = string.Format("{0} -r200 -dSAFER -dBATCH -dNOPAUSE  -sDEVICE=jpeg -dGraphicsAlphaBits=4  -dDEVICEWIDTHPOINTS=960  -dDEVICEHEIGHTPOINTS=960  -dPDFFitPage -sOutputFile=\"{1}\" \"{2}\"", gswin, jpgfilepath, pdffilepath );
            string cd_docfolder = LoadUtils.getfilepath("a" + jpgfilename, "mett");
            // As in doctoimages, the md step runs, and so signals completion, only when rendering
            // succeeded.
            cd += string.Format(@"&&md {0}", cd_docfolder);
            Helps.ExcuteCommand(string.Format("/c {0}", cd));

            //这里的文件执行有异常，故需要使用其文件夹是否存在进行判断
            int cd_max = 60;
            for (int i = 0; i < cd_max; i++)
            {
                if (Directory.Exists(cd_docfolder))
                {
                    break;
                }
                System.Threading.Thread.Sleep(1000);
                if (i == cd_max - 1)
                {
                    if (MessageBox.Show("生成图片比较慢，是否继续等待？", "请确认", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                    {
                        cd_max += 60;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void qrcodetitle_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Hides the mask element once the title box is clicked.
            this.mask.Visibility = Visibility.Collapsed;
        }

        private void LoadImage_Click(object sender, RoutedEventArgs e)
        {
            // Accepts one .pdf, .doc or .docx file and stores its full path in uploadName, which
            // OKButton_Click uses to choose the conversion path.
            OpenFileDialog openWindow = new OpenFileDialog
            {
                Filter = "pdf或doc文件 (*.pdf;*.doc;*.docx;)|*.pdf;*.doc;*.docx;",
                Multiselect = false
            };

            if (openWindow.ShowDialog() == true)
            {
                FileInfo file = openWindow.File;
                this.uploadName.Text = file.FullName;
            }
        }
    }

    /// <summary>
    /// Data part of the service reply for both create calls; only createscan uses login_ticket, to
    /// open the editor.
    /// </summary>
    public class QRCodeCreateFeedback
    {
        public int scan_id { get; set; }
        public string login_ticket { get; set;}
        public string  guid { get; set;}
    }
}
