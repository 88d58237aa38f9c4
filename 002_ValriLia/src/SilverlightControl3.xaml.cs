/*
 * Runs the ffprobe tool through a hidden command shell to write a media file's format and stream
 * details as JSON into a text file, from both the Loaded handler and Button_Click. Both calls go
 * through the imported Windows ShellExecute, passing cmd with /c so the shell handles the >
 * redirect. The returned handle is never checked. A separate handler reports the result of an
 * application update check in a message box.
 */
using System;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Runtime.InteropServices;
using System.Windows.Printing;
using System.Windows.Markup;
using System;
using System.Windows.Controls;
using System.Windows;
using System.Net.Browser;
using System.Security.Cryptography;
using System.ServiceModel;
using ImageTools;
using System.Windows.Controls;
namespace ValriLia
{
    public partial class SilverlightControl3 : UserControl
    {
        /// <summary>
        /// Passing 0 as nShowCmd hides the launched window, so no console appears while ffprobe
        /// runs.
        /// </summary>
        [DllImport("shell32.dll")]
        public static extern IntPtr ShellExecute(IntPtr hwnd,  //父窗体句柄
     string lpOperation,   //命令类型
     string lpFile,     //要执行的文件
     string lpParameters, //文件参数
     string lpDirectory,   //默认打开目录
     int nShowCmd  //显示命令
     );

        public SilverlightControl3()
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(SilverlightControl3_Loaded);
        }

        void SilverlightControl3_Loaded(object sender, RoutedEventArgs e)
        {
            
            String pri = "-v quiet -print_format json -show_format -show_streams  J:\\ffmpeg\\input.mp4  >c:\\text125.txt";
            // The working directory is set to the ffmpeg folder so cmd finds ffprobe.exe by bare
            // name; Button_Click passes null instead and gives the full path.
            IntPtr hinstance = ShellExecute(IntPtr.Zero, "open", "cmd", "/c ffprobe.exe " + pri, @"j:\ffmpeg", 0);
            return;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            
            {
                
                IntPtr hinstance = ShellExecute(IntPtr.Zero, "open", "cmd", "/c j:\\ffmpeg\\ffprobe.exe -print_format json -show_format -show_streams  J:\\oukliuuu14.mp4 >c:\\text1255.txt", null, 0);
            }
        }

        /// <summary>
        /// Unsubscribes first so a later update check does not call this handler again;
        /// PlatformNotSupportedException gets its own message, separate from other errors.
        /// </summary>
        private void Application_CheckAndDownloadUpdateCompleted(object sender, CheckAndDownloadUpdateCompletedEventArgs e)
        {
            (sender as Application).CheckAndDownloadUpdateCompleted -= Application_CheckAndDownloadUpdateCompleted;
            if (e.Error != null)
            {
                if (e.Error is PlatformNotSupportedException)
                {
                    MessageBox.Show("App_NeedUpgradePlatform");
                }
                else
                {
                    MessageBox.Show("App_UpgradeError: " + e.Error.Message);
                }
            }
            else if (e.UpdateAvailable)
            {
                MessageBox.Show("App_UpgradeCompleted");
            }
            else
            {
                MessageBox.Show("App_NoUpdate");
            }
        }
    }
}
