using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices.Automation;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Quarafen.ImageEditor.Config;

namespace Quarafen.ImageEditor
{
    /// <summary>
    /// The editor's own helpers: the members of the application's Helps that the editor calls.
    /// </summary>
    public static class Helps
    {
        /// <summary>
        /// 执行命令: cmd with the given arguments, through the shell's ShellExecute (elevated trust).
        /// </summary>
        /// <param name="para"></param>
        public static void ExcuteCommand(string para)
        {
            dynamic shell = AutomationFactory.CreateObject("Shell.Application");
            shell.ShellExecute("cmd", para, "", "open", 1);
        }

        public static T GetOjectFromJson<T>(this T Obj, string jsonstring)
        {
            DataContractJsonSerializer deseralizer = new DataContractJsonSerializer(typeof(T));
            return (T)deseralizer.ReadObject(new MemoryStream(Encoding.UTF8.GetBytes(jsonstring)));
        }

        /// <summary>
        /// 删除临时文件: the given files, or with null every file in the editor's cache folder.
        /// A file that is still in use stays.
        /// </summary>
        public static void DeleteTempfiles(string[] files)
        {
            if (files == null)
            {
                if (!Directory.Exists(ImageEditorConfig.Cache_Img))
                    return;
                files = Directory.GetFiles(ImageEditorConfig.Cache_Img);
            }
            foreach (string file in files)
            {
                try
                {
                    if (File.Exists(file))
                        File.Delete(file);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Every element under root in the visual tree, depth first.
        /// </summary>
        public static IEnumerable<DependencyObject> GetVisuals(DependencyObject root)
        {
            int count = VisualTreeHelper.GetChildrenCount(root);
            for (int i = 0; i < count; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(root, i);
                yield return child;
                foreach (DependencyObject descendant in GetVisuals(child))
                    yield return descendant;
            }
        }

        /// <summary>
        /// 打开图片（对话框）; null when the user cancels.
        /// </summary>
        public static BitmapSource LoadNewImage()
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "图片文件|*.jpg;*.jpeg;*.png;*.bmp";
            openFileDialog.Multiselect = false;
            if (openFileDialog.ShowDialog() != true)
                return null;
            BitmapImage image = new BitmapImage();
            using (Stream stream = openFileDialog.File.OpenRead())
            {
                image.SetSource(stream);
            }
            return image;
        }
    }
}
