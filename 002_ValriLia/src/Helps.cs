/*
 * Gathers the desktop-side helpers of an elevated-trust Silverlight client: native and COM calls
 * into the shell, registry, wininet and window manager, IE network repair, a file association,
 * font config persistence, path, text, geometry and vertical-text transforms, and media and image
 * import. Most media and image work starts ffprobe, ffmpeg or twwconvert86 through the COM
 * ShellExecute wrapper, which returns at once. The calling thread then sleeps in one-second steps
 * until the output file exists and FileIsUsed reports it free. Probe results travel as JSON files
 * that getMediaformat reads and then deletes. Two static style lists are built once and cached,
 * and several builders toggle UndoManager flags around object creation.
 */
using FirstLook.ServiceModel.DomainServices.Client.Security;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.Automation;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography;
using System.ServiceModel.DomainServices.Client.ApplicationServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Browser;
using System.Windows.Threading;
using ValriLia.GB2312;
using ValriLia.Web;
using ValriLia.Controls;
using QuarafenNative.Utility;
using ValriLia.LoginUI;
using System.Windows.Resources;
using System.Windows.Markup;
using GeneralInterFace;
using System.Windows.Navigation;
using System.ServiceModel;

namespace ValriLia
{
    /// <summary>
    /// Static so its extension methods (DeepClone, Count, GetJsonOBject, IsImage and the JSON
    /// readers) can be called on any value; besides constants it keeps only the two lazily built
    /// style caches further down.
    /// </summary>
    public static class Helps
    {
        /// <summary>
        /// Option codes for InternetSetOption; openInternatset sends SETTINGS_CHANGED and then
        /// REFRESH so wininet re-reads the registry values it has just rewritten.
        /// </summary>
        private const int INTERNET_OPTION_SETTINGS_CHANGED = 39;
        private const int INTERNET_OPTION_REFRESH = 37;
        /// <summary>
        /// SetWindowPos flags, OR-ed to 20 in ResizeForegroundWindow so the window keeps its
        /// stacking position and does not take focus while it is moved and sized.
        /// </summary>
        private const uint SWP_NOZORDER = 4u;
        private const uint SWP_NOACTIVATE = 16u;

        /// <summary>
        /// Direct P/Invoke of the shell launcher; the COM-based wrapper below has the same
        /// parameter list, so either can be called with the same arguments.
        /// </summary>
        [DllImport("shell32.dll", EntryPoint = "ShellExecute")]
        public static extern IntPtr NativeShellExecute(IntPtr hwnd, string lpOperation, string lpFile, string lpParameters, string lpDirectory, int nShowCmd);

        /// <summary>
        /// ShellExecute through the shell's own object (Shell.Application, elevated trust), as the shared
        /// part's Helps.ExcuteCommand runs its command lines; returns a value above 32, as ShellExecute does on success.
        /// </summary>
        public static IntPtr ShellExecute(IntPtr hwnd, string lpOperation, string lpFile, string lpParameters, string lpDirectory, int nShowCmd)
        {
            // Shell.Application.ShellExecute takes its arguments in a different order (file,
            // parameters, directory, operation, show) and hwnd is not passed on. It starts the
            // process and returns without waiting, which is why callers poll for output files
            // afterwards. A show value of 0 keeps the window hidden and 1 shows it.
            AutomationFactory.CreateObject("Shell.Application").ShellExecute(lpFile, lpParameters, lpDirectory, lpOperation, nShowCmd);
            // A fixed value; no caller in this class reads it.
            return new IntPtr(42);
        }

        /// <summary>
        /// Both TTFNameLibrary exports return a raw pointer rather than a string, so any caller has
        /// to marshal the text itself; the path goes in as an ANSI string.
        /// </summary>
        [DllImport("TTFNameLibrary.dll", EntryPoint = "GetFamilyNameAndPost", CharSet = CharSet.Ansi)]
        public static extern IntPtr GetFamilyNameAndPost(string fromFilePath);

        [DllImport("TTFNameLibrary.dll", EntryPoint = "GetFamilyName", CharSet = CharSet.Ansi)]
        public static extern IntPtr GetFamilyName(string fromFilePath);

        /// <summary>
        /// Imported from the Internet Options control panel module rather than a regular DLL name;
        /// SetLastError keeps the Win32 error for Marshal.GetLastWin32Error.
        /// </summary>
        [DllImport("inetcpl.cpl", EntryPoint = "ResetIEtoDefaults", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern int ResetIEtoDefaults();

        /// <summary>
        /// Called with a null handle and no buffer, so the option applies process-wide rather than
        /// to one internet session.
        /// </summary>
        [DllImport("wininet.dll", EntryPoint = "InternetSetOption", SetLastError = true)]
        public static extern bool InternetSetOption(IntPtr hInternet, int dwOption, IntPtr lpBuffer, int dwBufferLength);

        /// <summary>
        /// Writes into the wininet cookie store; ClearSiteCookies uses it with a past expiry to
        /// remove cookies.
        /// </summary>
        [DllImport("wininet.dll", EntryPoint = "InternetSetCookie", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool InternetSetCookie(string lpszUrl, string lpszCookieName, string lpszCookieData);

        /// <summary>
        /// lpdwSize is in-out: the buffer capacity on entry, the length written on return.
        /// </summary>
        [DllImport("wininet.dll", EntryPoint = "InternetGetCookie", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool InternetGetCookie(string lpszUrl, string lpszCookieName, StringBuilder lpszCookieData, ref int lpdwSize);

        /// <summary>
        /// Returns whichever window has focus system-wide, which may belong to another process.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "GetForegroundWindow")]
        public static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll", EntryPoint = "SetWindowPos")]
        public static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags);

        /// <summary>
        /// 从IE的cookie中读取网站的token
        /// </summary>
        public static string GetSiteJwtToken()
        {
            // Every failure, including a missing cookie, ends in the empty string below, so
            // callers cannot tell an absent token from a failed lookup.
            try
            {
                // Capacity is passed by reference; a cookie string longer than this makes the call
                // fail, and the method then returns the empty string.
                int size = 4096;
                StringBuilder cookieData = new StringBuilder(size);
                if (InternetGetCookie("http://www.designsite.example", null, cookieData, ref size))
                {
                    string cookies = cookieData.ToString();
                    // wininet returns every cookie for the URL as 'name=value; name=value'; each
                    // part is trimmed before matching. Example: 'userid=7; token=ab=c' yields the
                    // item 'token=ab=c', index 5, and the value 'ab=c'.
                    foreach (string cookie in cookies.Split(new char[] { ';' }))
                    {
                        string item = cookie.Trim();
                        int index = item.IndexOf('=');
                        // index > 0 skips parts with no '=' or an empty name; the name comparison
                        // is exact and case-sensitive, and because IndexOf finds the first '=' any
                        // '=' inside the value is kept.
                        if (index > 0 && item.Substring(0, index) == "token")
                        {
                            return item.Substring(index + 1);
                        }
                    }
                }
            }
            catch
            {
            }
            return "";
        }

        /// <summary>
        /// 清除网站登录相关的cookie
        /// </summary>
        public static void ClearSiteCookies()
        {
            try
            {
                // An expiry in the past makes wininet drop the cookie; the value itself is emptied
                // as well.
                string expires = "; expires=Thu, 01-Jan-1970 00:00:01 GMT";
                string[] names = new string[] { ".ASPXAUTH", "token", "userid" };
                // Both host forms are written because a cookie stored for one host name is not
                // replaced by a write to the other.
                string[] urls = new string[] { "http://www.designsite.example", "http://designsite.example" };
                foreach (string url in urls)
                {
                    foreach (string name in names)
                    {
                        // Example write: name 'token' on the first URL sends 'token=; expires=...'
                        // for that host only.
                        InternetSetCookie(url, name, name + "=" + expires);
                    }
                }
                // A third pass adds a domain attribute so cookies scoped to the whole domain,
                // which the host-only writes above do not match, expire too.
                foreach (string name in names)
                {
                    InternetSetCookie("http://www.designsite.example", name, name + "=" + expires + "; domain=.designsite.example");
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// 调整前台窗口的位置和大小
        /// </summary>
        public static void ResizeForegroundWindow(int x, int y, int width, int height)
        {
            // Win32 failures only show as a false return from SetWindowPos, which is ignored; the
            // catch covers interop exceptions.
            try
            {
                IntPtr hwnd = GetForegroundWindow();
                // With no foreground window the handle is IntPtr.Zero and nothing is moved.
                if (hwnd != IntPtr.Zero)
                {
                    // x, y, width and height are screen pixels; hWndInsertAfter is ignored because
                    // SWP_NOZORDER is set.
                    SetWindowPos(hwnd, IntPtr.Zero, x, y, width, height, SWP_NOZORDER | SWP_NOACTIVATE);
                }
            }
            catch
            {
            }
        }

        public static Uri GetDllResourceUri(string _executingAssembly, string fileName)
        {
            // Builds a relative resource URI in the '/Assembly;component/path' form. Example:
            // ('MyLib', '/img/a.png') gives '/MyLib;component/img/a.png'; leading slashes are
            // trimmed so the separator never doubles.
            return new Uri(string.Format(CultureInfo.InvariantCulture, "/{0};component/{1}", _executingAssembly, fileName.TrimStart(new char[] { '/' })), UriKind.Relative);
        }

        /// <summary>
        /// 注册.tbf文件的打开方式
        /// </summary>
        public static void regopentbf()
        {
            // WScript.Shell comes from COM automation, which needs elevated trust; the using block
            // disposes the automation object when done.
            using (dynamic shell = AutomationFactory.CreateObject("WScript.Shell"))
            {
                try
                {
                    // A trailing backslash makes RegRead return the key's default value instead of
                    // a named value. Both the per-user and the machine-wide class keys are read; a
                    // FileNotFoundException from either read switches to the catch block below,
                    // which writes the keys.
                    string uservalue = shell.RegRead("HKEY_CURRENT_USER\\SOFTWARE\\Classes\\图旺旺.file\\");
                    string rootvalue = shell.RegRead("HKEY_CLASSES_ROOT\\图旺旺.file\\");
                    // && binds tighter than ||, so the method returns when either location already
                    // holds the expected description text; otherwise every key is rewritten.
                    if (uservalue != null && uservalue == "图旺旺源文件 (.tbf)" || rootvalue != null && rootvalue == "图旺旺源文件 (.tbf)")
                    {
                        return;
                    }
                    try
                    {
                        // turnpath is <MyDocuments>\CALTEVO, where the icon and the launcher
                        // executable are expected; getSystemDLL builds the same folder.
                        string turnpath = string.Format(CultureInfo.InvariantCulture, "{0}{1}CALTEVO", System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), System.IO.Path.DirectorySeparatorChar);
                        // Writes only under HKCU\SOFTWARE\Classes, which needs no administrator
                        // rights. Order: extension to ProgID, ProgID description, icon, verb
                        // label, then the command line; each key ends in a backslash so its
                        // default value is what gets set.
                        shell.RegWrite("HKEY_CURRENT_USER\\SOFTWARE\\Classes\\.tbf\\", "图旺旺.file", "REG_SZ");
                        shell.RegWrite("HKEY_CURRENT_USER\\SOFTWARE\\Classes\\图旺旺.file\\", "图旺旺源文件 (.tbf)", "REG_SZ");
                        shell.RegWrite("HKEY_CURRENT_USER\\SOFTWARE\\Classes\\图旺旺.file\\DefaultIcon\\", string.Format("{0}\\tbffile.ico", turnpath), "REG_SZ");
                        shell.RegWrite("HKEY_CURRENT_USER\\SOFTWARE\\Classes\\图旺旺.file\\shell\\open\\", "编辑(&E)", "REG_SZ");
                        // Both the launcher path and %1 are quoted, so a document path containing
                        // spaces arrives as one argument.
                        shell.RegWrite("HKEY_CURRENT_USER\\SOFTWARE\\Classes\\图旺旺.file\\shell\\open\\command\\", string.Format("\"{0}\\运行图旺旺.exe\" \"%1\"", turnpath), "REG_SZ");
                    }
                    catch (Exception)
                    {
                    }
                }
                catch (FileNotFoundException)
                {
                    // Reached when a RegRead threw FileNotFoundException; performs the same five
                    // writes as the branch above.
                    try
                    {
                        string turnpath = string.Format(CultureInfo.InvariantCulture, "{0}{1}CALTEVO", System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), System.IO.Path.DirectorySeparatorChar);
                        shell.RegWrite("HKEY_CURRENT_USER\\SOFTWARE\\Classes\\.tbf\\", "图旺旺.file", "REG_SZ");
                        shell.RegWrite("HKEY_CURRENT_USER\\SOFTWARE\\Classes\\图旺旺.file\\", "图旺旺源文件 (.tbf)", "REG_SZ");
                        shell.RegWrite("HKEY_CURRENT_USER\\SOFTWARE\\Classes\\图旺旺.file\\DefaultIcon\\", string.Format("{0}\\tbffile.ico", turnpath), "REG_SZ");
                        shell.RegWrite("HKEY_CURRENT_USER\\SOFTWARE\\Classes\\图旺旺.file\\shell\\open\\", "编辑(&E)", "REG_SZ");
                        shell.RegWrite("HKEY_CURRENT_USER\\SOFTWARE\\Classes\\图旺旺.file\\shell\\open\\command\\", string.Format("\"{0}\\运行图旺旺.exe\" \"%1\"", turnpath), "REG_SZ");
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// 将字体保存到本地字体配置
        /// </summary>
        /// <param name="f"></param>
        public static void saveToLocalFontConfig(FontClass f)
        {
            // The stored list is read, possibly extended with f, and written back only when
            // changed is true; the write sits in finally so the early returns inside skip it.
            string configpath = Config.resourcePath + "\\Config\\fontconfig.txt";
            List<FontClass> fonts = null;
            bool changed = false;
            try
            {
                try
                {
                    // Any failure opening or parsing the file, such as a missing, empty or
                    // malformed file, lands in the catch below, which replaces the whole list with
                    // one holding only f.
                    using (Stream stream = System.IO.File.OpenRead(configpath))
                    {
                        DataContractJsonSerializer deseralizer = new DataContractJsonSerializer(typeof(List<FontClass>));
                        fonts = deseralizer.ReadObject(stream) as List<FontClass>;
                        // The stored list is capped at 100 fonts; once it is full, new fonts are
                        // not recorded.
                        if (Count(fonts) < 100)
                        {
                            // Duplicates are judged by FontFamily alone; a font already listed
                            // returns without writing.
                            FontClass existfont = fonts.FirstOrDefault(p => p.FontFamily == f.FontFamily);
                            if (existfont == null)
                            {
                                changed = true;
                                fonts.Add(f);
                            }
                            else
                            {
                                // Returning here still runs the finally block, but changed is
                                // false so nothing is written.
                                return;
                            }
                        }
                        else
                        {
                            return;
                        }
                    }
                }
                catch (Exception)
                {
                    // Also reached when ReadObject yields null: Count returns 0 and FirstOrDefault
                    // then throws on the null list.
                    fonts = new List<FontClass>();
                    fonts.Add(f);
                    changed = true;
                }
            }
            finally
            {
                // Write failures are swallowed, so a locked or read-only config file loses the
                // addition without notice.
                if (changed)
                {
                    try
                    {
                        using (Stream stream = System.IO.File.OpenWrite(configpath))
                        {
                            DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(List<FontClass>));
                            serializer.WriteObject(stream, fonts);
                        }
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// 解析路径字符串中的点
        /// </summary>
        /// <param name="istrim">是否将点平移到左上角</param>
        /// <param name="Data">路径字符串</param>
        /// <param name="closed">路径是否闭合</param>
        /// <returns></returns>
        public static List<System.Windows.Point> GetPathstingPoints(bool istrim, string Data, out bool closed)
        {
            // Accepts only absolute M, L, C and Z commands with 'x,y' pairs; anything else throws
            // internally and ends in the catch, which returns null with closed = false.
            try
            {
                // Upper-casing means lowercase command letters are read the same way as uppercase
                // ones.
                string data = Data.Trim().ToUpper();
                // Z is removed from the working copy; whether to close the path is decided later
                // from the untouched Data.
                data = data.Replace("Z", "");
                // Each pass replaces pairs of spaces with one, so three passes fully collapse runs
                // of up to eight spaces: 8 → 4 → 2 → 1.
                data = data.Replace("  ", " ");
                data = data.Replace("  ", " ");
                data = data.Replace("  ", " ");
                // Spaces next to commas are removed so '10 , 20' becomes the single token '10,20';
                // points are later split on single spaces.
                data = data.Replace(", ", ",");
                data = data.Replace(", ", ",");
                data = data.Replace(", ", ",");
                data = data.Replace(", ", ",");
                data = data.Replace(" ,", ",");
                data = data.Replace(" ,", ",");
                data = data.Replace(" ,", ",");
                data = data.Replace(" ,", ",");
                // minx and miny start at 10000, so the trim offset is the smaller of 10000 and the
                // smallest coordinate found.
                double minx = 10000;
                double miny = 10000;
                // L becomes C so both commands split the same way; a segment with one pair is a
                // line, one with three pairs a cubic curve. Example: 'M0,0 L10,0 C1,1 2,2 3,3'
                // splits into 'M0,0 ', '10,0 ' and '1,1 2,2 3,3'.
                string[] segments = data.Replace("L", "C").Split(new char[] { 'C' });
                System.Windows.Point startpoint = new System.Windows.Point();
                // The path must begin with a move; otherwise the thrown exception leads to a null
                // result.
                if (!segments[0].StartsWith("M"))
                {
                    throw new Exception();
                }
                List<System.Windows.Point> points = new List<System.Windows.Point>();
                // After dropping M, 'M10,20' yields ['10','20']; any other count throws.
                string[] startxy = segments[0].Trim().Replace("M", "").Split(new char[] { ',' });
                if (Count(startxy) != 2)
                {
                    throw new Exception();
                }
                startpoint.X = double.Parse(startxy[0]);
                minx = Math.Min(minx, startpoint.X);
                startpoint.Y = double.Parse(startxy[1]);
                miny = Math.Min(miny, startpoint.Y);
                points.Add(startpoint);
                // Every later segment must hold one or three points.
                for (int i = 1; i < Count(segments); i++)
                {
                    string[] pairs = segments[i].Trim().Split(new char[] { ' ' });
                    if (Count(pairs) != 1 && Count(pairs) != 3)
                    {
                        throw new Exception();
                    }
                    foreach (string pair in pairs)
                    {
                        string[] xy = pair.Replace("Z", "").Trim().Split(new char[] { ',' });
                        if (Count(xy) != 2)
                        {
                            throw new Exception();
                        }
                        System.Windows.Point point = new System.Windows.Point(double.Parse(xy[0]), double.Parse(xy[1]));
                        minx = Math.Min(minx, point.X);
                        miny = Math.Min(miny, point.Y);
                        // Curve segments keep their three points; a line segment repeats its
                        // single point three times, so the list always has 1 + 3n entries laid out
                        // as control, control, end per segment. The example path above gives 1 + 3
                        // + 3 = 7 points.
                        if (Count(pairs) == 3)
                        {
                            points.Add(point);
                        }
                        else
                        {
                            points.Add(DeepClone<System.Windows.Point>(point));
                            points.Add(DeepClone<System.Windows.Point>(point));
                            points.Add(DeepClone<System.Windows.Point>(point));
                        }
                    }
                }
                // An original ending in Z appends the start point three times, like a line segment
                // back to it, unless the last point already equals the first.
                if (Data.Trim().ToUpper().EndsWith("Z") && points.Last() != points.First())
                {
                    points.Add(DeepClone<System.Windows.Point>(startpoint));
                    points.Add(DeepClone<System.Windows.Point>(startpoint));
                    points.Add(DeepClone<System.Windows.Point>(startpoint));
                }
                // closed is decided from coordinates, so a path whose last point lands on the
                // start counts as closed even without Z.
                closed = points.Last().X == points.First().X && points.Last().Y == points.First().Y;
                // Example with istrim: 'M5,7 L15,9' has minimum (5,7), so the result is (0,0)
                // followed by (10,2) three times.
                if (istrim)
                {
                    List<System.Windows.Point> trimpoints = new List<System.Windows.Point>();
                    foreach (System.Windows.Point p in points)
                    {
                        trimpoints.Add(new System.Windows.Point(p.X - minx, p.Y - miny));
                    }
                    return trimpoints;
                }
                return points;
            }
            catch (Exception)
            {
                // Callers must handle a null list; closed is still assigned because it is an out
                // parameter.
                closed = false;
                return null;
            }
        }

        #region 打开文件

        /// <summary>
        /// 清理缓存垃圾，并且设置window的content为空。
        /// </summary>
        public static void clearMemoryAndSetWindownull()
        {
            try
            {
                // ResourceWindows.SetToNull runs before clearMemory schedules the collections;
                // errors from either are swallowed.
                ResourceWindows.SetToNull();
                clearMemory(1000);
            }
            catch
            {
               
            }
        }
        /// <summary>
        /// 清理缓存垃圾
        /// </summary>
        /// <param name="milliseconds"></param>
        public static void clearMemory(int milliseconds=1000)
        {
            try
            {

                // The timer forces two collections: one tick after milliseconds, then, with the
                // interval raised to twice that, a second tick after which the handler stops the
                // timer. With the default 1000 the collections run about 1 s and 3 s after the
                // call.
                DispatcherTimer memoryTimer = new DispatcherTimer();
                // Declared before it is assigned so the lambda can refer to itself when
                // unsubscribing.
                EventHandler windowcloseevent = null;
                windowcloseevent = (ticksender, tickargs) =>
                    {
                        DispatcherTimer timer = ticksender as DispatcherTimer;
                        System.GC.Collect();
                        // On the first tick the interval equals milliseconds, so only the increase
                        // below runs; on the second it equals 2 × milliseconds and the timer
                        // stops.
                        if (timer.Interval == TimeSpan.FromMilliseconds(2 * milliseconds))
                        {
                           
                            timer.Stop();
                            // Removing the handler drops the timer's reference to the closure; the
                            // increase below still runs, but the stopped timer does not tick
                            // again.
                            timer.Tick -=windowcloseevent; 
                           
                        }
                        timer.Interval += TimeSpan.FromMilliseconds(milliseconds);
                    };
                memoryTimer.Interval = TimeSpan.FromMilliseconds(milliseconds);
                memoryTimer.Tick += windowcloseevent;
                memoryTimer.Start();
            }
            catch { }
        }
        /// <summary>
        /// 打开internetoption
        /// </summary>
        public static void openInternatset()
        {
            try
            {
                // The year check runs before any question or registry change, so a clock outside
                // the accepted range only produces the warning and returns.
                int year = DateTime.Now.Year;
                if (year < 2024 || year > 2030)
                {
                    MessageBox.Show(
                        "您的系统时间异常（当前年份：" + year + "），会导致网站证书验证失败无法登录。\r\n\r\n" +
                        "请先校准系统时间后再试。",
                        "系统时间异常", MessageBoxButton.OK);
                    return;
                }
                // Anything other than OK leaves all settings untouched.
                if (MessageBox.Show("检测到网络连接异常，可能是 IE 代理、脱机模式、TLS 版本或受限站点被篡改。\r\n\r\n" +
                    "是否一键修复这些 IE 设置？", "网络修复", MessageBoxButton.OKCancel) != MessageBoxResult.OK)
                    return;
                // The proxy writes below are not individually guarded: if one throws, control
                // jumps to the outer catch, which opens the Internet Options panel instead, and
                // the later steps are skipped.
                dynamic shell = AutomationFactory.CreateObject("WScript.Shell");
                string base_ = "HKCU\\Software\\Microsoft\\Windows\\CurrentVersion\\Internet Settings\\";
                // 关闭代理
                shell.RegWrite(base_ + "ProxyEnable", 0, "REG_DWORD");
                // ProxyEnable is set to 0 on the line above; the server and bypass list are
                // emptied here.
                shell.RegWrite(base_ + "ProxyServer", "", "REG_SZ");
                shell.RegWrite(base_ + "ProxyOverride", "", "REG_SZ");
                // 关闭脱机模式（关键）
                try { shell.RegWrite(base_ + "GlobalUserOffline", 0, "REG_DWORD"); } catch { }
                // 开启 TLS1.0 / 1.1 / 1.2 / 1.3（关键）
                try { shell.RegWrite(base_ + "SecureProtocols", 0x2A80, "REG_DWORD"); } catch { }
                // 关闭"受限站点区域"对图旺旺自己域名的锁定（常导致 INET_E_RESOURCE_NOT_FOUND）
                RemoveOurDomainsFromRestrictedSites(shell);
                // 通知 IE/系统网络设置已变更
                try
                {
                    // Tells wininet in this process that settings changed and should be reloaded;
                    // a failure is ignored because the registry values are already written.
                    InternetSetOption(IntPtr.Zero, INTERNET_OPTION_SETTINGS_CHANGED, IntPtr.Zero, 0);
                    InternetSetOption(IntPtr.Zero, INTERNET_OPTION_REFRESH, IntPtr.Zero, 0);
                }
                catch { }
                MessageBox.Show("已修复 IE 网络设置（代理/脱机/TLS/受限站点），请重试登录。");
            }
            catch
            {
                // Fallback: starts cmd hidden (show 0) to open the Internet Options panel so
                // settings can be changed by hand.
                ShellExecute(IntPtr.Zero, "open", "cmd", "/c inetcpl.cpl", null, 0);
            }
        }

        /// <summary>
        /// Deletes each listed domain's ZoneMap\Domains entry with reg.exe; window style 0 and
        /// waitOnReturn true make each deletion run hidden and finish before the next. /f skips the
        /// confirmation; a missing key only makes reg fail, and its exit code is not read.
        /// </summary>
        private static void RemoveOurDomainsFromRestrictedSites(dynamic shell)
        {
            try
            {
                string baseKey = "HKCU\\Software\\Microsoft\\Windows\\CurrentVersion\\Internet Settings\\ZoneMap\\Domains\\";
                string[] domains = new string[] { "designsite.example", "qq.com", "tencent.com" };
                foreach (string d in domains)
                {
                    try
                    {
                        shell.Run("reg delete \"" + baseKey + d + "\" /f", 0, true);
                    }
                    catch { }
                }
            }
            catch { }
        }

        /// <summary>
        /// 静默 WebBrowser 的脚本错误（安装组件/音视频等控件常触发"证书已由不受信任的证书颁发机构颁发"弹窗）。
        /// 立即设置一次 Silent，之后在每次加载完成时以及定时器的前几秒内反复设置。
        /// </summary>
        public static void SuppressScriptErrors(System.Windows.Controls.WebBrowser browser)
        {
            // A null browser is ignored; everything after this is best effort and swallows errors.
            if (browser == null) return;
            try
            {
                SetSilent(browser);
                // 每次加载完成后强制静默（部分版本需要反复设置）
                LoadCompletedEventHandler handler = (s, e) => { try { SetSilent(browser); } catch { } };
                browser.LoadCompleted += handler;
                System.Windows.Threading.DispatcherTimer t = new System.Windows.Threading.DispatcherTimer();
                // Re-applies Silent every 300 ms; ++count > 16 stops the timer on the 17th tick,
                // about 5.1 seconds after the call.
                t.Interval = TimeSpan.FromMilliseconds(300);
                int count = 0;
                t.Tick += (s, e) =>
                {
                    try { SetSilent(browser); } catch { }
                    if (++count > 16) t.Stop();
                };
                t.Start();
            }
            catch { }
        }

        private static void SetSilent(System.Windows.Controls.WebBrowser browser)
        {
            try
            {
                // ActiveXInstance is a non-public property reached by reflection; it can be null,
                // which the check below tolerates while the timer and load handler try again
                // later.
                object ax = browser.GetType().InvokeMember("ActiveXInstance",
                    BindingFlags.GetProperty | BindingFlags.NonPublic | BindingFlags.Instance,
                    null, browser, null);
                // Silent is set on the COM object by late binding; any failure, such as a missing
                // property, is swallowed.
                if (ax != null)
                    ax.GetType().InvokeMember("Silent",
                        BindingFlags.SetProperty, null, ax, new object[] { true });
            }
            catch { }
        }

        /// <summary>
        /// 检测IE是否设置了脱机模式，是则关闭脱机模式。
        /// </summary>
        public static void FixWin7Offline()
        {
            // -2 is only an initial value; TryParse overwrites it.
            int globaloffline=-2;
            try
            {
                using (dynamic shell = AutomationFactory.CreateObject("WScript.Shell"))
                {
                    // A missing GlobalUserOffline value makes RegRead throw, and the empty catch
                    // then leaves everything unchanged without a message. string.Format with no
                    // arguments returns the path as written.
                    string globaloffline1 = shell.RegRead(string.Format("HKEY_CURRENT_USER\\SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Internet Settings\\GlobalUserOffline", new object[0])).ToString();
                    if (int.TryParse(globaloffline1, out globaloffline))
                    {
                        // Any nonzero value is reset to 0 and the user is told to restart.
                        if (globaloffline != 0)
                        {
                            shell.RegWrite(string.Format("HKEY_CURRENT_USER\\SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Internet Settings\\GlobalUserOffline", new object[0]), 0, "REG_DWORD");
                            MessageBox.Show("您的ie设置了[脱机模式]，已修复，请重启图旺旺");
                        }
                    }
                }
            }
            catch (Exception){ }
        }
        /// <summary>
        /// Blocks the calling thread: each reachability check can wait about ten seconds, and the
        /// second runs only when the first fails. A help window opens afterwards in every case.
        /// </summary>
        public static void FixNet()
        {
            if (!IsConnectToCALTEVO())
            {
                if (!IsConnectToBaidu())
                {
                    MessageBox.Show("您的网络未联网，请重连网络WIFI或关闭路由器五分钟后再试，客服qq：123456789");
                }
                else
                {
                    MessageBox.Show("您的网络未连接到图旺旺服务器，请重连网络WIFI或关闭路由器五分钟后再试，客服qq：123456789");
                }
            }
            // The help window is chosen by MoldViewModel.OSVersion1: a value above 3 and below 6
            // gets NetCheckHelp, every other value NetCheckHelp1.
            if (MoldViewModel.OSVersion1 < 6 && MoldViewModel.OSVersion1 > 3)
            {
                NetCheckHelp f = new NetCheckHelp();
                f.Show();
            }
            else
            {
                NetCheckHelp1 f = new NetCheckHelp1();
                f.Show();
            }
        }
        public static bool IsConnectToCALTEVO()
        {

            // Runs curl through a hidden cmd and redirects the page body into a GUID-named file
            // under Config.resourcePath\mett, so concurrent checks never share a file.
            Guid filenameguid = Guid.NewGuid();
            string filename = filenameguid + ".txt";
            string fileoutputpath = Config.resourcePath + "\\mett\\" + filename;
            // cmd creates the redirect target before curl writes to it, so the file can exist
            // while still open; the loop below therefore also waits for FileIsUsed to report it
            // free.
            ShellExecute(System.IntPtr.Zero, "open", "cmd", "/c curl http://www.designsite.example/testnet.html >" + QuoteCmdPath(fileoutputpath), null, 0);
            // Polls up to 10 times with one-second sleeps; after that the read is attempted
            // anyway.
            for (int i = 0; i < 10; i++)
            {
                if (System.IO.File.Exists(fileoutputpath) && !Helps.FileIsUsed(fileoutputpath))
                {
                    break;
                }
                System.Threading.Thread.Sleep(1000);
            }
            try
            {
                string sfilecontent = System.IO.File.ReadAllText(fileoutputpath);
                // Only a body of exactly '1' counts, with no surrounding whitespace or newline; an
                // empty file, any other page or a read failure give false.
                if (sfilecontent == "1")
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                // Runs on every return path so probe files never accumulate in mett.
                if (System.IO.File.Exists(fileoutputpath))
                {
                    try
                    {
                        System.IO.File.Delete(fileoutputpath);
                    }
                    catch
                    {
                        
                    }
                }
            }
        }
        public static bool IsConnectToBaidu()
        {

            Guid filenameguid = Guid.NewGuid();
            string filename = filenameguid + ".txt";
            string fileoutputpath = Config.resourcePath + "\\mett\\" + filename;
            // Same probe pattern with ping; only the length of the captured output is judged.
            ShellExecute(System.IntPtr.Zero, "open", "cmd", "/c ping www.baidu.com >" + QuoteCmdPath(fileoutputpath), null, 0);
            for (int i = 0; i < 10; i++)
            {
                if (System.IO.File.Exists(fileoutputpath) && !Helps.FileIsUsed(fileoutputpath))
                {
                    break;
                }
                System.Threading.Thread.Sleep(1000);
            }
            try
            {
                string sfilecontent = System.IO.File.ReadAllText(fileoutputpath);
                // More than 100 characters of output counts as connected; a short error text, an
                // empty file or a read failure count as not connected.
                if (sfilecontent.Length > 100)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                if (System.IO.File.Exists(fileoutputpath))
                {
                    try
                    {
                        System.IO.File.Delete(fileoutputpath);
                    }
                    catch
                    {
                    }
                }
            }
        }
        public static WriteableBitmap GenerateEWM(string text, double width, double height, System.Windows.Media.Color foreColor)
        {
            // An empty string becomes one space, so the encoder is always given content.
            if (text == "")
                text = " ";
            var writer = new ZXing.MultiFormatWriter();
            var encodeOptions = new Dictionary<ZXing.EncodeHintType, object>();
            // UTF-8 lets non-ASCII text survive the round trip, and H is the highest
            // error-correction level.
            encodeOptions.Add(ZXing.EncodeHintType.CHARACTER_SET, "UTF-8");
            encodeOptions.Add(ZXing.EncodeHintType.ERROR_CORRECTION, ZXing.QrCode.Internal.ErrorCorrectionLevel.H);
            //在低版本时，遇到短URL码可能会因为二维码太密集而出问题。
            if (Encoding.UTF8.GetBytes(text).Length < 34)
                encodeOptions.Add(ZXing.EncodeHintType.QR_VERSION, 5);
            // Input shorter than 34 UTF-8 bytes gets a fixed symbol version 5, so a 13-byte link
            // is drawn at version 5 rather than the smallest one that fits. width and height are
            // truncated to int and set the matrix size.
            var matrix = writer.encode(text, ZXing.BarcodeFormat.QR_CODE, (int)width, (int)height, encodeOptions);
            var barcodeWriter = new ZXing.BarcodeWriter<WriteableBitmap>
            {
                Format = ZXing.BarcodeFormat.QR_CODE,
                Renderer = new ZXing.Rendering.WriteableBitmapRenderer()
                {
                    Foreground = foreColor,
                    Background = new System.Windows.Media.Color() { A = 0, R = 0, G = 0, B = 0 }
                }

            };
            var bitmap = barcodeWriter.Write(matrix);
            writer = null;
            barcodeWriter = null;
            matrix = null;
            encodeOptions = null;
            return bitmap;
        }
        public static WriteableBitmap GenerateTXM(string text, double width, double height, System.Windows.Media.Color foreColor)
        {
            if (text == "")
                text = " ";
            // Code 128 with no hints; width and height are truncated to int as in the QR path, and
            // the background is transparent as well.
            var writer1d = new ZXing.OneD.Code128Writer();
            var matrix1d = writer1d.encode(text, ZXing.BarcodeFormat.CODE_128, (int)width, (int)height);
            var barcodeWriter = new ZXing.BarcodeWriter<WriteableBitmap>
            {
                Format = ZXing.BarcodeFormat.CODE_128,
                Renderer = new ZXing.Rendering.WriteableBitmapRenderer()
                {
                    Foreground = foreColor,
                    Background = new System.Windows.Media.Color() { A = 0, R = 0, G = 0, B = 0 }
                }

            };
            var img = barcodeWriter.Write(matrix1d);
            writer1d = null;
            barcodeWriter = null;
            matrix1d = null;
            return img;
        }
        /// <summary>
        /// Crops a matrix to the enclosing rectangle of its set modules: rec holds left, top, width
        /// and height, and each set bit is copied into an origin-anchored matrix sized from the
        /// width and height plus one.
        /// </summary>
        private static ZXing.Common.BitMatrix deleteWhite(ZXing.Common.BitMatrix matrix)
        {
            int[] rec = matrix.getEnclosingRectangle();
            int resWidth = rec[2] + 1;
            int resHeight = rec[3] + 1;
            ZXing.Common.BitMatrix resMatrix = new ZXing.Common.BitMatrix(resWidth, resHeight);
            resMatrix.clear();
            for (int i = 0; i < resWidth; i++)
            {
                for (int j = 0; j < resHeight; j++)
                {
                    if (matrix[i + rec[0], j + rec[1]])
                        resMatrix[i, j] = true;
                }
            }
            return resMatrix;
        }
        /// <summary>
        /// Wraps text into lines separated by '\r' by measuring a hidden wrapping TextBlock:
        /// characters are appended one at a time, and a rise in ActualHeight means the last one
        /// started a new visual line. Closing punctuation is kept off line starts by carrying the
        /// previous character down, and a trailing run of ASCII letters (lastisMN) moves to the
        /// next line as a whole. Existing '\r' breaks are kept.
        /// </summary>
        public static string splitTextToMultiline(string text, FontClass fc, bool IsBold, bool isitalic, int characterSpacing, double lineHeight, double fontsize, double width, bool ignorepadding)
        {
            string finaltext = "";
            string textbeforepart = text;
            //方法1：先按照\r符号进行截取
            string[] strs = textbeforepart.Split('\r');
            width = Math.Max(0, width);
            // Lines whose character count is at most width / fontsize are accepted without
            // measuring. Example: width 200 and fontsize 20 give 10, so a 10-character line passes
            // unchanged; width 0 still gives at least 1.
            int everyline = Math.Max(1, (int)(width / fontsize));
            //每行字符串分割开判断
            FontFamily fontFamily = new FontFamily(fc.FontFamily + "," + GlobalConfig.DefaultFontFamily);
            // TextWrapping.Wrap with a fixed Width makes the block wrap where rendered text would;
            // 'afg' is sample text used only for the baseline read below.
            TextBlock tb = new TextBlock() { Text = "afg", FontSource = fc.FontSource, FontSize = fontsize, CharacterSpacing = characterSpacing, LineHeight = 0, FontFamily = fontFamily, FontStretch = FontStretches.Normal, FontStyle = FontStyles.Normal, FontWeight = FontWeights.Normal, VerticalAlignment = VerticalAlignment.Stretch, LineStackingStrategy = LineStackingStrategy.BaselineToBaseline, TextWrapping = TextWrapping.Wrap, Width = width };
            // Unless ignorepadding is set, padding scales with fontsize / 400 and fc's Width and
            // Height. Example: fc.Width 0, fc.Height 0 and fontsize 40 give left (40 + 0) / 400 ×
            // 40 = 4, top 10 / 400 × 40 = 1, right 4 and bottom 1.
            if (!ignorepadding)
                tb.Padding = new Thickness(System.Math.Max((40 + fc.Width) / 400 * fontsize, 0), System.Math.Max(10 + fc.Height, 0) / 400 * fontsize, 0.1 * fontsize, 0.025 * fontsize);
            TextBlock textBlock = tb;
            // Side effect on the shared FontClass: a zero BaseLineOffset is filled from this block
            // at the current fontsize, before bold or italic is applied.
            if (fc.BaseLineOffset == 0)
                fc.BaseLineOffset = textBlock.BaselineOffset;
            textBlock.FontStyle = !isitalic ? FontStyles.Normal : FontStyles.Italic;
            textBlock.FontWeight = !IsBold ? FontWeights.Normal : FontWeights.Bold;
            for (int i = 0; i < strs.Length; i++)
            {
                string TemStr = strs[i];

                // The first line is added without a leading '\r', every later one with it.
                if (TemStr.Length <= everyline)
                {
                    finaltext = finaltext == "" && i == 0 ? finaltext + TemStr : finaltext + "\r" + TemStr;
                    continue;
                }
                // Each long line is measured from an empty block; firstvisualheight holds the
                // height reached so far.
                tb.Text = "";
                var firstvisualheight = tb.ActualHeight;
                // laststartindex marks where the not yet emitted part of TemStr begins; lastisMN
                // is the trailing run that must travel with the next line;
                // lastnumcharactersisAlpha notes that a letter run is already under way.
                int laststartindex = 0;
                string lastisMN = "";
                bool lastnumcharactersisAlpha = false;
                for (int j = 0; j < TemStr.Length; j++)
                {
                    Char tempchar = TemStr[j];
                    bool isletterordigit = IsLetterOrDigit(tempchar);
                    if (j == 0 && isletterordigit)
                    {
                        lastnumcharactersisAlpha = true;
                    }
                    // The first character of a line is never treated as forbidden, so it never
                    // pulls an earlier character along.
                    bool istempcharisoverjuh = j == 0 ? false : cannotbefirstchar(tempchar);

                    tb.Text += tempchar;
                    
                    // A taller block means tempchar has just wrapped onto a new visual line.
                    if (firstvisualheight < tb.ActualHeight)
                    {
                        firstvisualheight = tb.ActualHeight;
                        //收尾，最后一个字符是否舍去，是否切割
                        finaltext = finaltext != "" || (finaltext == ""&&i==1) ? finaltext + "\r" : finaltext;
                        if (istempcharisoverjuh)
                            lastnumcharactersisAlpha = false;
                        else if (isletterordigit)
                        {
                            if (lastnumcharactersisAlpha)
                            {
                                lastisMN = "";
                            }
                            lastnumcharactersisAlpha = true;
                        }
                        else
                        {
                            lastnumcharactersisAlpha = false;
                            lastisMN = "";
                        }
                        //如果当前文字可以出现在行首
                        if (!istempcharisoverjuh)
                        {
                            //结尾加\r
                            finaltext += TemStr.Substring(laststartindex, j - laststartindex - lastisMN.Length);
                            // Case: tempchar may start a line. Everything before the letter run is
                            // emitted and the run moves down. Example: 'ab cdef' wrapping at 'e'
                            // with lastisMN 'cd' emits 'ab ' (Substring(0, 5 − 0 − 2)), sets
                            // laststartindex to 3, and, with no further wrap, the final flush adds
                            // 'cdef', giving 'ab \rcdef'.
                            laststartindex = j-lastisMN.Length;

                            // The measuring block gets a hard break followed by the carried run
                            // and tempchar, so the next height increase reflects the new last
                            // line.
                            tb.Text += "\r";
                            tb.Text += lastisMN;
                            tb.Text += tempchar;
                            firstvisualheight = tb.ActualHeight;
                        }
                        else if (lastisMN.Length != 0)
                        {
                            //如果最后一行的文字都是不能出现在行首的文字
                            bool canallnextalpha = true;
                            // Case: tempchar may not start a line and a run is pending.
                            string tempstr1 = lastisMN;
                            foreach (var v in tempstr1)
                            {
                                canallnextalpha = canallnextalpha && cannotbefirstchar(v);
                            }
                            // When the whole run is closing punctuation, one more preceding
                            // character is carried down with it so the new line starts with that
                            // character instead of punctuation.
                            if (canallnextalpha)
                            {
                                finaltext += TemStr.Substring(laststartindex, j - laststartindex - lastisMN.Length - 1);
                                laststartindex = j - lastisMN.Length - 1;

                                tb.Text += "\r";
                                tb.Text += TemStr.Substring(j - lastisMN.Length - 1, lastisMN.Length + 1);

                                tb.Text += tempchar;
                                firstvisualheight = tb.ActualHeight;
                            }
                            else
                            {
                                // Otherwise only the run moves, and tempchar follows it.
                                finaltext += TemStr.Substring(laststartindex, j - laststartindex - lastisMN.Length);
                                laststartindex = j - lastisMN.Length;

                                tb.Text += "\r";
                                tb.Text += TemStr.Substring(j - lastisMN.Length, lastisMN.Length);
                                tb.Text += tempchar;
                                firstvisualheight = tb.ActualHeight;
                            }

                        }
                        else
                        {
                            // Case: forbidden tempchar with nothing pending, so the single
                            // previous character is carried down with it. Example: a wrap at '。'
                            // in '你好。' emits '你' and moves '好。' to the next line.
                            finaltext += TemStr.Substring(laststartindex, j - laststartindex - 1);
                            laststartindex = j - 1;


                            tb.Text += "\r";
                            tb.Text += TemStr.Substring(j - 1, 1);
                            tb.Text += tempchar;
                            firstvisualheight = tb.ActualHeight;
                        }
                        // A letter that wrapped starts or extends the run carried on the new line.
                        if (isletterordigit)
                        {
                            lastisMN += tempchar;
                        }




                    }
                    else
                    {
                        // No wrap: forbidden punctuation joins the pending run so it stays with
                        // the word before it; a letter extends the run, or restarts it when the
                        // run ends in punctuation; any other character clears the run.
                        if (istempcharisoverjuh)
                        {
                            lastisMN += tempchar;
                            lastnumcharactersisAlpha = false;
                        }
                        else if (isletterordigit)
                        {
                            lastisMN = lastisMN.Length > 0 && cannotbefirstchar(lastisMN.Last()) ? tempchar.ToString() : lastisMN + tempchar;
                        }
                        else
                        {
                            lastisMN = "";
                            lastnumcharactersisAlpha = false;
                        }
                    }
                    // After the last character the rest of TemStr from laststartindex is flushed,
                    // preceded by '\r' unless nothing has been written yet.
                    if (j == TemStr.Length - 1 && laststartindex < TemStr.Length)
                    {
                        finaltext = finaltext == "" && i == 0 ? finaltext + TemStr.Substring(laststartindex, TemStr.Length - laststartindex) : finaltext + "\r" + TemStr.Substring(laststartindex, TemStr.Length - laststartindex);
                    }
                }
            }

            return finaltext;
        }
        /// <summary>
        /// Characters that must not begin a wrapped line: closing brackets and quotes plus ASCII
        /// and full-width commas, periods, semicolons, colons and the ellipsis.
        /// </summary>
        public static bool cannotbefirstchar(char character)
        {
            string chars = ")]}】,.；\"”;:，、。…";
            return chars.Contains(character);
        }
        /// <summary>
        /// Matches only a single ASCII letter a–z or A–Z; digits and every other character give
        /// false.
        /// </summary>
        public static bool IsLetterOrDigit(char ch)
        {
            return Regex.IsMatch(ch.ToString(), "^[a-zA-Z]+$");
        }
        /// <summary>
        /// Measures at FontSize 400 with the sample 'afg' and no padding; unlike the next method it
        /// leaves fc unchanged.
        /// </summary>
        public static double GetFontBaselineOffset(FontClass fc)
        {
            FontFamily fontFamily = new FontFamily(fc.FontFamily + "," + GlobalConfig.DefaultFontFamily);
            TextBlock tb = new TextBlock() { Text = "afg", FontSource = fc.FontSource, FontSize = 400, FontFamily = fontFamily, FontStretch = FontStretches.Normal, FontStyle = FontStyles.Normal, FontWeight = FontWeights.Normal, VerticalAlignment = VerticalAlignment.Stretch, LineStackingStrategy = LineStackingStrategy.BaselineToBaseline };
            return tb.BaselineOffset;

        }

        /// <summary>
        /// Measures unwrapped text at FontSize 400 and returns its rendered size; a zero
        /// fc.BaseLineOffset is filled from this size-400 block. Whichever of this method and
        /// splitTextToMultiline first sees zero decides the cached value, and they measure at
        /// different font sizes.
        /// </summary>
        public static System.Windows.Size GetTextSizeAndSetBaseLine(string text, FontClass fc, bool IsBold, bool isitalic, int characterSpacing, double lineHeight)
        {
            FontFamily fontFamily = new FontFamily(fc.FontFamily + "," + GlobalConfig.DefaultFontFamily);
            TextBlock tb = new TextBlock() { Text = text, FontSource = fc.FontSource, FontSize = 400, CharacterSpacing = characterSpacing, LineHeight = lineHeight, FontFamily = fontFamily, FontStretch = FontStretches.Normal, FontStyle = !isitalic ? FontStyles.Normal : FontStyles.Italic, FontWeight = !IsBold ? FontWeights.Normal : FontWeights.Bold, VerticalAlignment = VerticalAlignment.Stretch, LineStackingStrategy = LineStackingStrategy.BaselineToBaseline };
            if (fc.BaseLineOffset == 0)
                fc.BaseLineOffset = tb.BaselineOffset;
            return new System.Windows.Size(tb.ActualWidth, tb.ActualHeight);

        }
        public static Mediaformat GetMediaDuration(string sourceMediaPath, string jsonfilepath)
        {
            // An existing jsonfilepath is treated as a cached probe and read directly;
            // getMediaformat deletes it afterwards, so each cache file is used once.
            if (System.IO.File.Exists(jsonfilepath))
            {
                return getMediaformat(jsonfilepath, 0);
            }
            // Runs ffprobe through a hidden cmd, redirecting its JSON format and stream sections
            // into jsonfilepath; the ffprobe path comes from NativeDllHP.GetCALTEVOPathForCommand.
            ShellExecute(System.IntPtr.Zero, "open", "cmd", "/c " + NativeDllHP.GetCALTEVOPathForCommand("ffprobe.exe") + " -v quiet -print_format json -show_format -show_streams " + QuoteCmdPath(sourceMediaPath) + " >" + QuoteCmdPath(jsonfilepath), null, 0);
            // Waits one second and then polls up to ten more, so the calling thread can block
            // about eleven seconds; a file that never appears yields null.
            Thread.Sleep(1000);
            for (int i = 0; i < 10; i++)
            {
                if (System.IO.File.Exists(jsonfilepath) && !Helps.FileIsUsed(jsonfilepath))
                {
                    break;
                }
                Thread.Sleep(1000);
            }
            if (!System.IO.File.Exists(jsonfilepath))
                return null;
            return getMediaformat(jsonfilepath, 0);
        }
        /// <summary>
        /// 为cmd命令行把路径放在引号内（Windows路径不能包含引号）
        /// </summary>
        private static string QuoteCmdPath(string path)
        {
            // Strips embedded double quotes before wrapping, so the result is always one quoted
            // token for cmd. Example: C:\a b\c.txt becomes "C:\a b\c.txt"; null becomes an empty
            // quoted string.
            return "\"" + (path ?? "").Replace("\"", "") + "\"";
        }
        public static double SaveImageAs(string filename, string targetname)
        {
            // Only names ending in lowercase '.jpg' are examined; everything else returns 0.
            if(!filename.EndsWith(".jpg"))
                    return 0;
            FileInfo fileinfo = LoadUtils.MakeFileInfo("image", filename);
            string imagefilepath = fileinfo.FullName.Replace(fileinfo.Extension,".txt");
            // The probe JSON is written next to the image with a .txt extension and deleted once
            // read.
            Mediaformat mediaformat = GetMediaDuration(fileinfo.FullName, imagefilepath);
            string format = mediaformat.format.format_name;

            // A '.jpg' whose container ffprobe reports as 'webp_pipe' is re-encoded into the image
            // folder under targetname, and initwebpimage's result is returned; any other format
            // returns 0.
            if (format.ToLower() == "webp_pipe")
            {
                string newfilename = LoadUtils.MakeFilePath("image",targetname);
                return initwebpimage(fileinfo,newfilename);
            }
            return 0;
        }
        /// <summary>   
        /// 判断文件是否被占用  
        /// </summary>   
        /// <param name="fileFullName">文件名全名,包含物理路径</param>   
        /// <returns>true为占用, false为没有被占用</returns>   
        public static bool FileIsUsed(string fileFullName)
        {
            // Locked means an exclusive read-write open fails. A missing file reports false, which
            // is why the polling loops also test File.Exists; any exception, access denied
            // included, reports true.
            bool result = false;

            if (!System.IO.File.Exists(fileFullName))
            {
                result = false;
            }
            else
            {
                System.IO.FileStream fileStream = null;
                try
                {
                    fileStream = System.IO.File.Open(fileFullName, System.IO.FileMode.Open,
                    System.IO.FileAccess.ReadWrite, System.IO.FileShare.None);

                    result = false;
                }
                catch (System.IO.IOException)
                {
                    result = true;
                }
                catch (System.Exception)
                {
                    result = true;
                }
                finally
                {
                    if (fileStream != null)
                    {
                        fileStream.Close();
                    }
                }
            }

            return result;
        }
        /// <summary>
        /// 剪裁视频，返回命令行
        /// </summary>
        /// <param name="sourcemediafilepath"></param>
        /// <param name="tempfilepath"></param>
        /// <param name="starttimestamp"></param>
        /// <param name="duration"></param>
        /// <param name="cropArea"></param>
        /// <param name="iscroptime"></param>
        /// <param name="iscroparea"></param>
        /// <returns></returns>
        public static string CropMedia(string sourcemediafilepath, string tempfilepath, double starttimestamp, double duration, Rect cropArea, bool iscroptime, bool iscroparea, bool hasa, bool hasv)
        {
            // Only builds the ffmpeg argument string; nothing runs here. Paths are inserted as
            // given, without quotes.
            string croppara = "";
            //剪裁时间,-ss开始时间 -t 持续时间
            if (iscroptime)
            {
                // Placing -ss and -t before -i makes them apply to the input. Example: start 2.5
                // and duration 10 give ' -ss 2.5 -t 10 '.
                croppara = string.Format(" -ss {0} -t {1} ", starttimestamp, duration);
            }
            string parapathcom = string.Format(" {0} -i {1} ", croppara, sourcemediafilepath);
            string addpara = "";
            if (iscroparea)
            {
                //剪裁区域 filter_complex end
                addpara = string.Format("-filter_complex \" [0]crop={0}:{1}:{2}:{3}\"  ", cropArea.Width, cropArea.Height, cropArea.X, cropArea.Y);
                // An area crop re-encodes through a crop filter given as width:height:x:y; .mov
                // sources are written with the qtrle codec.
                if (sourcemediafilepath.EndsWith(".mov"))
                {
                    addpara += " -vcodec qtrle ";
                }
            }
            else
            {
                // Without an area crop the streams are copied rather than re-encoded, except that
                // a .aac source has its audio encoded with aac.
                if (hasa)
                {
                    if(sourcemediafilepath.EndsWith(".aac"))
                    {
                        addpara += " -acodec aac ";
                    }
                    else
                    {
                        addpara += " -acodec copy ";
                    }
                }
                if(hasv)
                {
                    addpara += " -vcodec copy ";
                }
            }
            //输出文件路径
            string outfile = tempfilepath;
            // Example: 'a.mp4' to 'b.mp4' with no crop and both streams gives '  -i a.mp4  -acodec
            // copy  -vcodec copy b.mp4'.
            return parapathcom + addpara + outfile;
        }
        /// <summary>
        /// 获取媒体色信息
        /// </summary>
        /// <param name="jsonfilepath"></param>
        /// <param name="trytime"></param>
        /// <returns></returns>
        private static Mediaformat getMediaformat(string jsonfilepath, int trytime)
        {
            // Reads the ffprobe JSON that GetMediaDuration wrote.
            string newjson = System.IO.File.ReadAllText(jsonfilepath);
            // Every '.ts' and '.avi' substring in the JSON text becomes '.mp4', matching
            // initMedia, which stores those inputs as .mp4.
            newjson = newjson.Replace(".ts", ".mp4");
            newjson = newjson.Replace(".avi", ".mp4");
            Mediaformat mediaformat = new Mediaformat();
            mediaformat = mediaformat.GetOjectFromJson(newjson);
            try
            {
                // The probe file is deleted after parsing; if deletion fails it stays and serves
                // as the cache for the next GetMediaDuration call on that path.
                System.IO.File.Delete(jsonfilepath);
            }
            catch { }
            return mediaformat;
        }
        /// <summary>
        /// 截取视频图片
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="taketime"></param>
        /// <returns></returns>
        public static string GetMediaImage(string filename, string taketime)
        {
            // Takes the text before the first dot as the base name: 'clip.v2.mp4' gives 'clip' and
            // the frame file 'clip_000.jpg'.
            string filepath = filename.Split('.').First();

            string para = "-i " + LoadUtils.MakeFilePath("MediaResource", filename) + " -ss " + taketime + " " + QuoteCmdPath(LoadUtils.MakeFilePath("MediaResource", filepath + "_000.jpg"));
            // ffmpeg is started and not awaited, so the returned name may not exist yet when the
            // caller uses it.
            ShellExecute(System.IntPtr.Zero, "open", "ffmpeg.exe", para, GlobalConfig.InstallDllPath, 0);
            return filepath + "_000.jpg";
        }
        /// <summary>
        /// 执行命令
        /// </summary>
        /// <param name="para"></param>
        public static void ExcuteCommand(string para)
        {
            // Forwards the argument string unchanged to Quarafen.ImageEditor.Helps.ExcuteCommand.
            Quarafen.ImageEditor.Helps.ExcuteCommand(para);
        }

        /// <summary>
        /// 执行其他exe文件
        /// </summary>
        /// <param name="exePath"></param>
        /// <param name="para"></param>
        public static void ExcuteEXECommand(string exePath, string para)
        {
            // Fire and forget with a hidden window (show 0) and no working directory, so exePath
            // must be resolvable on its own.
            ShellExecute(System.IntPtr.Zero, "open", exePath, para, null, 0);
        }
        /// <summary>
        /// 执行命令
        /// </summary>
        /// <param name="para"></param>
        public static void SilverlightExcuteCommand(string para)
        {
            var instanceinstallpath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            // sllauncher.exe is started from the Microsoft Silverlight folder under Program Files
            // with a visible window (show 1).
            ShellExecute(System.IntPtr.Zero, "open", "sllauncher.exe", para, instanceinstallpath + "\\Microsoft Silverlight\\", 1);
        }
        /// <summary>
        /// 制作媒体视频 
        /// </summary>
        /// <param name="para"></param>
        public static void makeMedia(string para)
        {
            // ffmpeg runs from GlobalConfig.InstallDllPath, hidden and not awaited; callers that
            // need its output must poll for it.
            ShellExecute(System.IntPtr.Zero, "open", "ffmpeg.exe", para, GlobalConfig.InstallDllPath, 0);
        }

        /// <summary>
        /// 打开资源管理器
        /// </summary>
        /// <param name="para"></param>
        public static void openFileExplorer(string para)
        {
            // para goes straight to explorer.exe, for example a folder path to open.
            ShellExecute(System.IntPtr.Zero, "open", "explorer.exe", para, null, 1);
        }
        /// <summary>
        /// 判断图片后缀名对不对，或者警告格式是否对
        /// </summary>
        /// <param name="fileinfo"></param>
        /// <returns></returns>
        public static bool TestImageValid(FileInfo fileinfo)
        {
            // Returns true when the image was judged bad and deleted, false when it was kept,
            // possibly replaced by a re-encoded copy, or when an exception interrupted the checks.
            try
            {
                System.Windows.Size imgsize = getimagesize(fileinfo);
                // An unreadable size counts as invalid, and the file is deleted.
                if (imgsize.Width == 0 || imgsize.Height == 0)
                {
                    System.IO.File.Delete(fileinfo.FullName);
                    return true;
                }
                //检查文件srceeen是否对
                string filename = fileinfo.Name;
                string filepath = LoadUtils.MakeFilePath("mett", filename);
                // ffmpeg re-encodes the image at its own size into mett, waiting at most five
                // polls; on success that copy replaces the original.
                if (GetImageThrumbByFFMpeg(fileinfo.FullName, LoadUtils.MakeFilePath("mett", filename), (int)imgsize.Width, (int)imgsize.Height, 5))
                {
                    System.IO.File.Delete(fileinfo.FullName);
                    System.IO.File.Copy(filepath, fileinfo.FullName);
                    return false;
                }
                else
                {
                    // A re-encode that does not appear within the polls counts as invalid, and the
                    // original is deleted.
                    System.IO.File.Delete(fileinfo.FullName);
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// 从媒体文件初始化Media
        /// </summary>
        /// <param name="fileinfo"></param>
        /// <returns></returns>
        public static MediaResource initMedia(System.IO.FileInfo fileinfo)
        {
            // One GUID names the stored media, its thumbnail and its probe file.
            Guid id = Guid.NewGuid();
            string imageFileName = id + ".png";
            string jsonFileNameName = id + ".txt";

            // .ts and .avi are stored as .mp4 because copyMedia transcodes them; other extensions
            // are kept, lower-cased.
            string extension = fileinfo.Extension.ToLower() == ".ts" || fileinfo.Extension.ToLower() == ".avi" ? ".mp4" : fileinfo.Extension.ToLower();
            string sourceMediafilepath = fileinfo.FullName;
            string targetMediafilepath = LoadUtils.MakeFilePath("MediaResource", id + extension);
            string jsonFileName = LoadUtils.MakeFilePath("MediaResource", jsonFileNameName);
            string imagefilepath = LoadUtils.MakeFilePath("MediaResource", imageFileName);
            // Media already inside the MediaResource folder keep their own base name for thumbnail
            // and probe file, so an existing thumbnail or cached probe next to them is reused.
            if (fileinfo.Directory.FullName.ToLower() == LoadUtils.MakeFolderPath("MediaResource").ToLower())
            {
                imagefilepath = fileinfo.FullName.Replace(fileinfo.Extension, ".png");
                jsonFileName = fileinfo.FullName.Replace(fileinfo.Extension, ".txt");
                imageFileName = fileinfo.Name.Replace(fileinfo.Extension, ".png");
            }
            // Blocking probe; together with the thumbnail step below, this method can hold the
            // caller for more than twenty seconds in the worst case.
            Mediaformat mediaformat = GetMediaDuration(sourceMediafilepath, jsonFileName);
        

            // A failed probe shows a message whose wording depends on MoldViewModel.OSVersion1 and
            // returns null.
            if (mediaformat == null)
            {
                if (MoldViewModel.OSVersion1 < 6 && MoldViewModel.OSVersion1 > 3)
                {
                    MessageBox.Show("无效的文件，如果老XP系统，请删除【我的文档】里面的【CALTEVO】文件夹，重启软件!");
                }
                else
                {
                    MessageBox.Show("无效的文件");
                }
                return null;
            }
            if (mediaformat.streams == null)
            {
                MessageBox.Show("不包含音频和视频的文件!");
                return null;
            }
            bool hasv = true;
            // hasv is true when any stream reports codec_type 'video'; audio-only files get a
            // blank placeholder thumbnail.
            var p1 = mediaformat.streams.Any(p => p.codec_type.ToLower() == "video");
            if (!p1)
            {
                hasv = false;
            }
            GetMideoThrumb(sourceMediafilepath, imagefilepath, hasv, false, 0);

            MediaResource m = new MediaResource(imageFileName, extension, mediaformat);

            // Copying or transcoding into MediaResource is deferred two seconds through
            // UIHelper.SetTimeout, so the returned MediaResource exists before its media file
            // does.
            if (fileinfo.Directory.FullName.ToLower() != LoadUtils.MakeFolderPath("MediaResource").ToLower())
            {
                UIHelper.SetTimeout(2000, () =>
                    {
                        copyMedia(fileinfo,targetMediafilepath,m);
                    });
            }
           
            return m;
        }
        /// <summary>
        /// 缩放图片
        /// </summary>
        /// <param name="sourcefilepath"></param>
        /// <param name="storePath"></param>
        /// <param name="scale"></param>
        /// <returns></returns>
        public static double ScalImage(string sourcefilepath,string storePath, double scale)
        {
            // Scales an image by a percentage with twwconvert86 and returns the scale applied, or
            // 1 when nothing was scaled; scale >= 1 returns 1 at once.
            if (scale >= 1)
            {
                return 1;
            }
            string oldsourcefilepath = sourcefilepath;
            // When source and target are the same path, the source is first renamed to 'a' + name
            // in the same folder so the converter reads one file and writes another.
            if (sourcefilepath == storePath)
            {
                FileInfo fileinfo = new System.IO.FileInfo(sourcefilepath);
                string filename = "a" + fileinfo.Name;

                oldsourcefilepath = fileinfo.Directory.FullName+"\\"+filename;
                fileinfo.MoveTo(oldsourcefilepath);
            }
            // Example: scale 0.25 gives '25%'.
            string fixpxsize = String.Concat((scale * 100).ToString(),"%");
            string para = " -resize " + fixpxsize + " \""+oldsourcefilepath+"\" \""+storePath+"\"";
            ShellExecute(System.IntPtr.Zero, "open", "twwconvert86.exe", para, GlobalConfig.InstallDllPath, 0);
          
            System.Threading.Thread.Sleep(1000);
            int looptime = 30;
            // Sleeps one second, then polls up to 30 times; once the output is present and free,
            // the renamed source is deleted.
            for (int i = 0; i < looptime; i++)
            {
                if (!System.IO.File.Exists(storePath) || Helps.FileIsUsed(storePath))
                {
                    System.Threading.Thread.Sleep(1000);
                    continue;
                }
                else
                {
                    looptime = 1;
                }
                if (sourcefilepath == storePath)
                {
                    System.IO.File.Delete(oldsourcefilepath);
                }
                break;
            }
            // A missing output moves oldsourcefilepath to storePath and reports 1; when the paths
            // differ, that is the caller's original source file itself.
            if (!System.IO.File.Exists(storePath))
            {
                System.IO.File.Move(oldsourcefilepath,storePath);
               return 1;
            }
            else
            {
                return scale;
            }
        }
        /// <summary>
        /// 切割图片
        /// </summary>
        /// <param name="sourcefilepath"></param>
        /// <param name="storePath"></param>
        /// <returns></returns>
        public static double ImageCut(string sourcefilepath, string storePath, int x, int y, int w, int h, int fixpx, bool ispng)
        {
            // Returns 1 whenever no exception occurs, even if the converter never produced
            // storePath; only exceptions give 0. The finally block decides which file survives.
            string oldsourcefilepath = sourcefilepath;
            try
            {
                // Same-path case: the source is renamed to 'a' + name and cropped from there.
                if (sourcefilepath == storePath)
                {
                    FileInfo fileinfo = new System.IO.FileInfo(sourcefilepath);
                    string filename = "a" + fileinfo.Name;

                    sourcefilepath = fileinfo.Directory.FullName + "\\" + filename;
                    oldsourcefilepath = sourcefilepath;
                    fileinfo.MoveTo(sourcefilepath);
                }
                else
                {
                    FileInfo fileinfo = new System.IO.FileInfo(storePath);
                    string filename = "a" + fileinfo.Name;
                    //每次固定的同一地址被占用
                    oldsourcefilepath = fileinfo.Directory.FullName + "\\" + filename;
                    // Different paths: an existing target is moved aside to the fixed name 'a' +
                    // name; if that name is already taken, MoveTo throws and the method returns 0.
                    if (fileinfo.Exists)
                        fileinfo.MoveTo(oldsourcefilepath);
                }
                // Blocks while the converter runs and its output is polled.
                CutImageThrumb(sourcefilepath, storePath, x, y, w, h, fixpx);

                return 1;
            }
            catch
            {
                return 0;
            }
            finally
            {
                //成功就删除来源文件
                if (System.IO.File.Exists(storePath))
                {
                    // Output present: the set-aside file is deleted. Output missing: the set-aside
                    // file is moved back to storePath, restoring what was there before.
                    if (System.IO.File.Exists(oldsourcefilepath))
                    {
                        System.IO.File.Delete(oldsourcefilepath);
                    }
                }
                else//不成功就移除然来源文件
                {
                    if (System.IO.File.Exists(oldsourcefilepath))
                    {
                        System.IO.File.Move(oldsourcefilepath, storePath);
                    }
                }
            }
        }
        /// <summary>
        /// 新生成webp图片
        /// </summary>
        /// <param name="fileinfo"></param>
        /// <param name="storepath"></param>
        /// <returns></returns>
        public static double initwebpimage(System.IO.FileInfo fileinfo, string storepath)
        {
            try
            {
                //检查文件srceeen是否对
                System.Windows.Size imgsize = getimagesize(fileinfo);
                // Size comes from getimagesize; ffmpeg re-encodes one frame at that size into
                // storepath with up to 20 polls. The poll result is not checked, so 1 is returned
                // even on timeout.
                GetImageThrumbByFFMpeg(fileinfo.FullName, storepath, (int)imgsize.Width, (int)imgsize.Height, 20);
                return 1;
                
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// 获取已安装浏览器（Chrome、Edge、360）的路径
        /// </summary>
        /// <returns></returns>
        public static string GetSoftwareInstallPath()
        {
            // Search order: the first browser under the reported Program Files folder, then under
            // a variant made by removing or adding '(x86)'; then the second browser the same way;
            // then the icon paths of three registry ProgIDs. Returns the empty string when nothing
            // is found.
            string installpath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            if (System.IO.File.Exists(installpath + "\\Google\\Chrome\\Application\\chrome.exe"))
            {
                return installpath + "\\Google\\Chrome\\Application\\chrome.exe";
            }
            // installpath keeps the variant, so every later check starts from it rather than from
            // the original folder.
            if (installpath.Contains("86"))
            {
                installpath = installpath.Replace("(x86)", "");
                if (System.IO.File.Exists(installpath + "\\Google\\Chrome\\Application\\chrome.exe"))
                {
                    return installpath + "\\Google\\Chrome\\Application\\chrome.exe";
                }
            }
            else
            {
                installpath = installpath.Replace("Files", "Files(x86)");
                if (System.IO.File.Exists(installpath + "\\Google\\Chrome\\Application\\chrome.exe"))
                {
                    return installpath + "\\Google\\Chrome\\Application\\chrome.exe";
                }
            }
            if (System.IO.File.Exists(installpath + "\\Microsoft\\Edge\\Application\\msedge.exe"))
            {
                return installpath + "\\Microsoft\\Edge\\Application\\msedge.exe";
            }
            if (installpath.Contains("86"))
            {
                installpath = installpath.Replace("(x86)", "");
                if (System.IO.File.Exists(installpath + "\\Microsoft\\Edge\\Application\\msedge.exe"))
                {
                    return installpath + "\\Microsoft\\Edge\\Application\\msedge.exe";
                }
            }
            else
            {
                installpath = installpath.Replace("Files", "Files(x86)");
                if (System.IO.File.Exists(installpath + "\\Microsoft\\Edge\\Application\\msedge.exe"))
                {
                    return installpath + "\\Microsoft\\Edge\\Application\\msedge.exe";
                }
            }
            if (System.IO.File.Exists(installpath + "\\Microsoft\\Edge\\Application\\msedge.exe"))
            {
                return installpath + "\\Microsoft\\Edge\\Application\\msedge.exe";
            }
            if (installpath.Contains("86"))
            {
                installpath = installpath.Replace("(x86)", "");
                if (System.IO.File.Exists(installpath + "\\Microsoft\\Edge\\Application\\msedge.exe"))
                {
                    return installpath + "\\Microsoft\\Edge\\Application\\msedge.exe";
                }
            }
            else
            {
                installpath = installpath.Replace("Files", "Files(x86)");
                if (System.IO.File.Exists(installpath + "\\Microsoft\\Edge\\Application\\msedge.exe"))
                {
                    return installpath + "\\Microsoft\\Edge\\Application\\msedge.exe";
                }
            }
            using (dynamic shell = AutomationFactory.CreateObject("WScript.Shell"))
            {
                string regkey = "HKEY_CLASSES_ROOT\\ChromeHTML\\Application\\ApplicationIcon";
                try
                {
                    // ApplicationIcon values look like 'path,0'; removing ',0' leaves the
                    // executable path. A missing key throws, and the next ProgID is tried.
                    dynamic value = shell.RegRead(regkey);
                    if (value != null)
                    {
                        string iconpath = value.ToString();
                        return iconpath.Replace(",0", "");
                    }
                }
                catch (Exception)
                {
                }
                regkey = "HKEY_CLASSES_ROOT\\MSEdgeHTM\\Application\\ApplicationIcon";
                try
                {
                    dynamic value = shell.RegRead(regkey);
                    if (value != null)
                    {
                        string iconpath = value.ToString();
                        return iconpath.Replace(",0", "");
                    }
                }
                catch (Exception)
                {
                }
                regkey = "HKEY_CLASSES_ROOT\\360seURL\\Application\\ApplicationIcon";
                try
                {
                    dynamic value = shell.RegRead(regkey);
                    if (value != null)
                    {
                        string iconpath = value.ToString();
                        return iconpath.Replace(",0", "");
                    }
                }
                catch (Exception)
                {
                }
            }
            return "";
        }

        /// <summary>
        /// 读取默认的http打开方式，是IE时记录IE路径并返回false
        /// </summary>
        /// <returns></returns>
        public static bool IsIE()
        {
            // Returns false only when the HTTP open command mentions iexplore.exe, after storing
            // that command in GlobalConfig.ExplorerInstallPath; a missing or unreadable value
            // returns true.
            using (dynamic shell = AutomationFactory.CreateObject("WScript.Shell"))
            {
                string regkey = "HKEY_CLASSES_ROOT\\HTTP\\shell\\open\\command";
                try
                {
                    dynamic value = shell.RegRead(regkey);
                    if (value != null)
                    {
                        string command = value.ToString();
                        if (command != null && command.ToLower().Contains("iexplore.exe"))
                        {
                            GlobalConfig.ExplorerInstallPath = command;
                            return false;
                        }
                        return true;
                    }
                }
                catch (Exception)
                {
                }
            }
            return true;
        }

        /// <summary>
        /// 新生成普通图片Image
        /// </summary>
        /// <param name="fileinfo"></param>
        /// <param name="storePath"></param>
        /// <param name="fixpx"></param>
        /// <returns></returns>
        public static double initImage(FileInfo fileinfo, string storePath, int fixpx)
        {
            //原始文件后缀名
            string extension = fileinfo.Extension.ToLower() == ".jpeg" ? ".jpg" : fileinfo.Extension.ToLower();
            // Returns a scale for the stored image: 1 when it was copied unchanged or skipped, the
            // output-to-input pixel-area ratio after resizing, 0.5 for very large images in the
            // GlobalConfig.FixPX -1 path when not recomputed, and 0 when nothing could be
            // produced. WebP is delegated entirely to initwebpimage.
            if (extension == ".webp")
                return initwebpimage(fileinfo, storePath);

            //此原始文件就在tww文件夹里面，直接返回
            if (fileinfo.Directory.FullName.ToLower() == LoadUtils.MakeFolderPath("image").ToLower())
                return 1;
            //将要新生成的地址
            if (System.IO.File.Exists(storePath))
            {
                // The old target has to go first: GetImageThrumbByImageMagick returns early when
                // its target exists and CopyTo would throw. If deletion fails, the existing file
                // is kept and 1 returned.
                try
                {
                    System.IO.File.Delete(storePath);
                }
                catch
                {
                    return 1;
                }
            }
            string filepath = fileinfo.FullName;
            System.Windows.Size imgsize = getimagesize(fileinfo);
            // Pixel count of the source. Example: 4000 × 3000 gives 12,000,000.
            double imgpixel = +imgsize.Width * imgsize.Height;
            //强制宽度阀值
            if (imgpixel == 0)
            {
                // Unknown size: MaxValue makes every pixel threshold below fail, and a square of
                // the per-type maximum width stands in for the dimensions.
                imgpixel = double.MaxValue;
                if (extension == ".jpg")
                {
                    imgsize = new System.Windows.Size(GlobalConfig.MaxInsertJPGPixelWidth, GlobalConfig.MaxInsertJPGPixelWidth);
                }
                else
                {
                    imgsize = new System.Windows.Size(GlobalConfig.MaxInsertPNGPixelWidth, GlobalConfig.MaxInsertPNGPixelWidth);
                }
            }

            // fixpx selects the copy-unchanged rule: 0 uses length and pixel limits, -1 the Ignore
            // limits, and a positive value a maximum side length.
            if (fixpx == 0)
            {
                //强制文件大小阀值
                if (fileinfo.Length < GlobalConfig.MaxSourceInsertFileinfoLength)
                {
                    // && binds tighter than ||, so jpg, cr2 and raw are tested against the JPG
                    // pixel limit and png against the PNG limit; other types never pass here.
                    if(
                        (
                        extension == ".jpg" || extension == ".cr2" || extension == ".raw"
                        )
                        && imgpixel <= GlobalConfig.MaxSourceInsertJPGPixelLength
                    ||
                        (
                         extension == ".png"
                        )
                        && imgpixel <= GlobalConfig.MaxSourceInsertPNGPixelLength)
                    {
                        fileinfo.CopyTo(storePath);
                        return 1;
                    }
                    
                }
            }
            else if (fixpx == -1)
            {
                //强制文件大小阀值
                if (fileinfo.Length < GlobalConfig.MaxFixPixelInsertFileinfoLength)
                {
                    if ((
                        extension == ".jpg" || extension == ".cr2" || extension == ".raw"
                        )
                        && imgpixel <= GlobalConfig.IgnoreJPGPixelLength
                    ||
                        (
                         extension == ".png"
                        )
                        && imgpixel <= GlobalConfig.IgnorePNGPixelLength)
                    {
                        fileinfo.CopyTo(storePath);
                        return 1;
                    }
                }
            
            }
            else if(fixpx>0)
            {
                 //强制尺寸阀值
                if (imgsize.Width <= fixpx && imgsize.Height <= fixpx)
                {
                    // Example: fixpx 2000 copies a 1800 × 1200 image unchanged.
                    fileinfo.CopyTo(storePath);
                    return 1;
                }
            }
            
            if ((extension == ".cr2" || extension == ".raw"))
            {
                // cr2 and raw are copied to a GUID-named .jpg in mett and converted from there.
                string cr2file = LoadUtils.MakeFilePath("mett", Guid.NewGuid().ToString() + ".jpg");
                fileinfo.CopyTo(cr2file);
                filepath = cr2file;
            }
            double newScale = 1;
            //------------->>剪裁
            if (fixpx == 0)
            {
                System.Windows.Size newsize = new System.Windows.Size(0, 0);
                if (extension == ".jpg" || extension == ".png")
                {
                    if (fileinfo.Length > GlobalConfig.MaxSourceInsertFileinfoLength)
                    {
                        // File too large: each side is scaled by the allowed length over the
                        // actual length.
                        newScale = GlobalConfig.MaxSourceInsertFileinfoLength / fileinfo.Length;
                        newsize.Width = (int)(imgsize.Width * newScale);
                        newsize.Height = (int)(imgsize.Height * newScale);
                    }
                    else if (extension == ".png")
                    {
                        // Pixel-limit case: the area ratio is applied to each side. Example: a
                        // 4000 × 3000 PNG with a limit of 6,000,000 gives 0.5 and a 2000 × 1500
                        // target, so 2000 is the bound passed on.
                        newScale = GlobalConfig.MaxSourceInsertPNGPixelLength / imgpixel;
                        newsize.Width = (int)(imgsize.Width * newScale);
                        newsize.Height = (int)(imgsize.Height * newScale);
                    }
                    else
                    {
                        newScale = GlobalConfig.MaxSourceInsertJPGPixelLength / imgpixel;
                        newsize.Width = (int)(imgsize.Width * newScale);
                        newsize.Height = (int)(imgsize.Height * newScale);
                    }
                    // The longer side becomes the square bound handed to the resizer.
                    GetImageThrumbByImageMagick(filepath, storePath, 0, (int)Math.Max(newsize.Width, newsize.Height), (int)Math.Max(newsize.Width, newsize.Height));
                }
                else
                {
                        double newpixel = 25000000;
                        // Other types aim for 25,000,000 pixels but never upscale. Example: 8000 ×
                        // 6000 (48,000,000) gives 5773 × 4330 and bound 5773; 4000 × 3000 stays at
                        // bound 4000.
                        newsize = CalculateSize(newpixel,imgsize.Width, imgsize.Height);
                        if (newsize.Width * newsize.Height > imgsize.Width * imgsize.Height)
                        {
                            GetImageThrumbByImageMagick(filepath, storePath, 0, (int)Math.Max(imgsize.Width, imgsize.Height), (int)Math.Max(imgsize.Width, imgsize.Height));
                        }
                        else
                        {
                            GetImageThrumbByImageMagick(filepath, storePath, 0, (int)Math.Max(newsize.Width, newsize.Height), (int)Math.Max(newsize.Width, newsize.Height));
                        }
                }
                // Reset so the ratio is recomputed below from the file actually written.
                newScale = 1;
            }
            else if (GlobalConfig.FixPX == -1)
            {
                // Chosen by GlobalConfig.FixPX: the image is bounded by
                // DefaultSourceInsertPixelWidth; sources up to 57,600,000 pixels return 1, larger
                // ones continue with 0.5, which the measurement below replaces for jpg and png.
                GetImageThrumbByImageMagick(filepath, storePath, 0, GlobalConfig.DefaultSourceInsertPixelWidth, GlobalConfig.DefaultSourceInsertPixelWidth);
                if(imgpixel<=57600000)
                {
                    return 1;
                }
                newScale = 0.5;
            }
            else
            {
                // Any other GlobalConfig.FixPX value becomes the square bound, and 1 is returned
                // without measuring.
                GetImageThrumbByImageMagick(filepath, storePath, 0, GlobalConfig.FixPX, GlobalConfig.FixPX);
                return 1;
            }

            FileInfo newstorepath;
            System.Windows.Size newimgsize;
            //根据新生成图片的像素计算scale
            if (System.IO.File.Exists(storePath))
            {
                newstorepath = new FileInfo(storePath);
                if (extension == ".jpg" || extension == ".png")
                {
                    newimgsize = getimagesize(newstorepath);
                    // If the result is larger in both bytes and pixels than the source, the
                    // original is copied over it and the scale is 1.
                    if (newstorepath.Length > fileinfo.Length && newimgsize.Width * newimgsize.Height > imgpixel)
                    {
                            if (System.IO.File.Exists(storePath))
                            {
                                System.IO.File.Delete(storePath);
                                Thread.Sleep(1000);
                            }
                            fileinfo.CopyTo(storePath);
                            newScale = 1;
                    }
                    else
                    {
                        // The scale is an area ratio, not a side ratio: 4000 × 3000 resized to
                        // 2000 × 1500 gives 0.25.
                        newScale = newimgsize.Width * newimgsize.Height / imgpixel;
                    }
                }
            }
            else
            {
                //生成不了文件
                if (extension == ".jpg" || extension == ".png")
                {
                    // No output: jpg and png fall back to an unchanged copy with scale 1; other
                    // types report 0.
                    fileinfo.CopyTo(storePath);
                    newScale = 1;
                }
                else
                {
                    return 0;
                }
            }
          
            return newScale;

        }
        private static System.Windows.Size getimagesize(FileInfo fileinfo)
        {
            System.Windows.Size img = new System.Windows.Size(0,0);
            try
            {
                // Shell metadata is tried first; a zero width falls back to ffprobe, taking the
                // first stream's width and height.
                img = GetImageSizeByShell(fileinfo);
            }
            catch { }
            if(img.Width==0)
            {
                Guid id = Guid.NewGuid();
                string jsonFileNameName = id + ".txt";
                // The probe file gets a GUID name in the image folder and is deleted in finally in
                // case getMediaformat did not remove it.
                string jsonFileName = LoadUtils.MakeFilePath("image", jsonFileNameName);
                try
                {
                    Mediaformat mediaformat = GetMediaDuration(fileinfo.FullName, jsonFileName);
                    img.Width = mediaformat.streams[0].width;
                    img.Height = mediaformat.streams[0].height;
                }
                catch { }
                finally
                {
                    try
                    {
                        System.IO.File.Delete(jsonFileName);
                    }
                    catch
                    {

                    }
                }
            }
            return img;

        }
        public static System.Windows.Size GetImageSizeByShell(System.IO.FileInfo fileinfo)
        {
            System.Windows.Size imageSize = new System.Windows.Size(0, 0);
            try
            {
                // A missing file throws inside the try and returns (0, 0).
                if (!fileinfo.Exists)
                {
                    throw new Exception("文件不存在");
                }
                dynamic shell = AutomationFactory.CreateObject("Shell.Application");
                using (shell)
                {
                    var dat = shell.NameSpace(fileinfo.Directory.FullName);
                    var fileName = dat.ParseName(fileinfo.FullName.Substring(fileinfo.FullName.LastIndexOf(@"\") + 1));
                    // Scans detail columns 1 to 200 and takes the first value containing 'x' that
                    // splits into two nonzero numbers; every non-digit is stripped from each half.
                    // Example: '1920 x 1080' gives 1920 and 1080.
                    for (int index = 1; index <= 200; index++)
                    {
                        try
                        {
                            var value = dat.GetDetailsOf(fileName, index);
                            if (value != null && value.ToString().Contains("x"))
                            {
                                // Lower-casing before the split also turns an uppercase 'X' into
                                // the separator, and 'px' suffixes are dropped.
                                string sizetext = value.ToString().ToLower().Replace("px", "");
                                var arr = sizetext.Split(new char[] { 'x' });
                                if (arr.Length != 2)
                                {
                                    continue;
                                }
                                int width = int.Parse(System.Text.RegularExpressions.Regex.Replace(arr[0].Trim(), "[^0-9]+", ""));
                                int height = int.Parse(System.Text.RegularExpressions.Regex.Replace(arr[1].Trim(), "[^0-9]+", ""));
                                if (width == 0 || height == 0)
                                {
                                    continue;
                                }
                                imageSize.Width = width;
                                imageSize.Height = height;
                                break;
                            }
                        }
                        catch
                        {
                        }
                    }
                }
                return imageSize;
            }
            catch
            {
                return imageSize;
            }
        }
        /// <summary>
        /// 重新定义大小
        /// </summary>
        /// <param name="fixpx"></param>
        /// <param name="oldwidth"></param>
        /// <param name="oldheight"></param>
        /// <returns></returns>
        public static  System.Windows.Size CalculateSize(double fixpx, double oldwidth, double oldheight)
        {
            // Keeps the aspect ratio while reaching about fixpx pixels: both sides are multiplied
            // by the square root of fixpx / area and then truncated. Example: 1000 × 500 with
            // 125,000 gives scale 0.25, height 250 and width 500.
            double p = oldwidth * oldheight;
            double scale = fixpx / p;
            double newheight = Math.Sqrt(oldheight * oldheight * scale);
            double newwidth = newheight / oldheight * oldwidth;
            return new System.Windows.Size((int)newwidth, (int)newheight);
        }

        /// <summary>
        /// 剪裁图片。
        /// </summary>
        /// <param name="Mediafilepath"></param>
        /// <param name="imagefilepath"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="cropwidth"></param>
        /// <param name="cropheight"></param>
        /// <param name="fixwidth"></param>
        public static void CutImageThrumb(string Mediafilepath, string imagefilepath, int x, int y, int cropwidth, int cropheight,int fixwidth)
        {
            // Crop geometry WxH+X+Y. Example: width 300, height 200, x 10, y 20 give ' -crop
            // 300x200+10+20 '.
            string croppara = string.Format(" -crop {0}x{1}+{2}+{3} ", cropwidth, cropheight, x, y);
            //宽度限制
            string mathpara =string.Format("{0}x{0}>",Math.Max(fixwidth,fixwidth));
            // The resize bound is fixwidth on both sides with a trailing '>', e.g. '800x800>'.
            // twwconvert86 is started directly rather than through cmd, so the '>' needs no
            // quoting here.
            string para = "\"" + Mediafilepath +"\"" + croppara + "-resize " + mathpara + " +repage \"" + imagefilepath+"\"";
            ShellExecute(System.IntPtr.Zero, "open", "twwconvert86.exe", para, GlobalConfig.InstallDllPath, 0);
            System.Threading.Thread.Sleep(1000);
            int looptime = 30;
            // Polls up to 30 times after a one-second wait.
            for (int i = 0; i < looptime; i++)
            {
                if (!System.IO.File.Exists(imagefilepath) || Helps.FileIsUsed(imagefilepath))
                {
                    System.Threading.Thread.Sleep(1000);
                    continue;
                }
                else
                {
                    // Setting looptime to 1 ends the loop after this pass; the oversized branch
                    // below has no break, so this is what stops it after at most one extra shrink.
                    looptime = 1;
                }
                FileInfo fileinfo = new System.IO.FileInfo(imagefilepath);
                // Output above 16,000,000 bytes is shrunk by a percentage from the square root of
                // the byte ratio, since the percentage applies to both sides. Example: 64,000,000
                // bytes give 4000 / 8000 × 100 = 50%.
                if (fileinfo.Length <=16*1000*1000)
                {
                    break;
                }
                else
                {
                    //将文件初始化
                    double osize = Math.Sqrt(fileinfo.Length);
                    double tsize = Math.Sqrt(16 * 1000 * 1000);
                    double scale = tsize / osize * 100;
                    string  scalpara = String.Concat(scale.ToString(),"%");
                    string filename = "a" + fileinfo.Name;
                    string sourcetmepath = fileinfo.Directory.FullName + "\\" + filename;
                   para = " -resize " +scalpara +" \"" + imagefilepath + "\" \""+sourcetmepath+"\"";
            ShellExecute(System.IntPtr.Zero, "open", "twwconvert86.exe", para, GlobalConfig.InstallDllPath, 0);


                    System.Threading.Thread.Sleep(1000);
                    int looptime1 = 20;
                    for (int j = 0; j < looptime1; j++)
                    {
                        if (!System.IO.File.Exists(sourcetmepath) || Helps.FileIsUsed(sourcetmepath))
                        {
                            System.Threading.Thread.Sleep(1000);
                            continue;
                        }
                        else
                        {
                            // The shrunk copy 'a' + name replaces the oversized file.
                            System.IO.File.Delete(imagefilepath);
                            System.IO.File.Move(sourcetmepath, imagefilepath);
                        }

                        break;
                    }
                    
                }

            }
           
        }
        public static void GetImageThrumbByImageMagick(string Mediafilepath, string imagefilepath, double taketime,int width,int height)
        {
            // An existing target returns at once without converting, so callers that want a fresh
            // image must delete it first, as initImage does.
            if (System.IO.File.Exists(imagefilepath))
            {
                return;
            }
            if (System.IO.File.Exists(imagefilepath))
            {
                System.IO.File.Delete(imagefilepath);
            }
            // The geometry is quoted because this command goes through cmd, where a bare '>' would
            // be taken as output redirection. Only the larger of width and height is used.
            string mathpara = string.Format("\"{0}x{0}>\"", Math.Max(width, height));
            string para = "/c twwconvert86.exe -resize " + mathpara + " " + QuoteCmdPath(Mediafilepath) + " " + QuoteCmdPath(imagefilepath);
            ShellExecute(System.IntPtr.Zero, "open", "cmd", para, GlobalConfig.InstallDllPath, 0);
          
            System.Threading.Thread.Sleep(1000);
            int looptime = 30;
            // Same wait-then-poll and 16,000,000-byte shrink as CutImageThrumb, with looptime = 1
            // ending the loop.
            for (int i = 0; i < looptime; i++)
            {
                if (!System.IO.File.Exists(imagefilepath) || Helps.FileIsUsed(imagefilepath))
                {
                    System.Threading.Thread.Sleep(1000);
                    continue;
                }
                else
                {
                    looptime = 1;
                }
                FileInfo fileinfo = new System.IO.FileInfo(imagefilepath);
                if (fileinfo.Length <= 16 * 1000 * 1000)
                {
                    break;
                }
                else
                {
                    double osize = Math.Sqrt(fileinfo.Length);
                    double tsize = Math.Sqrt(16 * 1000 * 1000);
                    double scale = tsize / osize * 100;
                    string scalpara = String.Concat(scale.ToString(), "%");
                    string filename = "a" + fileinfo.Name;
                    string sourcetmepath = fileinfo.Directory.FullName + "\\" + filename;
                    para = "/c twwconvert86.exe -resize " +scalpara +" " + QuoteCmdPath(imagefilepath) + " " + QuoteCmdPath(sourcetmepath);
                    ShellExecute(System.IntPtr.Zero, "open", "cmd", para, GlobalConfig.InstallDllPath, 0);

                    System.Threading.Thread.Sleep(1000);
                    int looptime1 = 20;
                    for (int j = 0; j < looptime1; j++)
                    {
                        if (!System.IO.File.Exists(sourcetmepath) || Helps.FileIsUsed(sourcetmepath))
                        {
                            System.Threading.Thread.Sleep(1000);
                            continue;
                        }
                        else
                        {
                            System.IO.File.Delete(imagefilepath);
                            System.IO.File.Move(sourcetmepath, imagefilepath);
                        }

                        break;
                    }
                }
            }
        }
        public static bool GetImageThrumbByFFMpeg(string Mediafilepath, string imagefilepath, int width, int height,int looptime=20)
        {
            // The target is deleted first so its appearance signals that ffmpeg has written it.
            if (System.IO.File.Exists(imagefilepath))
            {
                System.IO.File.Delete(imagefilepath);
            }
            string para = string.Format(" -s {0}x{1} ",width,height);

            // Takes a single frame (-frames:v 1) at quality scale 5 with output size WxH; both
            // paths are quoted inline.
            string targetfilepath = " -i \"" + Mediafilepath + "\" -frames:v 1 -qscale:v 5" + para + "\"" + imagefilepath + "\"";
            ShellExecute(System.IntPtr.Zero, "open", "ffmpeg.exe", targetfilepath, GlobalConfig.InstallDllPath, 0);
            System.Threading.Thread.Sleep(1000);
 
            // Returns true once the file exists and is free within looptime polls after the first
            // second; false on timeout, although ffmpeg may still finish later.
            for (int i = 0; i < looptime; i++)
            {
                if (!System.IO.File.Exists(imagefilepath) || Helps.FileIsUsed(imagefilepath))
                {
                    System.Threading.Thread.Sleep(1000);
                    continue;
                }
                return true;
            }
            return false;
        }
        /// <summary>
        /// 仅支持剪裁jpg图片
        /// </summary>
        /// <param name="sourceFilename"></param>
        /// <param name="targetfilename"></param>
        /// <param name="fixwidth"></param>
        public static void CutImageInCALTEVOFolder(string sourceFilename, string targetfilename,int fixwidth)
        {
            //剪裁到第一个参数的上目录
            string sourcepath = LoadUtils.MakeFilePath("image", sourceFilename );
            // The resized copy goes to mett under the same name and then replaces the original in
            // the image folder; only a resize bound is applied, no crop.
            string targetpath = LoadUtils.MakeFilePath("mett", sourceFilename);
            //宽度限制
            string mathpara = string.Format("{0}x{0}>", Math.Max(fixwidth, fixwidth));

            string para = "\"" + sourcepath + "\" -resize " + mathpara + " +repage \"" + targetpath + "\"";
            ShellExecute(System.IntPtr.Zero, "open", "twwconvert86.exe", para, GlobalConfig.InstallDllPath, 0);
            System.Threading.Thread.Sleep(1000);
            int looptime = 30;
            // If the result does not appear within 30 polls, the original is left untouched.
            for (int i = 0; i < looptime; i++)
            {
                if (!System.IO.File.Exists(targetpath) || Helps.FileIsUsed(targetpath))
                {
                    System.Threading.Thread.Sleep(1000);
                    continue;
                }
                else
                {
                    System.IO.File.Delete(sourcepath);
                    System.IO.File.Move(targetpath, sourcepath);
                    return;
                }
            }
        }
        /// <summary>
        /// 从音频文件初始化媒体
        /// </summary>
        /// <param name="fileinfo"></param>
        /// <returns></returns>
        public static MediaResource initNusicMedia(System.IO.FileInfo fileinfo)
        {
            Guid id = Guid.NewGuid();
            string imageFileName = id + ".png";
            string jsonFileNameName = id + ".txt";

            // Stored audio always gets the .aac extension.
            string extension = ".aac";
            string sourceMediafilepath = fileinfo.FullName;
            string targetMediafilepath = LoadUtils.MakeFilePath("MediaResource", id + extension);
            string jsonFileName = LoadUtils.MakeFilePath("MediaResource", jsonFileNameName);
            string imagefilepath = LoadUtils.MakeFilePath("MediaResource", imageFileName);
            // Same in-folder reuse of base names as initMedia.
            if (fileinfo.Directory.FullName.ToLower() == LoadUtils.MakeFolderPath("MediaResource").ToLower())
            {
                imagefilepath = fileinfo.FullName.Replace(fileinfo.Extension, ".png");
                jsonFileName = fileinfo.FullName.Replace(fileinfo.Extension, ".txt");
                imageFileName = fileinfo.Name.Replace(fileinfo.Extension, ".png");
            }
            Mediaformat mediaformat = GetMediaDuration(sourceMediafilepath, jsonFileName);
            if (mediaformat == null)
            {
                return null;
            }
            if (mediaformat.streams == null)
            {
                MessageBox.Show("不包含音频的文件!");
                return null;
            }
            bool hasv = true;
            // At least one stream with codec_type 'audio' is required.
            var p1 = mediaformat.streams.Any(p => p.codec_type.ToLower() == "audio");
            if (!p1)
            {
                MessageBox.Show("不包含音频的文件!");
                return null;
            }
            //使用默认图片
            using (FileStream stream = File.Open(imagefilepath, FileMode.Create))
            {
                // A blank 100 × 100 bitmap written through WritePNG serves as the thumbnail.
                WriteableBitmap w = new WriteableBitmap(100, 100);
                w.WritePNG(stream);
            }
            // File.Delete does not throw when getMediaformat has already removed the probe file.
            System.IO.File.Delete(jsonFileName);
            MediaResource m = new MediaResource(imageFileName, extension, mediaformat);
            // Video fields are cleared because the resource is audio only.
            m.HasV = false;
            m.FrameRate = 0;
            m.VCodecName = "";
            m.VDuration = 0;
            if (fileinfo.Directory.FullName.ToLower() != LoadUtils.MakeFolderPath("MediaResource").ToLower())
            {
                // Transcoding into MediaResource is deferred two seconds, as in initMedia.
                UIHelper.SetTimeout(2000, () =>
                {
                    copySoundMedia(fileinfo, targetMediafilepath, m);
                });
            }
          
            return m;
        }
        private static void copySoundMedia(FileInfo fileinfo, string targetMediafilepath, MediaResource m)
        {
            // Transcodes unless the file is already an .aac inside MediaResource; -vn drops any
            // video stream, and the target path is inserted without quotes.
            if (fileinfo.Directory.FullName.ToLower() != LoadUtils.MakeFolderPath("MediaResource").ToLower() || fileinfo.Extension.ToLower() != ".aac")
            {
                //aac音频
                string para = string.Format(" -i \"{0}\" -vn -c:a copy -acodec aac  {1}", fileinfo.FullName, targetMediafilepath);
                // makeMedia returns before ffmpeg finishes.
                Helps.makeMedia(para);

            }
        }
        /// <summary>
        /// 拷贝媒体文件到media
        /// </summary>
        /// <param name="fileinfo"></param>
        /// <param name="targetMediafilepath"></param>
        /// <param name="m"></param>
        private static void copyMedia(FileInfo fileinfo, string targetMediafilepath, MediaResource m)
        {
            if (fileinfo.Directory.FullName.ToLower() != LoadUtils.MakeFolderPath("MediaResource").ToLower())
            {
                // .ts and .avi are re-encoded to H.264 in yuv420p into the .mp4 target; every
                // other type is copied byte for byte.
                if (fileinfo.Extension.ToLower() == ".ts" || fileinfo.Extension.ToLower() == ".avi")
                {
                    string para = string.Format(" -i \"{0}\" -c:v libx264  -pix_fmt yuv420p  {1}", fileinfo.FullName, targetMediafilepath);
                    Helps.makeMedia(para);
                }
                else
                {
                    fileinfo.CopyTo(targetMediafilepath);
                }
            }
        }
        public static void GetMideoThrumb(string Mediafilepath, string imagefilepath, bool hasv, bool isreplace, double taketime)
        {

            // An existing thumbnail is kept unless isreplace is set.
            if (System.IO.File.Exists(imagefilepath) && !isreplace)
            {
                return;
            }
            if (hasv)
            {
                // Grabs one frame at taketime, then waits one second and up to ten polls for it.
                getFrameImageBytime(Mediafilepath, imagefilepath, taketime);
                System.Threading.Thread.Sleep(1000);
                for (int i = 0; i < 10; i++)
                {
                    if (!System.IO.File.Exists(imagefilepath) || Helps.FileIsUsed(imagefilepath))
                    {
                        System.Threading.Thread.Sleep(1000);
                        continue;
                    }
                    else
                    {
                        break;
                    }
                }
            }
            else
            {
                // Without video a placeholder is written only when no thumbnail exists, even when
                // isreplace is set.
                if (System.IO.File.Exists(imagefilepath))
                    return;

                using (FileStream stream = File.Open(imagefilepath, FileMode.Create))
                {
                    WriteableBitmap w = new WriteableBitmap(100, 100);
                    w.WritePNG(stream);
                }
            }
        }

        private static void getFrameImageBytime(string Mediafilename, string imagefilepath, double taketime)
        {
            // -y lets ffmpeg overwrite an existing thumbnail; -ss after -i seeks in the output,
            // and taketime is rounded to one decimal, e.g. 3.14159 becomes 3.1.
            string para = " -y  -i \"" + Mediafilename + "\" -ss " + Math.Round(taketime,1) + " -frames:v 1 " + QuoteCmdPath(imagefilepath);
            ShellExecute(System.IntPtr.Zero, "open", "ffmpeg.exe", para, GlobalConfig.InstallDllPath, 0);
        }
        /// <summary>
        /// 重新定义大小
        /// </summary>
        /// <param name="fixpx"></param>
        /// <param name="oldwidth"></param>
        /// <param name="oldheight"></param>
        /// <returns></returns>
        public static System.Windows.Size CalculateScaleSize(double fixpx, double oldwidth, double oldheight)
        {
            // Same formula as CalculateSize: both sides are scaled by the square root of fixpx /
            // area and truncated.
            double p = oldwidth * oldheight;
            double scale = fixpx / p;
            double newheight = Math.Sqrt(oldheight * oldheight * scale);
            double newwidth = newheight / oldheight * oldwidth;
            return new System.Windows.Size((int)newwidth, (int)newheight);
        }
        #endregion
        
        /// <summary>
        /// gb 转utf8
        /// </summary>
        public static string gb2312_utf8(string text)
        {
            // The text is encoded with GB2312Encoding, converted to UTF-8 bytes, then decoded as
            // UTF-8, so the result holds the text as GB2312Encoding represented it.
            Encoding gb = new GB2312Encoding();
            Encoding utf8 = Encoding.GetEncoding("utf-8"); //获取 UTF-8
            byte[] gbBytes = gb.GetBytes(text);
            gbBytes = Encoding.Convert(gb, utf8, gbBytes);
            return utf8.GetString(gbBytes, 0, gbBytes.Length);
        }

        /// <summary>
        /// 深克隆
        /// </summary>
        public static T DeepClone<T>(this T obj)
        {
            // Undo recording is off while the copy is built, so property setters run during
            // deserialization are not recorded.
            UndoManager.IsUndoEnable = false;
            T result = default(T);
            using (MemoryStream ms = new MemoryStream())
            {
                // A DataContractSerializer round trip on typeof(T): the copy shares no references
                // with obj, and the runtime type must be serializable as T.
                DataContractSerializer ser = new DataContractSerializer(typeof(T));
                ser.WriteObject(ms, obj);
                ms.Position = 0;
                result = (T)ser.ReadObject(ms);
                // For containers InGroupVisibility is copied from the source explicitly, and a
                // cloned Paper gets a fresh ID of a new GUID plus '.jpg' so it never shares the
                // source's ID.
                if (result is ContainerBase)
                {
                    (result as ContainerBase).InGroupVisibility = (obj as ContainerBase).InGroupVisibility;
                    if (result is Paper)
                    {
                        (result as Paper).ID =Guid.NewGuid() + ".jpg";
                    }
                }
            }

            UndoManager.IsUndoEnable = true;
            return result;
        }

        /// <summary>
        /// gb转字串unicode(%XX)的格式
        /// </summary>
        public static string GB2Unicode(string str)
        {
            string hexStr = "";
            string tempStr;
            Encoding gb = new GB2312Encoding();
            Encoding unicode = Encoding.Unicode;

            // Each GB2312 byte is written as '%' plus uppercase hex; 'A' gives '%41'.
            byte[] gbBytes = gb.GetBytes(str);
            for (int i = 0; i < gbBytes.Length; i++)
            {
                tempStr = "%" + gbBytes[i].ToString("X");
                hexStr += tempStr;
            }
            return hexStr;
        }

        /// <summary>
        /// 判断文件名是否合法
        /// </summary>
        public static bool IsValidFilename(string fileName)
        {

            // The lookahead rejects reserved device names alone or with an extension (con, prn,
            // aux, nul, com1–9, lpt1–9) and names starting or ending with whitespace; the main
            // pattern then allows 1 to 255 characters without \ / : < > * ? " |. Trim() != ""
            // rejects blank names. Examples: 'report.doc' true, 'con.txt' false, 'a|b' false.
            if (Regex.IsMatch(fileName, @"(?!((^(con)$)|^(con)\..*|(^(prn)$)|^(prn)\..*|(^(aux)$)|^(aux)\..*|(^(nul)$)|^(nul)\..*|(^(com)[1-9]$)|^(com)[1-9]\..*|(^(lpt)[1-9]$)|^(lpt)[1-9]\..*)|^\s+|.*\s$)(^[^\\\/\:\<\>\*\?\""\|]{1,255}$)") && fileName.Trim() != "")
            {
                return true;
            }
            else
            {
                return false;
            }
        }


        /// <summary>
        /// 解析页码字符串
        /// </summary>
        public static List<int> GetPageNum(string pagestring, int pagecount)
        {
            // Parses 1-based page lists into sorted, distinct 0-based indexes, dropping pages
            // above pagecount and parts that are not numbers. Example: '1,3-5' with pagecount 4
            // gives [0, 2, 3].
            string[] strarray = pagestring.Split(new char[] { ',' });
            List<int> pagearray = new List<int>();
            foreach (string strpage in strarray)
            {
                if (strpage.Contains("-"))
                {
                    string[] strpages = strpage.Split(new char[] { '-' });
                    if (strpages.Length == 2)
                    {
                        List<int> p1 = new List<int>();
                        foreach (string s in strpages)
                        {
                            int i = 0;
                            if (int.TryParse(s, out i))
                            {
                                p1.Add(i);
                            }
                        }
                        // Range ends are sorted first, so '5-3' means the same as '3-5'.
                        var p11 = p1.OrderBy(g => g);
                        for (int i = p11.First(); i <= p11.Last(); i++)
                        {
                            if (!pagearray.Contains(i - 1) && i <= pagecount)
                            {
                                pagearray.Add(i - 1);
                            }
                        }
                    }
                }
                else
                {   
                    int i = 0;
                    if (int.TryParse(strpage,out i))
                    {
                        if (!pagearray.Contains(i - 1)&&i<=pagecount)
                        {
                            pagearray.Add(i - 1);
                        }
                    }
                }
            }
            // Sorted so the order of entries in the input does not matter.
            return pagearray.OrderBy(gg => gg).ToList();
        }

        /// <summary>
        /// Built once by GetStyleList and then returned as is; later calls get the same list
        /// whatever width and height they pass.
        /// </summary>
        static List<ContainerBase> containerstyles = null;
        public static List<ContainerBase> GetStyleList(double width, double height)
        {
            // IsIniting stays true while the previews are built and is reset in finally, even
            // after an exception.
            UndoManager.IsIniting = true;
            try
            {
                if (containerstyles == null)
                {
                    containerstyles = new List<ContainerBase>();
                    // The same fillbrush object is passed to every preview's ForeFill; its 500 ×
                    // 491 size is set before the first preview and again before the second.
                    ImageBrushValue fillbrush = new ImageBrushValue(MoldViewModel.HomeDefault, false);
                    fillbrush.Width = 500;
                    fillbrush.Height = 491;
                    ImageBrushValue maskimage = new ImageBrushValue(MoldViewModel.ImageMaskDefault1, false);
                    // Every preview shares one size, fitted from width × height against 50 × 50 by
                    // FitTosize.
                    System.Windows.Size fit = FitTosize(new System.Windows.Size(width, height), new System.Windows.Size(50, 50));
                    ImageContainer c1 = new ImageContainer();
                    c1.Fill.TypeBrush = TypeBrush.TransParent;
                    c1.ForeFill = fillbrush;
                    c1.Width = fit.Width;
                    c1.Height = fit.Height;
                    // MakeBrush is called after each container is configured, so the brush
                    // reflects every property set before it.
                    c1.MakeBrush();
                    containerstyles.Add(c1);
                    ImageContainer c2 = new ImageContainer();
                    fillbrush.Width = 500;
                    fillbrush.Height = 491;
                    c2.ForeFill = fillbrush;
                    c2.Fill.TypeBrush = TypeBrush.TransParent;
                    c2.Width = fit.Width;
                    c2.Height = fit.Height;
                    // Variant: small corner radius, shadow and a 2-pixel white border.
                    c2.CornerRadius = 2;
                    c2.ShowShadowed = true;
                    c2.BorderThickness = 2;
                    c2.BorderBrush.SolidColor = System.Windows.Media.Colors.White;
                    c2.MakeBrush();
                    containerstyles.Add(c2);
                    ImageContainer c3 = new ImageContainer();
                    c3.ForeFill = fillbrush;
                    c3.Fill.TypeBrush = TypeBrush.TransParent;
                    c3.Width = fit.Width;
                    c3.Height = fit.Height;
                    // Variant: corner radius 5000, far above the preview size, with shadow and
                    // white border.
                    c3.CornerRadius = 5000;
                    c3.ShowShadowed = true;
                    c3.BorderThickness = 2;
                    c3.BorderBrush.SolidColor = System.Windows.Media.Colors.White;
                    c3.MakeBrush();
                    containerstyles.Add(c3);
                    ImageContainer c4 = new ImageContainer();
                    c4.ForeFill = fillbrush;
                    c4.Fill.TypeBrush = TypeBrush.SolidBrush;
                    c4.Fill.SolidColor = System.Windows.Media.Colors.White;
                    // Variant: white solid fill, extra bottom padding of 20, shadow and white
                    // border.
                    c4.PaddingBottom = 20;
                    c4.ShowShadowed = true;
                    c4.BorderBrush.SolidColor = System.Windows.Media.Colors.White;
                    c4.BorderThickness = 2;
                    c4.Width = fit.Width;
                    c4.Height = fit.Height;
                    c4.MakeBrush();
                    containerstyles.Add(c4);
                   

                    ImageContainer c6 = new ImageContainer();
                    c6.ForeFill = fillbrush;
                    c6.Fill.TypeBrush = TypeBrush.TransParent;
                    c6.CornerRadius = 5000;
                    c6.Width = fit.Width;
                    c6.Height = fit.Height;
                    c6.MakeBrush();
                    containerstyles.Add(c6);
                    ImageContainer c7 = new ImageContainer();
                    c7.ForeFill = fillbrush;
                    c7.Fill.TypeBrush = TypeBrush.TransParent;
                    // Variant: a mask image sized 350 × 150 and translated by (50, 660).
                    c7.ShowMaskImage = true;
                    c7.MaskImageBrush = maskimage;
                    c7.MaskImageBrush.Width = 350;
                    c7.MaskImageBrush.Height = 150;
                    c7.MaskImageBrush.TranY = 660;
                    c7.MaskImageBrush.TranX = 50;
                    c7.Width = fit.Width;
                    c7.Height = fit.Height;
                    c7.MakeBrush();
                    containerstyles.Add(c7);

                    ImageContainer c8 = new ImageContainer();
                    c8.ForeFill = fillbrush;
                    c8.Fill.TypeBrush = TypeBrush.TransParent;
                    // Variant: corner radius 20 with no border or shadow.
                    c8.CornerRadius = 20;
                    c8.Width = fit.Width;
                    c8.Height = fit.Height;
                    c8.MakeBrush();
                    containerstyles.Add(c8);
                }
            }
            catch { }
            finally
            {
                UndoManager.IsIniting = false; 
            }
            return containerstyles;
        }

        static List<TextContainer> textcontainerstyles = null;
        public static List<TextContainer> GetTextStyleList()
        {
            // Built once; later calls return the cached list without touching UndoManager.
            if (textcontainerstyles != null)
                return textcontainerstyles;
            UndoManager.IsIniting = true;
            try
            {

            textcontainerstyles = new List<TextContainer>();

            string chars = "字";
            // The first preview shows its own character with default styling; the others share the
            // sample character.
            TextContainer tc1 =new TextContainer()
            {
                Text =  "原",
                Width = 50,
                Height = 50
            };
            tc1.MakeBrush();
            textcontainerstyles.Add(tc1);
            TextContainer tc2 =new TextContainer()
            {
                Text =  chars,
                Width = 50,
                Height = 50,
                ShowShadowed = true,
                 ShowTextStroke = true,
                Color = System.Windows.Media.Colors.White,
                Strenth = 20, 
            };
            // Variant: Color white, ForeFill black, text stroke of strength 20 and shadow.
            tc2.ForeFill.SolidColor = System.Windows.Media.Colors.Black;
            tc2.MakeBrush();
            textcontainerstyles.Add(tc2);
            TextContainer tc3 =new TextContainer()
            {
                Text =  chars,
                Width = 50,
                Height = 50,
                ShowShadowed=true
            };
            tc3.ForeFill.SolidColor = System.Windows.Media.Colors.White;
            tc3.MakeBrush();
            textcontainerstyles.Add(tc3);
            TextContainer tc4 =new TextContainer()
            {
                Text =  chars,
                Width = 50,
                Height = 50,
                ShowOutLighter=true,
                ShowTextStroke = true,
                 Color = System.Windows.Media.Colors.White,
                Strenth = 10, 
            };
            // Variant: outer glow in the same colour as the fill with blur radius 50, plus a white
            // stroke of strength 10.
            tc4.ForeFill.SolidColor = System.Windows.Media.Color.FromArgb(255, 254, 144, 170);
            tc4.OutLighterEffectData.Color = System.Windows.Media.Color.FromArgb(255, 254, 144, 170);
            tc4.OutLighterEffectData.BlurRadius = 50;
            tc4.MakeBrush();
            textcontainerstyles.Add(tc4);
            TextContainer tc5 =new TextContainer()
            {
                Text = chars,
                Width = 50,
                Height = 50,
                ShowShadowed = true
            };
            tc5.ShadowEffectData.ShadowDepth = 2;
            tc5.ForeFill.TypeBrush = TypeBrush.RadialGradientBrush;
            tc5.MakeBrush();
            // The second gradient stop is recoloured after MakeBrush, then ForeFill.MakeBrush
            // rebuilds only the fill so the change takes effect.
            tc5.ForeFill.GradientStopValues.GradientStops[1].Color = System.Windows.Media.Colors.Green;
            tc5.ForeFill.MakeBrush();
            textcontainerstyles.Add(tc5);
            TextContainer tc6 =new TextContainer()
            {
                Text = chars,
                Width = 50,
                Height = 50,
                ShowShadowed=true
            };
            tc6.ShadowEffectData.ShadowDepth=2;
            tc6.ForeFill.TypeBrush = TypeBrush.SolidBrush;
            tc6.ShowTextStroke = true;
            tc6.Color = System.Windows.Media.Colors.White;
            tc6.MakeBrush();
            textcontainerstyles.Add(tc6);
            TextContainer tc7 = new TextContainer()
            {
                Text = chars,
                Width = 50,
                Height = 50
            };
            tc7.ForeFill.SolidColor =System.Windows.Media.Colors.White;
            tc7.Fill.TypeBrush = TypeBrush.SolidBrush;
            // Variant: white ForeFill over a solid coloured background Fill.
            tc7.Fill.SolidColor = System.Windows.Media.Color.FromArgb(255, 255, 51, 153);
            tc7.MakeBrush();
            textcontainerstyles.Add(tc7);
        }
            catch (Exception)
        {
        }
            finally
            {
                UndoManager.IsIniting = false;
            }
            return textcontainerstyles;
        }

        public static string GetCustomerString(string name)
        {
            // A missing CustomerInfo is created on demand so the lookup below never runs on null.
            if (MainPage.viewModel.CustomerInfo == null)
                MainPage.viewModel.CustomerInfo = new Customer();
            // The cast throws InvalidCastException if the stored value is not a string; null
            // becomes the empty string.
            string value = (string)MainPage.viewModel.CustomerInfo.GetValue(name);
            if (value == null)
                value = "";
               
               
            return value;

        }
        /// <summary>
        /// 计算对象的旋转角度
        /// </summary>
        /// <param name="soucePoint"></param>
        /// <param name="targetPoint"></param>
        /// <returns></returns>
        public static double ConvertPositionAngel(System.Windows.Point soucePoint, System.Windows.Point targetPoint)
        {
            double num1;
            // Angle in radians from source to target, in the range −π to π. Example: (0,0) to
            // (0,1) gives π/2, which with screen Y pointing down is straight down.
            num1 = Math.Atan2(targetPoint.Y - soucePoint.Y, targetPoint.X - soucePoint.X);
            return num1;
        }

        public static string GetJsonOBject<T>(this T obj)
        {
            // Serializes obj as its static type T to UTF-8 JSON and reads the stream back as a
            // string.
            DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(T));
            MemoryStream ms = new MemoryStream();
            serializer.WriteObject(ms, obj);
            ms.Position = 0;
            StreamReader str1 = new StreamReader(ms, Encoding.UTF8);
            return str1.ReadToEnd();
        }

        public static T GetOjectsFromJson<T>(this T Obj, Uri uri)
        {
            MemoryStream memStream = new MemoryStream();
            StreamResourceInfo stream = Application.GetResourceStream(uri);
            // Resource text is decoded as GB2312, CR-LF pairs removed, and the content wrapped in
            // brackets so a file of comma-separated objects parses as one JSON array; T must be a
            // collection type. The text is re-encoded as UTF-8 for the serializer, and Obj only
            // selects T.
            StreamReader str1 = new StreamReader(stream.Stream, new GB2312Encoding());
            string jsonstr = "[" + str1.ReadToEnd().Replace("\r\n", "") + "]";
            DataContractJsonSerializer deseralizer = new DataContractJsonSerializer(typeof(T));
            T ss;
            ss = (T)deseralizer.ReadObject(new MemoryStream(Encoding.UTF8.GetBytes(jsonstr)));
            return ss;
        }

        public static T GetOjectFromJson<T>(this T Obj, Uri uri)
        {
            // Same resource reading without the brackets, for files holding a single object; Obj
            // only selects T.
            StreamResourceInfo stream = Application.GetResourceStream(uri);
            StreamReader str1 = new StreamReader(stream.Stream,new GB2312Encoding());
            string jsonstr =  str1.ReadToEnd().Replace("\r\n", "");
            DataContractJsonSerializer deseralizer = new DataContractJsonSerializer(typeof(T));
            T ss;
            ss = (T)deseralizer.ReadObject(new MemoryStream(Encoding.UTF8.GetBytes(jsonstr)));
            return ss;
        }
        public static T GetOjectFromJson<T>(this T Obj, string jsonstring)
        {
            // Deserializes a JSON string as T; the instance argument only selects the type.
            DataContractJsonSerializer deseralizer = new DataContractJsonSerializer(typeof(T));
            return (T)deseralizer.ReadObject(new MemoryStream(Encoding.UTF8.GetBytes(jsonstring)));
        }

        /// <summary>
        /// 判断container是否在paper里面跑出或者为空
        /// </summary>
        /// <param name="paperwidth"></param>
        /// <param name="paperheight"></param>
        /// <param name="cb"></param>
        /// <returns></returns>
        public static bool IsCrossWithPaper(double paperwidth, double paperheight, ContainerBase cb)
        {
            // Collapsed or fully transparent containers never count as crossing.
            if (cb.IsVisible == Visibility.Collapsed || cb.Opacity == 0)
            {
                return false;
            }
            else
            {
                System.Windows.Point startpoing = new System.Windows.Point(0, 0);
                System.Windows.Point endpoint = new System.Windows.Point(paperwidth, paperheight);
                // getRect is offset by CanvasLeft and CanvasTop to put it in paper coordinates
                // before testing against (0,0)–(width,height).
                var br = cb.getRect();
                br.X = cb.CanvasLeft + br.X;
                br.Y = cb.CanvasTop + br.Y;
                return Helps.IsCross_Rect(startpoing, endpoint, br);
            }
        }
        /// <summary>
        /// 投影到xy平面
        /// </summary>
        /// <param name="X"></param>
        /// <param name="Y"></param>
        /// <param name="Z"></param>
        /// <returns></returns>
        public static System.Windows.Point Calculate(double X, double Y, double Z)
        {
            // Perspective projection with viewer distance 1000: coordinates are multiplied by 1000
            // / (1000 + Z). Example: Z = 250 gives 0.8, so X 100 becomes 80; negative Z enlarges.
            if (Z == 1000)
            {
                throw new ArgumentException("两点的z坐标相同，无法计算与 XY 平面的交点。");
            }
            double num = 1000 / (1000 + Z);
            double xZeroProvider = 0 + num * (X - 0);
            double yZeroProvider = 0 + num * (Y - 0);
            return new System.Windows.Point(xZeroProvider, yZeroProvider);
        }

        //获取围绕XY旋转后的点。
        private static System.Windows.Point PlaneRotate(double x, double y, double z,
         double angleY, double angleX)
        {
            // Rotates a point by angleX about the X axis, then by angleY about the Y axis, degrees
            // converted to radians, and projects it with Calculate. Example: (100,0,0) with angleY
            // 90 gives z −100, factor 1000/900, and X about 0.
            double uy = (angleY * Math.PI) / 180;
            double ux = (angleX * Math.PI) / 180;

            double _x1 = x;
            double _y1 = y * Math.Cos(ux) - z * Math.Sin(ux);
            double _z1 = y * Math.Sin(ux) + z * Math.Cos(ux);
            double x2 = _x1 * Math.Cos(uy) + _z1 * Math.Sin(uy);
            double y2 = _y1;
            double z2 = -_x1 * Math.Sin(uy) + _z1 * Math.Cos(uy);
            return Calculate(x2, y2, z2);
        }
        //获取二维旋转后的矩形区域。
        public static System.Windows.Rect TransformRect(System.Windows.Point centerPoint, System.Windows.Point[] initialVertices, double rotateX, double rotateY, double rotateA, double skewX, double skewY)
        {
            //首先获取三维旋转后的坐标。
            System.Windows.Point[] finalVerticesY = new System.Windows.Point[4];
            // Stages run in order (3D tilt, skew, planar rotation), each around centerPoint and
            // skipped when its angles are zero; initialVertices must hold exactly four points.
            if (rotateY != 0 || rotateX != 0)
            {
                for (int i = 0; i < initialVertices.Length; i++)
                {
                    System.Windows.Point p = initialVertices[i];
                    p.X -= centerPoint.X;
                    p.Y -= centerPoint.Y;
                    System.Windows.Point n = PlaneRotate(p.X, p.Y, 0, rotateY, rotateX);
                    p.X = n.X;
                    p.Y = n.Y;
                    p.X += centerPoint.X;
                    p.Y += centerPoint.Y;
                    finalVerticesY[i] = p;
                }
            }
            else
            {
                finalVerticesY = initialVertices;
            }
            //获取倾斜后的坐标
            System.Windows.Point[] finalVerticesXY = new System.Windows.Point[4];
            if (skewX != 0 || skewY != 0)
            {
                double realAngleX = Math.PI * skewX / 180.0;
                double realAngleY = Math.PI * skewY / 180.0;
                for (int i = 0; i < 4; i++)
                {
                    System.Windows.Point n1 = finalVerticesY[i];
                    double x1 = n1.X - centerPoint.X;
                    double y1 = n1.Y - centerPoint.Y;
                    // Skew adds y · tan(skewX) to x and x · tan(skewY) to y. Example: skewX 45
                    // moves a vertex at offset (0, 10) to (10, 10).
                    finalVerticesXY[i] = new System.Windows.Point(centerPoint.X + x1 + y1 * Math.Tan(realAngleX), centerPoint.Y + y1 + x1 * Math.Tan(realAngleY));
                }
            }
            else
            {
                finalVerticesXY = finalVerticesY;
            }

            //获取二维旋转后的坐标
            System.Windows.Point[] finalVertices = new System.Windows.Point[4];
            if (rotateA != 0)
            {
                for (int i = 0; i < 4; i++)
                {
                    System.Windows.Point p = finalVerticesXY[i];
                    double x1 = p.X - centerPoint.X;
                    double y1 = p.Y - centerPoint.Y;
                    double cos1 = Math.Cos(Math.PI * rotateA / 180);
                    double sin1 = Math.Sin(Math.PI * rotateA / 180);
                    // Rotation by rotateA degrees around centerPoint. Example: 90 maps offset (10,
                    // 0) to (0, 10).
                    finalVertices[i] = new System.Windows.Point(x1 * cos1 - y1 * sin1 + centerPoint.X, x1 * sin1 + y1 * cos1 + centerPoint.Y);
                }
            }
            else
            {
                finalVertices = finalVerticesXY;
            }
            //获取旋转后整个矩形区域的坐标。
            double minx = finalVertices[0].X;
            // Axis-aligned bounding box of the four transformed vertices.
            double miny = finalVertices[0].Y;
            double maxx = finalVertices[0].X;
            double maxy = finalVertices[0].Y;
            for (int i = 1; i < 4; ++i)
            {
                System.Windows.Point point = finalVertices[i];
                minx = Math.Min(minx, point.X);
                miny = Math.Min(miny, point.Y);
                maxx = Math.Max(maxx, point.X);
                maxy = Math.Max(maxy, point.Y);
            }
            return new Rect(new System.Windows.Point(minx, miny), new System.Windows.Point(maxx, maxy));
        }
        /// <summary>
        /// 判断范围rect2是否完全包含在rect1里，（包含边缘相等）如果是一个非法矩形则返回false
        /// </summary>
        /// <param name="startpoint"></param>
        /// <param name="endpoint"></param>
        /// <param name="container"></param>
        /// <returns></returns>
        public static bool IsInclude_Rect(System.Windows.Point startpoint, System.Windows.Point endpoint, Rect container)
        {
            // Intersects the start–end rectangle with container and compares the result to
            // container, so it is true when container lies wholly inside the start–end area, edges
            // included. Example: (0,0)–(100,100) and container (10,10,20,20) give true; no overlap
            // gives Rect.Empty, whose Left is infinite, so false.
            Rect childrect = new Rect(startpoint, endpoint);
            childrect.Intersect(container);
            return (childrect.Left == container.Left) && (childrect.Right == container.Right) && (childrect.Top == container.Top) && (childrect.Bottom == container.Bottom);
        }
        /// <summary>
        /// 判断范围rect2是否完全包含在rect1里，（包含边缘相等）如果是一个非法矩形则返回false
        /// </summary>
        /// <param name="container"></param>
        /// <param name="child"></param>
        /// <returns></returns>
        public static bool IsInclude_Rect(Rect container, Rect child)
        {
            // Same test: true when container lies wholly within child, edges included.
            child.Intersect(container);
            return (child.Left == container.Left) && (child.Right == container.Right) && (child.Top == container.Top) && (child.Bottom == container.Bottom);
        }
        /// <summary>
        /// 判断范围b是否与startpoint到endpoint的区域交叉（包含边缘相切）
        /// </summary>
        /// <param name="startpoint"></param>
        /// <param name="endpoint"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        public static bool IsCross_Rect(System.Windows.Point startpoint, System.Windows.Point endpoint, Rect b)
        {
            // Separating-axis test with strict comparisons, so touching edges count as crossing;
            // startpoint must be the top-left and endpoint the bottom-right corner.
            if (b.Right < startpoint.X || b.Bottom < startpoint.Y || b.Top > endpoint.Y || b.Left > endpoint.X)
            {
                return false;
            }

            return true;
        }
        /// <summary>
        /// 获取剪切掉透明部分的图片
        /// </summary>
        /// <param name="img"></param>
        /// <returns></returns>
        public static WriteableBitmap GetImageTrimFromFileInfo(BitmapImage img)
        {
            System.Windows.Point poi = new System.Windows.Point();

            // The trim offset is discarded.
            return TrimImage(img, ref poi);
        }
        /// <summary>
        /// Finds the bounding box of pixels whose ARGB value is nonzero and copies that region into
        /// a new bitmap, reporting its top-left through startpoint. A fully transparent image has
        /// no such pixel, First throws, and null is returned.
        /// </summary>
        public static WriteableBitmap TrimImage(BitmapSource img, ref System.Windows.Point startpoint)
        {
            try
            {
                Rect original = new Rect();
                var size = new System.Windows.Size(img.PixelWidth, img.PixelHeight);
                WriteableBitmap imgpng;
                if (img is WriteableBitmap)
                    imgpng = img as WriteableBitmap;
                else
                    imgpng = new WriteableBitmap((int)size.Width, (int)size.Height);
                var image = new System.Windows.Controls.Image();
                image.Source = img;
                // When img is already a WriteableBitmap it is rendered onto itself; otherwise onto
                // a new bitmap of its size.
                imgpng.Render(image, null);
                imgpng.Invalidate();
                List<int> pixels = imgpng.Pixels.ToList();
                // Searching for the first nonzero value finds that pixel's own index, since every
                // earlier value is zero; the last nonzero is found the same way from the end. Row
                // = index / PixelWidth. Example: width 10 and first index 23 give top row 2.
                var topsearch = imgpng.Pixels.Where(p => p != 0).First();
                var top = pixels.IndexOf(topsearch);
                var bottomsearch = imgpng.Pixels.Where(p => p != 0).Last();
                var bottom = pixels.LastIndexOf(bottomsearch);
                original.Y = top / imgpng.PixelWidth;
                original.Height = (bottom / imgpng.PixelWidth) - original.Y;
                var tran1 = new RotateTransform();
                var tran = new TranslateTransform();
                // Rotating 90° about the origin and shifting right by the height maps (x, y) to
                // (height − y, x), so source columns become rows and the same row search yields
                // left and right.
                tran.X = size.Height;
                tran1.Angle = 90;
                var trang = new TransformGroup();
                trang.Children.Add(tran1);
                trang.Children.Add(tran);
                image = new System.Windows.Controls.Image();
                image.RenderTransformOrigin = new System.Windows.Point(0, 0);
                imgpng = null;
                imgpng = new WriteableBitmap((int)size.Height, (int)size.Width);
                image.Source = img;
                imgpng.Render(image, trang);
                imgpng.Invalidate();
                List<int> pixels1 = imgpng.Pixels.ToList();
                var left1 = imgpng.Pixels.Where(p => p != 0).First();
                var left = pixels1.IndexOf(left1);
                var right1 = imgpng.Pixels.Where(p => p != 0).Last();
                var right = pixels1.LastIndexOf(right1);
                original.X = left / imgpng.PixelWidth;
                original.Width = (right / imgpng.PixelWidth) - original.X;
                imgpng = null;
                // Renders the source shifted by the negative offset into a bitmap of the trimmed
                // size.
                imgpng = new WriteableBitmap((int)original.Width, (int)original.Height);
                var tran2 = new TranslateTransform();
                tran2.X = -original.X;
                tran2.Y = -original.Y;
                image = new System.Windows.Controls.Image();
                image.Source = img;
                imgpng.Render(image, tran2);
                imgpng.Invalidate();
                startpoint.X = original.X;
                startpoint.Y = original.Y;
                image = null;
                return imgpng;
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// Allows only Path elements and panels that contain them, checked recursively; the first
        /// other element throws with its type name.
        /// </summary>
        public static bool validation(System.Windows.Controls.Panel p)
        {
            foreach (UIElement ui in p.Children)
            {
                if (!(ui is System.Windows.Shapes.Path))
                {
                    if (ui is System.Windows.Controls.Panel)
                    {
                        if (!validation(ui as System.Windows.Controls.Panel))
                        {
                            throw new Exception("矢量代码根目录不是panel");
                        }
                    }
                    else
                    {
                        throw new Exception("矢量代码中包含非法" + ui.GetType() + "标签");
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// 字符串转unicode小辑
        /// //bytes[0] 是低位  bytes[1] 是高位
        /// 16进位数值 + 0xffff0000,
        /// 表示成 16 进位时(x)必须大写,(u)必须小写
        /// </summary>
        public static string StringToUnicode(string s)
        {
            // Writes each UTF-16 code unit as '//u' plus high byte then low byte in two-digit hex.
            // Example: 'A' has bytes 41 00 and gives '//u0041'. A character outside the BMP
            // produces two entries, one per surrogate.
            char[] charbuffers = s.ToCharArray();
            byte[] buffer;
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < charbuffers.Length; i++)
            {

                buffer = Encoding.Unicode.GetBytes(charbuffers[i].ToString());
                sb.Append(String.Format("//u{0:X2}{1:X2}", buffer[1], buffer[0]));

            }
            return sb.ToString();
        }
        /// <summary>
        /// Acts like a using block for an object of unknown type: action runs, then resource is
        /// disposed in finally only if it implements IDisposable.
        /// </summary>
        public static void DynamicUsing(object resource, Action action)
        {
            try
            {
                action();
            }
            finally
            {

                var disposable = resource as IDisposable;
                if (disposable != null)
                    disposable.Dispose();
            }
        }
        /// <summary>
        /// 快速count
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public static int Count(this IEnumerable source)
        {
            // null counts as 0; an ICollection answers directly; any other sequence is enumerated
            // once, and its enumerator is disposed through DynamicUsing when it is disposable.
            if (source == null) return 0;

            var collection = source as ICollection;
            int count = 0;
            if (collection != null)
            {
                return collection.Count;
            }
            var enumerator = source.GetEnumerator();
            DynamicUsing(enumerator, () =>
                {
                    while (enumerator.MoveNext())
                    {
                        count++;
                    }
                });
           
            return count;
        }
        /// <summary>
        /// 查询父类
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="control"></param>
        /// <returns></returns>
        public static T FindParent<T>(UIElement control) where T : UIElement
        {
            // Walks up the visual tree starting at the parent, so control itself is never
            // returned; null when no ancestor of type T exists or an exception occurs.
            if (null == control) { return default(T); }
            try
            {
                UIElement parent = VisualTreeHelper.GetParent(control) as UIElement;
                if (null != parent)
                {
                    if (parent is T)
                        return parent as T;
                    else
                        return FindParent<T>(parent);
                }
                else
                    return default(T);
            }
            catch
            {
                return default(T);
            }
        }

        /// <summary>
        /// 将mold转换到memorystream
        /// </summary>
        /// <param name="Mold"></param>
        /// <returns></returns>
        public static Stream ConvertPapersToStream(Mold Mold)
        {

            DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(Mold));
            MemoryStream ms = new MemoryStream();
            serializer.WriteObject(ms, Mold);
            // The stream is left positioned at its end; set Position to 0 before reading it.
            return ms;
        }

        /// <summary>
        /// 让子元素正好包着父元素（重叠出来一部分）
        /// </summary>
        /// <param name="childSize"></param>
        /// <param name="parentSize"></param>
        /// <returns></returns>
        public static System.Windows.Size FitTosize(System.Windows.Size childSize, System.Windows.Size parentSize)
        {
            // Forwards to GeneralInterFace.Helps.FitTosize.
            return global::GeneralInterFace.Helps.FitTosize(childSize, parentSize);
        }
        /// <summary>
        /// 让子元素正好适应父元素大小（子元素可能超，也可能不到父元素的边）
        /// </summary>
        /// <param name="childSize"></param>
        /// <param name="parentSize"></param>
        /// <returns></returns>
        public static System.Windows.Size FitToContainChildSize(System.Windows.Size childSize, System.Windows.Size parentSize)
        {
            System.Windows.Size newchildSize = FitTosize(childSize, parentSize);
            // Divides the parent size by the child's scale factor to express it in the child's
            // unscaled units. Example: if FitTosize turned a 200-wide child into 100, scale is 0.5
            // and a 50 × 50 parent becomes 100 × 100.
            double scale = newchildSize.Width / childSize.Width;
            parentSize.Width = parentSize.Width / scale;
            parentSize.Height = parentSize.Height / scale;
            return parentSize;
        }
        /// <summary>
        /// 判断是否为图片格式
        /// </summary>
        /// <param name="extension"></param>
        /// <returns></returns>
        public static bool IsImage(this string extension)
        {
            // Case-insensitive; expects the leading dot, as FileInfo.Extension returns it.
            extension = extension.ToLower();
              if(extension == ".jpg" || extension == ".jpeg" || extension == ".tiff" || extension == ".tif" || extension == ".bmp" || extension == ".png" || extension == ".webp" ||extension==".cr2" || extension==".raw")
            {
                return true;
            }
            return false;
        }
        public static bool IsMedia(string extension)
        {
            extension = extension.ToLower();
            // Also covers .wmv and .mp3, which IsMovie leaves out; .gif counts as media here.
            if (extension == ".mp4" || extension == ".flv" || extension == ".avi" || extension == ".mov" || extension == ".mpeg" || extension == ".rm" || extension == ".mkv" || extension == ".ts"  ||extension == ".wmv"  || extension == ".asf" || extension == ".gif" || extension == ".mp3")
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// 不包含图片
        /// </summary>
        /// <param name="extension"></param>
        /// <returns></returns>
        public static bool IsMovie(string extension)
        {
            // Same list as IsMedia minus .wmv and .mp3; .gif still counts.
            extension = extension.ToLower();
            if (extension == ".mp4" || extension == ".flv" || extension == ".avi" || extension == ".mov" || extension == ".mpeg" || extension == ".rm" || extension == ".mkv" || extension == ".ts" || extension == ".gif"||extension==".asf")
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// 判断是否含asc256，这个用来控制比较老的一些cd模版使用如果有asc256就不能进行编辑了
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static bool IsStringContainASC256(string text)
        {
            string str = text;
            foreach (char s in str)
            {
                // Any control character below 32 except line feed and carriage return counts, tab
                // included. Example: 'a\tb' returns true.
                if (s < 32 && s != '\n' && s != '\r')
                {
                    return true;
                }
            }
            return false;
        }

        private static string changeor(string input)
        {

            char[] line3 = input.ToCharArray();
            // openmarks and closemarks are aligned by index and must stay the same length; each
            // mark is swapped for its partner. Example: '(a)' becomes ')a('.
            string openmarks = "〔《「『〖【（［｛({[“<→/‘";
            string closemarks = "〕》」』〗】）］｝)}]”>←＼’";
            for (int i = 0; i < line3.Length; i++)
            {
                if (openmarks.Contains(line3[i]))
                {
                    line3[i] = closemarks[openmarks.IndexOf(line3[i])];
                    continue;
                }
                if (closemarks.Contains(line3[i]))
                {
                    line3[i] = openmarks[closemarks.IndexOf(line3[i])];
                    continue;
                }
            }
            return new string(line3);
        }
        /// <summary>
        /// 为textoptation ，文本竖排另外提供使用现成
        /// textOrientation(V_LEFT:"1",V_RIGNT:"2");
        /// </summary>
        /// <param name="text"></param>
        /// <param name="TextOrientation"></param>
        /// <returns></returns>
        public static string ResetText(string text, TextAlignment TextOrientation)
        {

            // Center returns text unchanged. Left and Right transpose lines into columns after
            // ToSBC; Justify mirrors each line after swapping bracket directions with changeor.
            string turntext = "";
            if (TextOrientation == TextAlignment.Center)
            {
                return text;
            }
            else if (TextOrientation != TextAlignment.Justify)
            {
                // Newlines are swapped for a marker character first because ToSBC would shift
                // '\n', which is below 127, along with other ASCII characters; the marker then
                // serves as the line separator.
                turntext = ToSBC(text.Replace("\n", "鬞"));
            }
            else
            {
                turntext = changeor(text.Replace("\n", "鬞"));
            }
            string[] line2 = turntext.Split(new char[] { '鬞' });
            int maxlengthofline = 0;
            int textrow = line2.Count();
            foreach (string s in line2)
            {
                maxlengthofline = Math.Max(s.Count(), maxlengthofline);
            }
            // Rows are padded to the longest line with the sentinel '㟗' (14295), the same
            // character ToSBC substitutes for spaces.
            char[,] finaretext = new char[textrow, maxlengthofline];
            string line2copy;
            for (int i = 0; i < textrow; i++)
            {
                line2copy = line2[i];
                char[] line2char = line2copy.ToCharArray();

                for (int j = 0; j < maxlengthofline; j++)
                {
                    if (j < (line2char.Count()))
                        finaretext[i, j] = line2char[j];
                    else
                        finaretext[i, j] = '㟗';
                }

            }
            System.Text.StringBuilder result = new System.Text.StringBuilder();
            if (TextOrientation != TextAlignment.Justify)
            {
                // Each output line is one column of the grid: Right reads rows top to bottom, Left
                // bottom to top. Example: lines 'ab' and 'c' give 'ac' then 'b' plus a pad for
                // Right, and 'ca' then a pad plus 'b' for Left.
                for (int j = 0; j < maxlengthofline; j++)
                {
                    if (j != 0)
                    {
                        result.Append("\n");
                    }
                    if (TextOrientation == TextAlignment.Left)
                    {
                        for (int i = textrow - 1; i >= 0; i--)
                        {
                            result.Append(reWriteTextBlock(finaretext[i, j]));
                        }
                    }
                    else if (TextOrientation == TextAlignment.Right)
                    {
                        for (int i = 0; i < textrow; i++)
                        {
                            result.Append(reWriteTextBlock(finaretext[i, j]));
                        }
                    }

                }
            }
            else
            {
                // Justify writes each row reversed, with padding turned into a full-width space:
                // rows 'ab' and 'c' give 'ba', then a space followed by 'c'.
                for (int i = 0; i < textrow; i++)
                {
                    for (int j = maxlengthofline - 1; j >= 0; j--)
                    {
                        if (finaretext[i, j] == 14295)
                        {

                            result.Append("　");
                        }
                        else
                        {

                            result.Append(finaretext[i, j].ToString());
                        }
                    }
                    if (i != textrow - 1)
                    {
                        result.Append("\n");
                    }
                }

            }
            return result.ToString();
        }
        /// <summary>
        /// 竖排文本处理
        /// </summary>
        /// <param name="t"></param>
        /// <returns></returns>
        private static string reWriteTextBlock(char t)
        {
            // Only the sentinel and the listed code points are altered, to a full-width space, '|'
            // or '—'; every other branch returns the character unchanged.
            if (t < 200 || t == 5167 || t == 5169 || ((t > 8528 && t < 8555) || (t > 9583 && t < 9588) || (t > 9310 && t < 9350) || (t > 9370 && t < 9470)))
            {
                //英文和数字 和罗马数字和圈双圈 数字旋转
                return t.ToString();
            }
            else if (t == 14295)
            {
                return "　";
            }
            else if (t == 8212 || t == 65374 || t == 65293 || t == 65343)
            {
                return "|";
            }
            else if (t == 65372)
            {
                return "—";
            }

            else if (t == 165)
            {
                return t.ToString();
            }
            else if (t < 12000)
            {
                return t.ToString();
            }
            else
            {
                return t.ToString();
            }
        }
        /// <summary>
        /// 半角转换为全角，括号等符号转换为竖排形式
        /// </summary>
        /// <param name="input"></param>
        ///<returns></returns>
        private static string ToSBC(string input)
        {
            char[] c = input.ToCharArray();
            for (int i = 0; i < c.Length; i++)
            {
                // Code points 32, 127 and 12288 become the padding sentinel, so ResetText spaces
                // columns with the same full-width space it uses for padding.
                if (c[i] == 32 || c[i] == 127 || c[i] == 12288)
                {
                    c[i] = (char)14295;// '㟗';
                }
                else if (c[i] == 12298)
                {
                    c[i] = (char)65085;
                }
                else if (c[i] == 12299)
                {
                    c[i] = (char)65086;
                }
                else if (c[i] == 12310)
                {
                    c[i] = (char)65047;
                }
                else if (c[i] == 12311)
                {
                    c[i] = (char)65048;
                }
                else if (c[i] == 65339 || c[i] == 12308)
                {
                    c[i] = (char)65081;
                }
                else if (c[i] == 65341 || c[i] == 12309)
                {
                    c[i] = (char)65082;
                }
                else if (c[i] == 65115 || c[i] == 65371 || c[i] == '{')
                {
                    c[i] = (char)65079;
                }
                else if (c[i] == 65116 || c[i] == 65373 || c[i] == '}')
                {
                    c[i] = (char)65080;
                }
                else if (c[i] == 65288 || c[i] == '(' || c[i] == '[')
                {
                    c[i] = (char)65077;
                }
                else if (c[i] == 65289 || c[i] == ')' || c[i] == ']')
                {
                    c[i] = (char)65078;
                }
                else if (c[i] == 12304)
                {
                    c[i] = (char)65083;
                }
                else if (c[i] == 12305)
                {
                    c[i] = (char)65084;
                }
                else if (c[i] == 8230)
                {
                    c[i] = (char)65049;
                }
                else if (c[i] == 8212)
                {
                    c[i] = (char)65073;
                }
                else if (c[i] == 12302)
                {
                    c[i] = (char)65091;
                }
                else if (c[i] == 12303)
                {
                    c[i] = (char)65092;
                }
                else if (c[i] == 12300)
                {
                    c[i] = (char)65089;
                }
                else if (c[i] == 12301)
                {
                    c[i] = (char)65090;
                }
                else if (c[i] == '<')
                {
                    c[i] = (char)5169;
                }
                else if (c[i] == '>')
                {
                    c[i] = (char)5167;
                }
                else if (c[i] < 127)
                {
                    // Remaining characters below 127 are shifted by 65248; e.g. 'A' (65) becomes
                    // 65313. The explicit cases above are tested first, so '(', '[', '{', '}', '<'
                    // and '>' take their own mappings instead.
                    c[i] = (char)(c[i] + 65248);
                }

            }
            return new string(c);
        }
        public static void getSystemDLL(string dllName="")
        {
            // Ensures <MyDocuments>\CALTEVO exists, queues a ResourceDownloader for each of six
            // runtime DLLs missing there, plus dllName whenever one is given, then shows a
            // MultiLoading progress view and starts every downloader. Nothing happens when all six
            // files exist and dllName is empty.
            string turnpath = string.Format(CultureInfo.InvariantCulture, "{0}{1}CALTEVO", System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), System.IO.Path.DirectorySeparatorChar);
            if (!Directory.Exists(turnpath))
                Directory.CreateDirectory(turnpath);
            List<IDownLoader> loaderarray = new List<IDownLoader>();
            //mfc110u需要下载
            //vcredist_x86 需要重装
            string mfc110u_path = turnpath + "\\mfc110u.dll";string mfc110ud_path = turnpath + "\\mfc110ud.dll";
            string msvcp110_path = turnpath + "\\msvcp110.dll"; string msvcp110d_path = turnpath + "\\msvcp110d.dll";
            string msvcr110_path = turnpath + "\\msvcr110.dll"; string msvcr110d_path = turnpath + "\\msvcr110d.dll";
            if(!System.IO.File.Exists(mfc110u_path))
            {
                ResourceDownloader rd1 = new ResourceDownloader("mfc110u.dll", "Dll", "新版配置文件1", false);
                loaderarray.Add(rd1);

            }
            if (!System.IO.File.Exists(mfc110ud_path))
            {
                ResourceDownloader rd1d = new ResourceDownloader("mfc110ud.dll", "Dll", "新版配置文件1", false);
                loaderarray.Add(rd1d);

            }
            if (!System.IO.File.Exists(msvcp110_path))
            {
                ResourceDownloader rd2 = new ResourceDownloader("msvcp110.dll", "Dll", "新版配置文件2", false);
                loaderarray.Add(rd2);
            }
            if (!System.IO.File.Exists(msvcp110d_path))
            {
                ResourceDownloader rd2d = new ResourceDownloader("msvcp110d.dll", "Dll", "新版配置文件2", false);
                loaderarray.Add(rd2d);
            }
            if (!System.IO.File.Exists(msvcr110_path))
            {
                ResourceDownloader rd3 = new ResourceDownloader("msvcr110.dll", "Dll", "新版配置文件3", false);
                loaderarray.Add(rd3);
            }
            if (!System.IO.File.Exists(msvcr110d_path))
            {
                ResourceDownloader rd3d = new ResourceDownloader("msvcr110d.dll", "Dll", "新版配置文件3", false);
                loaderarray.Add(rd3d);
            }
            // dllName is queued without checking whether it already exists.
            if(dllName!="")
            {
                ResourceDownloader rd4 = new ResourceDownloader(dllName, "Dll", "修复缺失文件", false);
                loaderarray.Add(rd4);
            }
            if (loaderarray.Count > 0)
            {
                // The progress view is shown before the downloads are started.
                Loader.ShowLoading(new MultiLoading(loaderarray));
                foreach (var la in loaderarray)
                {
                    la.Start(true);
                }
            }
            else
            {
                loaderarray = null;
            }
        }
    }
}
