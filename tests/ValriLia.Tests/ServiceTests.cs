/*
 * Drives the program's service clients against a LocalServer started for each test instance in its
 * own temporary folder. The constructor points Application.Current.Host.Source at the server's
 * ClientBin path and WebRequest.DefaultWebProxy at its base address, so requests made the way the
 * program makes them arrive there. Every asynchronous answer is brought in by WaitFor, which runs
 * the main dispatcher until a condition holds or half a minute passes. Register and SignIn create
 * a fresh user and log it in for the tests that need one, through the WebContext the constructor
 * builds. Dispose drains outstanding answers first, then restores the saved source, proxy and web
 * context, stops the server and removes its folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.Automation;
using System.ServiceModel.DomainServices.Client;
using System.ServiceModel.DomainServices.Client.ApplicationServices;
using System.Threading;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Threading;
using ValriLia.ExceptionServiceReference;
using ValriLia.LoginUI;
using ValriLia.OrderServiceReference;
using ValriLia.Server;
using ValriLia.ServiceReference6;
using ValriLia.Views;
using ValriLia.Web;
using ValriLia.Web.Models;
using ValriLia.Web.QuarafenException;
using ValriLia.Web.Services;
using Xunit;

namespace ValriLia.Tests
{
    /// <summary>
    /// The site's services as the program calls them (its domain contexts, its WCF clients made through WcfFactory, its
    /// sign-in form), answered by the local server that stands in for the site: Host.Source names it, and the fixed
    /// hosts reach it through the proxy setting, as the host program sets them.
    /// </summary>
    public class ServiceTests : IDisposable
    {
        /// <summary>
        /// xUnit builds one instance per test, and each instance gets a fresh Guid folder, so every
        /// test has its own server and data.
        /// </summary>
        readonly LocalServer server = LocalServer.Start(Path.Combine(Path.GetTempPath(), "ValriLia.Tests.Services", Guid.NewGuid().ToString("N")));
        /// <summary>
        /// Saved so that Dispose can put back the host source that the constructor replaces.
        /// </summary>
        readonly Uri source;
        /// <summary>
        /// Saved so that Dispose can put back the proxy that the constructor replaces.
        /// </summary>
        readonly IWebProxy proxy;
        /// <summary>
        /// This is the web context that was current before this test, or null when none existed.
        /// Dispose starts it again in place of the one this test makes.
        /// </summary>
        readonly WebContextBase webContext;

        public ServiceTests()
        {
            // This call runs before Application.Current and the proxy are read below.
            TestProgram.Ready();
            proxy = WebRequest.DefaultWebProxy;
            source = Application.Current.Host.Source;
            // The address is built relative to BaseUri, so the address that Host.Source names is
            // on this server.
            Application.Current.Host.Source = new Uri(server.BaseUri, "ClientBin/ValriLia.xap");
            WebRequest.DefaultWebProxy = new WebProxy(server.BaseUri);
            // WebContextBase.Current throws InvalidOperationException while no context exists. In
            // that case webContext stays null and Dispose restores nothing.
            try { webContext = WebContextBase.Current; } catch (InvalidOperationException) { }
            // As App's Startup makes it.
            new WebContext { Authentication = new FormsAuthentication() };
        }

        public void Dispose()
        {
            // The answers still on their way come back from this server before it stops.
            ValriLia.Host.Program.RunUntilIdle(quiet: 0.2, limit: 15);
            // The source and proxy are restored only after the drain above, so late answers still
            // go to this test's server.
            Application.Current.Host.Source = source;
            WebRequest.DefaultWebProxy = proxy;
            // The context saved in the constructor is started again through IApplicationService,
            // in place of the one built for this test.
            if (webContext != null) ((IApplicationService)webContext).StartService(null);
            // Stop runs before the folder is deleted. An IOException from a file still in use
            // leaves the folder behind instead of failing the test.
            server.Stop();
            try { Directory.Delete(server.DataFolder, true); } catch (IOException) { }
        }

        /// <summary>Runs the dispatcher until done holds (an answer has come back, on the dispatcher or on a pool thread), at most half a minute.</summary>
        static void WaitFor(Func<bool> done)
        {
            // The stopwatch caps the whole wait at 30 seconds, however many passes it takes.
            var watch = Stopwatch.StartNew();
            while (!done() && watch.Elapsed < TimeSpan.FromSeconds(30))
            {
                // Each pass drains the dispatcher so that completions posted to it run. It then
                // sleeps 20 ms, which gives answers arriving on pool threads time to land.
                Dispatcher.Main.RunUntilIdle();
                Thread.Sleep(20);
            }
            // One more drain lets callbacks queued after done became true run before the caller
            // reads results. The assert then turns a timeout into a test failure rather than a
            // hang.
            Dispatcher.Main.RunUntilIdle();
            Assert.True(done());
        }

        static void Register(string userName, string password)
        {
            var registration = new UserRegistrationContext();
            // Every field is filled from the user name or fixed text, so a call needs only a user
            // name not used before on this server.
            var created = registration.CreateUser(new RegistrationData { UserName = userName, Email = userName + "@example.com", FriendlyName = userName, Question = "q", Answer = "a" }, password);
            WaitFor(() => created.IsComplete);
            Assert.Null(created.Error);
            // Both checks are made because the outcome is carried in Value: a call can finish
            // without an Error and still not be Success.
            Assert.Equal(CreateUserStatus.Success, created.Value);
        }

        static void SignIn(string userName)
        {
            // Register and Login share the same password, so every user that SignIn makes can log
            // in.
            Register(userName, "secret1");
            // WebContext.Current here is the one the constructor made, with FormsAuthentication.
            var login = WebContext.Current.Authentication.Login(userName, "secret1");
            WaitFor(() => login.IsComplete);
            Assert.True(login.LoginSuccess);
        }

        [Fact]
        public void RegisteredUserSignsInThroughTheLoginFormAfterAWrongPasswordIsRefused()
        {
            Register("ling", "secret1");
            object answered = null;
            // The prompter opens the login window. The callback records the state it is handed
            // back, which must be the "export" given here.
            new LoginRegistrationWindowPrompter().RequestAuthentication(state => answered = state, "export");
            // The window just opened is the last one in OpenWindows.
            var window = Assert.IsType<LoginRegistrationWindow>(ChildWindow.OpenWindows.Last());
            var form = window.loginForm;
            // LoginInfo holds the current login operation and the validation errors that the form
            // shows.
            var info = (LoginInfo)form.DataContext;
            ((TextBox)form.loginForm.Fields["UserName"].Content).Text = "ling";
            var password = (PasswordBox)form.loginForm.Fields["Password"].Content;

            // A wrong password comes first. Its refusal must show as one validation error naming
            // both fields, with the window still open and no one signed in.
            password.Password = "wrong1";
            TestProgram.Click(form.loginButton);
            WaitFor(() => info.CurrentLoginOperation.IsComplete);
            Assert.Equal(new[] { "UserName", "Password" }, Assert.Single(info.ValidationErrors).MemberNames);
            Assert.True(window.IsOpen);
            Assert.False(WebContext.Current.User.IsAuthenticated);

            // The same form and window are used again. The right password must close the window
            // and call back with the state given at the start.
            password.Password = "secret1";
            TestProgram.Click(form.loginButton);
            WaitFor(() => !window.IsOpen);
            Assert.Equal("export", answered);
            Assert.True(WebContext.Current.User.IsAuthenticated);
            Assert.Equal("ling", WebContext.Current.User.Name);
        }

        [Fact]
        public void ResourceSubmittedThroughTheResourceContextLoadsBackAsTheUsersOwn()
        {
            SignIn("fang");
            var context = new ResourceDomainContext();
            var resource = new ResourceData
            {
                ID = Guid.NewGuid().ToString(), Title = "我上传的资源", KeyWords = "", Description = "", UserName = "fang", IsLocal = false,
                DataType = (int)ResourceTypeEnum.Image, SharedStatus = (int)SharedStatusEnum.Private, Width = 40, Height = 30, CreatTime = DateTime.Now,
                ResourceObject = new ResourceObject { Datas = new byte[] { 1, 2, 3 }, ICO = new byte[] { 4, 5 } },
            };
            // The new entity is submitted through the same domain context that holds it.
            context.ResourceDatas.Add(resource);
            var submit = context.SubmitChanges();
            WaitFor(() => submit.IsComplete);
            Assert.Null(submit.Error);
            // HasChanges being false after a submit with no error shows the change set was
            // accepted.
            Assert.False(context.HasChanges);

            // A second context ensures the load reads from the server and not from the first
            // context's entities.
            var mine = new ResourceDomainContext();
            // Empty search text and AllResource leave the signed-in user as the only filter, so a
            // fresh user must get exactly this one resource back.
            var load = mine.Load(mine.GetMyResourceDatasQuery("", ResourceTypeEnum.AllResource));
            WaitFor(() => load.IsComplete);
            Assert.Null(load.Error);
            var loaded = Assert.Single(load.Entities);
            Assert.Equal(new[] { resource.ID, "我上传的资源", "fang" }, new[] { loaded.ID, loaded.Title, loaded.UserName });
            // Width and Height come back as the 40 and 30 that were set, compared as doubles.
            Assert.Equal(new[] { 40.0, 30.0 }, new[] { loaded.Width, loaded.Height });
        }

        static string CheckOrder()
        {
            // The client is built by WcfFactory as the program builds it, and closed with
            // SafeClose once the answer has arrived.
            var client = WcfFactory<CheckOrderServiceClient, ICheckOrderService>.CreateServiceClient();
            CheckOrderCompletedEventArgs answer = null;
            client.CheckOrderCompleted += (s, e) => answer = e;
            client.CheckOrderAsync("", Guid.NewGuid());
            // Completion arrives through the event, so the wait is for the captured event args.
            WaitFor(() => answer != null);
            WcfFactory<CheckOrderServiceClient, ICheckOrderService>.SafeClose(client);
            Assert.Null(answer.Error);
            // Result is the server's text answer, which callers search for marker strings.
            return answer.Result;
        }

        [Fact]
        public void ExportCheckAnswersUnpaidUntilTheSignedInUserIsMarkedPaid()
        {
            SignIn("mei");
            // Before SetPaid, the answer for a newly signed-in user contains "过期".
            Assert.Contains("过期", CheckOrder());

            // SetPaid changes the server's record for the user directly, between the two checks.
            server.SetPaid("mei", true);
            string paid = CheckOrder();
            Assert.Contains("成功", paid);
            // The +3 skips the three characters of the "单号:" label, so something must follow that
            // label in the answer.
            Assert.NotEmpty(paid.Substring(paid.IndexOf("单号:") + 3));
        }

        [Fact]
        public void ErrorReportedThroughUploadFaultMessageIsStoredByTheExceptionService()
        {
            string guid = Guid.NewGuid().ToString();
            // The report goes through App.UploadFaultMessage, the same route the program uses. The
            // new Guid marks this report among any others in the folder.
            App.UploadFaultMessage(new FaultMessage { ExceptionType = "System.Exception", Message = "导出失败", GuidName = guid, IsBroken = "0", Version = "8.9" });

            // The report is written while it is read, and other reports may come beside it: wait for the whole one.
            string folder = Path.Combine(server.DataFolder, "exceptions");
            string stored = null;
            // A file is accepted only once it holds this guid and ends with '>'. A half-written
            // file, or one that Stored could not read, is simply tried again on the next pass.
            WaitFor(() => Directory.Exists(folder) && (stored = Directory.GetFiles(folder).Select(Stored).FirstOrDefault(text => text.Contains(guid) && text.TrimEnd().EndsWith(">"))) != null);
            Assert.Contains("导出失败", stored);
        }

        static string Stored(string file)
        {
            // A file still being written can throw IOException. Returning empty text makes that
            // pass fail the match, so WaitFor tries again.
            try { return File.ReadAllText(file); } catch (IOException) { return ""; }
        }

        [Fact]
        public void FileUploadedToTheFixedUploadHostIsFoundThereAndNoOtherIs()
        {
            var client = WcfFactory<UploadOssServiceClient, IUploadOssService>.CreateServiceClient();
            ValriLia.ServiceReference6.UploadFileCompletedEventArgs uploaded = null;
            client.UploadFileCompleted += (s, e) => uploaded = e;
            // The upload and both later checks share one client, which is closed only after the
            // last check.
            client.UploadFileAsync(new byte[] { 7, 8, 9 }, "mobile/design.json");
            WaitFor(() => uploaded != null);
            Assert.Null(uploaded.Error);
            Assert.True(uploaded.Result);

            Assert.True(IsFileUploaded(client, "mobile/design.json"));
            // A name never uploaded must answer false, so the check is by name and not just for
            // the presence of any file.
            Assert.False(IsFileUploaded(client, "mobile/other.json"));
            WcfFactory<UploadOssServiceClient, IUploadOssService>.SafeClose(client);
        }

        static bool IsFileUploaded(UploadOssServiceClient client, string name)
        {
            IsFileUploadedCompletedEventArgs answer = null;
            // The handler is kept in a variable so it can be removed afterwards. This stops
            // handlers piling up on the shared client across calls.
            EventHandler<IsFileUploadedCompletedEventArgs> handler = (s, e) => answer = e;
            client.IsFileUploadedCompleted += handler;
            client.IsFileUploadedAsync(name);
            WaitFor(() => answer != null);
            client.IsFileUploadedCompleted -= handler;
            Assert.Null(answer.Error);
            return answer.Result;
        }

        [Fact]
        public void CommandLineRunThroughTheShellMakesTheFolderAndCopiesTheFile()
        {
            // Everything stays under the server's data folder, which Dispose deletes.
            string folder = Path.Combine(server.DataFolder, "mett"), copied = Path.Combine(folder, "a", "b.png");
            Directory.CreateDirectory(folder);
            File.WriteAllBytes(Path.Combine(folder, "a.png"), new byte[] { 1, 2, 3 });

            // A cmd line as the editors write them: md, then copy, joined by &&.
            Quarafen.ImageEditor.Helps.ExcuteCommand(string.Format("/c {0}", string.Format(@"md {0}\a&&copy {0}\a.png {0}\a\b.png", folder)));
            // The test waits for the copy's full three bytes, because the command finishes
            // separately from the test and may still be writing.
            WaitFor(() => File.Exists(copied) && new FileInfo(copied).Length == 3);
        }

        /// <summary>
        /// The start (MainPage_Loaded) registers the opening of .tbf files through WScript.Shell; where that registration
        /// is found, a later start leaves it as it is.
        /// </summary>
        [Fact]
        public void TbfOpeningRegisteredThroughTheShellIsKeptByALaterRegistration()
        {
            // file is the class key that .tbf points to, and command is that class's open command.
            const string file = "HKEY_CURRENT_USER\\SOFTWARE\\Classes\\图旺旺.file\\", command = file + "shell\\open\\command\\";
            using (dynamic shell = AutomationFactory.CreateObject("WScript.Shell"))
            {
                // Any earlier registration is cleared first, so regopentbf takes the path where
                // none is found. Deleting a key that is missing throws COMException, which is
                // ignored.
                foreach (string key in new[] { "HKCU\\SOFTWARE\\Classes\\.tbf\\", file, file + "DefaultIcon\\", file + "shell\\open\\", command })
                    try { shell.RegDelete(key); } catch (COMException) { }

                Helps.regopentbf();
                // The keys are written under the per-user Classes key but read through
                // HKEY_CLASSES_ROOT, which merges the per-user classes.
                Assert.Equal("图旺旺.file", (string)shell.RegRead("HKEY_CLASSES_ROOT\\.tbf\\"));
                Assert.Equal("图旺旺源文件 (.tbf)", (string)shell.RegRead("HKCR\\图旺旺.file\\"));
                // The command regopentbf wrote is kept so it can be put back at the end.
                string registered = shell.RegRead(command);
                Assert.EndsWith("\\运行图旺旺.exe\" \"%1\"", registered);

                // A command of the user's own replaces the registered one. A second regopentbf
                // call must then leave it untouched.
                shell.RegWrite(command, "\"own.exe\" \"%1\"", "REG_SZ");
                Helps.regopentbf();
                Assert.Equal("\"own.exe\" \"%1\"", (string)shell.RegRead(command));
                // Puts back the registration from the first call.
                shell.RegWrite(command, registered, "REG_SZ");
            }
        }
    }
}
