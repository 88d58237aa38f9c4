using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceModel.DomainServices.Client.ApplicationServices;
using System.Threading;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using ValriLia.Views;
using ValriLia.Web;
using ValriLia.Web.Models;
using Xunit;

namespace ValriLia.Tests
{
    /// <summary>
    /// The upload to the resource library: a picture of the design chosen in the library's list of used resources,
    /// uploaded with its button, described in the edit window and kept by the site under the signed-in user.
    /// </summary>
    public class ResourceUploadTests : IClassFixture<RunningProgram>, IDisposable
    {
        readonly MoldViewModel model;
        readonly int layers;
        string user;

        public ResourceUploadTests()
        {
            TestProgram.Ready();
            model = MainPage.viewModel;
            layers = model.Containers.Count;
        }

        public void Dispose()
        {
            foreach (var window in ChildWindow.OpenWindows.ToList()) window.Close();
            ViewTests.RunUntilIdle(1, 0.1);
            model.SelectedContainer = null;
            while (model.Containers.Count > layers) model.Containers.RemoveAt(model.Containers.Count - 1);
            if (user != null)
            {
                var logout = WebContext.Current.Authentication.Logout(false);
                WaitFor(() => logout.IsComplete);
            }
        }

        /// <summary>Runs the loop (queued work, timers; the site's answers come on pool threads) until done holds, at most half a minute.</summary>
        static void WaitFor(Func<bool> done)
        {
            var watch = Stopwatch.StartNew();
            while (!done() && watch.Elapsed < TimeSpan.FromSeconds(30))
            {
                ViewTests.RunUntilIdle(0.1, 0);
                Thread.Sleep(20);
            }
            ViewTests.RunUntilIdle(1, 0.1);
            Assert.True(done());
        }

        static T Opened<T>() where T : ChildWindow
        {
            WaitFor(() => ChildWindow.OpenWindows.OfType<T>().Any());
            return ChildWindow.OpenWindows.OfType<T>().Last();
        }

        /// <summary>Ctrl+R on the page: the resource library.</summary>
        static ResourceDialog OpenLibrary()
        {
            MainPage.Current.RaiseEvent(UIElement.KeyDownEvent, new KeyEventArgs(Key.Ctrl, 17));
            MainPage.Current.RaiseEvent(UIElement.KeyDownEvent, new KeyEventArgs(Key.R, 82));
            return Opened<ResourceDialog>();
        }

        /// <summary>One of the site's uploaders, to whom the library shows its upload button, registered and signed in
        /// through the program's own services.</summary>
        void SignIn()
        {
            string name = "demo_user_one";
            var created = new UserRegistrationContext().CreateUser(new RegistrationData { UserName = name, Email = name + "@example.com", FriendlyName = name, Question = "q", Answer = "a" }, "secret123", null, null);
            WaitFor(() => created.IsComplete);
            Assert.Null(created.Error);
            var login = WebContext.Current.Authentication.Login(new LoginParameters(name, "secret123"));
            WaitFor(() => login.IsComplete);
            Assert.True(login.LoginSuccess);
            user = name;
        }

        [Fact]
        public void PictureOfTheDesignUploadedFromTheLibraryIsKeptByTheSiteUnderTheUserWithWhatTheEditWindowSays()
        {
            SignIn();
            string file = Path.Combine(TestProgram.Folder, "pictures", "upload.png");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            using (var bitmap = new System.Drawing.Bitmap(40, 30)) bitmap.Save(file, System.Drawing.Imaging.ImageFormat.Png);

            // The picture loaded from this computer through the library joins the design.
            var library = OpenLibrary();
            OpenFileDialog.NextFiles.Enqueue(new[] { file });
            TestProgram.Click(library.LoadImage);
            WaitFor(() => model.Containers.Count > layers);
            Assert.IsType<ImageContainer>(model.Containers.Last());
            var picture = MoldViewModel.LayouterImages.Single(i => i.LocalFileName == file);

            // Among the library's used resources it is chosen and uploaded.
            library = OpenLibrary();
            library.tabs.SelectedItem = library.UsedResource;
            WaitFor(() => library.UsedDataMenu.Items.Cast<object>().Contains(picture));
            library.UsedDataMenu.SelectedItem = picture;
            Assert.Same(picture, library.ResultFile);
            Assert.Equal(Visibility.Visible, library.uploadbutton.Visibility);
            TestProgram.Click(library.uploadbutton);
            var edit = Opened<ResourceEditWindow>();
            var fields = edit.LayoutRoot.Children.OfType<StackPanel>().Single().Children.OfType<TextBox>().ToList();
            fields[0].Text = "红色的图";
            fields[1].Text = "红色， 图";
            edit.SetToUnShared.IsChecked = true;
            TestProgram.Click(edit.OKButton);
            WaitFor(() => !library.context.IsSubmitting && !library.context.HasChanges);

            // Loaded back from the site among the user's own resources.
            var loaded = library.context.Load(library.context.GetMyResourceDatasQuery("", ResourceTypeEnum.Image));
            WaitFor(() => loaded.IsComplete);
            var resource = Assert.Single(loaded.Entities, r => r.ID == picture.ID);
            Assert.Equal(new object[] { "红色的图", "红色,图", user, (int)ResourceTypeEnum.Image, 40.0, 30.0, (int)SharedStatusEnum.UnShared },
                new object[] { resource.Title, resource.KeyWords, resource.UserName, resource.DataType, resource.Width, resource.Height, resource.SharedStatus });

            // Its file, the packed picture the upload sent, as the program downloads it from the site.
            var download = new ResourceDownloader(resource.ID, ResourceTypeEnum.Image.ToString());
            var got = new MemoryStream();
            bool done = false;
            download.downloadCompleted += (s, e) => { if (e.Result != null) e.Result.CopyTo(got); done = true; };
            download.Start(false);
            WaitFor(() => done);
            Assert.Equal(resource.ResourceObject.Datas, got.ToArray());
        }
    }
}
