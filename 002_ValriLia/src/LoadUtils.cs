using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows.Media.Imaging;
using System.IO;
using System.Windows;
using System.Windows.Documents;
using System.Threading;
using System.Windows.Media;
using ImageTools;
using System.IO.IsolatedStorage;
#if SILVERLIGHT
using ValriLia.Web.Models;
using System.Windows.Controls;
using QuarafenNative.Utility;
#endif

namespace ValriLia
{
    /// <summary>
    /// 资源操作类
    /// </summary>
    public static class LoadUtils
    {
        /// <summary>
        /// 默认加载的路径。
        /// </summary>
        public static string InitialDirectory = "";
        /// <summary>
        /// 保存的路径地址。
        /// </summary>
        private static string initialDirectoryOld = "";

        /// <summary>
        /// 打开文件（对话框）。
        /// </summary>
        /// <param name="filetypefilter">可用通配符</param>
        /// <param name="path">指定路径</param>
        /// <returns>打开的文件</returns>
        public static object LoadNewImage(string filetypefilter, string path = "")
        {
            var openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = filetypefilter;
            openFileDialog.Multiselect = false;
            if (path != "")
            {
                initialDirectoryOld = InitialDirectory;
                openFileDialog.InitialDirectory = path;
            }
            else
            {
                openFileDialog.InitialDirectory = InitialDirectory;
            }
            if (openFileDialog.ShowDialog() == true)
            {
                var fileInfo = new FileInfo(openFileDialog.File.FullName);
                openFileDialog = null;

                if (path == "")
                {
                    InitialDirectory = fileInfo.DirectoryName;
                }
                else
                {
                    InitialDirectory = initialDirectoryOld;
                }
                try
                {
                    string extension = fileInfo.Extension.ToLower().Replace(".jpeg", ".jpg").Replace(".bmp", ".jpg"); ;

                    Stream fileStream = null;

                    if (extension == ".txt" || extension == ".xaml")
                    {
                        fileStream = fileInfo.OpenRead();
                        var sr = new StreamReader(fileStream);
                        return sr.ReadToEnd();
                    }


                    if (extension == ".ttf")
                    {
                        fileStream = fileInfo.OpenRead();

                        string fontfamily = null;
                        string ps = null;
                        string fonten = null;

                        FontClass myfont = null;
                        try
                        {
                            try
                            {
                                fonten = null;
                                fontfamily = null;
                                ps = null;

                                try
                                {
                                    var buffer = System.IO.File.ReadAllBytes(fileInfo.FullName);
                                    var helper = new GetPathHelper.TrueTypeGlyphParser(buffer, 400, 0, false, false, false, 0.0);
                                    if (helper.IsValid)
                                    {
                                        fontfamily = helper.FamilyName;
                                        ps = helper.PostScriptName;
                                        fonten = helper.PreferredFullName;
                                    }
                                }
                                catch
                                {
                                }

                                if (fontfamily == null)
                                {
                                    fontfamily = fonten;
                                }

                                if (fontfamily == null)
                                {
                                    fontfamily = fileInfo.Name.Split('.').First();
                                    ps = fontfamily;

                                }

                                if (ps != null)
                                {
                                    if (GlobalConfig.unsupportfontpostscript.Contains(ps.Trim()))
                                    {
                                        return null;
                                    }
                                }


                                myfont = MoldViewModel.SearchFontByFontFamily(fontfamily);

                                if (myfont == null)
                                {
                                    myfont = new FontClass();


                                    myfont.FontSource = new FontSource(fileStream);

                                    if (fileStream.Length < 1000000)
                                        myfont.FontGroup = 100000;
                                    else
                                        myfont.FontGroup = 0;

                                    myfont.FileInfo = fileInfo;
                                    myfont.FontFamily = fontfamily;
                                    myfont.Postscript = ps;
                                    myfont.FontName = fonten ?? fontfamily;

                                }
                                else
                                {
                                    if (!myfont.IsLocal)
                                    {
                                        myfont.IsLocal = true;
                                        myfont.FontSource = new FontSource(fileStream);
                                        myfont.FileInfo = fileInfo;
                                    }
                                }
                            }
                            catch (System.DllNotFoundException dl)
                            {
                                MessageBox.Show("您的系统缺乏文件，正在修复，请加载完成后再试，客服qq：" + GlobalConfig.ServieQQ);

                                string test = dl.Message;
                                string pattern = @"DLL“(.*?)”";
                                var match = System.Text.RegularExpressions.Regex.Match(test, pattern);
                                if (match.Success)
                                {
                                    string filename = match.Groups[1].Value;
                                    Helps.getSystemDLL(filename);
                                }


                                openFileDialog = null;
                                return null;
                            }

                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("错误类型：" + ex.GetType() + "错误信息:" + ex.Message);

                            myfont = new FontClass();
                            myfont.FontSource = new FontSource(fileStream);

                            if (fileStream.Length < 1000000)
                                myfont.FontGroup = 100000;
                            else
                                myfont.FontGroup = 0;

                            myfont.FontName = fileInfo.Name.Split('.').First();
                            myfont.FileInfo = fileInfo;
                            myfont.FontFamily = myfont.FontName;
                            myfont.Postscript = "";
                        }

                        byte[] bytes = new byte[fileStream.Length];
                        fileStream.Read(bytes, 0, bytes.Length);
                        myfont.bytes = bytes;

                        return myfont;
                    }


                    return fileInfo;
                }
                catch (Exception e)
                {
                    MessageBox.Show(e.Message);
                    openFileDialog = null;
                    return null;
                }
            }

            else
            {
                InitialDirectory = initialDirectoryOld;
                openFileDialog = null;
                return null;
            }
        }
        public static IResource GetResourceFromFileInfo(FileInfo file, double oldwidth, double oldheight)
        {
            if (Helps.IsImage(file.Extension))
            {
                string extension = file.Extension.ToLower().Replace(".jpeg", ".jpg").Replace(".bmp", ".jpg").Replace(".tiff", ".jpg");

                if (extension != ".jpg" && extension != ".png")
                {
                    extension = ".jpg";
                }
                long flength = file.Length;

                BaseImage image = GetStorageBaseImage(file.Name, ResourceTypeEnum.Image);

                if (image != null)
                {
                    return image;
                }

                int templeng = Math.Max((int)oldwidth, (int)oldheight);


                if (templeng <= 2000)
                {
                    templeng = -1;
                }
                else
                {
                    templeng = 0;
                }
                string filename = Guid.NewGuid().ToString() + extension;
                double num = LoadUtils.InsertImageFromFileInfo(file, filename, ResourceTypeEnum.Image, templeng);

                if (num == 0)
                {
                    MessageBox.Show("错误的文件格式或文件为空！");
                }
                else if (num == -1)
                {
                    MessageBox.Show("文件过大！");
                }
                else
                {
                    image = new BaseImage(filename, ResourceTypeEnum.Image) { LocalFileName = file.FullName, Length = flength };

                    if (image.Width == 0 || image.Height == 0)
                    {
                        MessageBox.Show("您的内存不足，无法加载图片!重启软件后再试看看！");
                        image = null;
                    }
                }
                return image;
            }
            else
            {
                return Helps.initMedia(file);
            }
        }
        public static double InsertImageFromFileInfo(FileInfo file, string filename, ResourceTypeEnum rst)
        {
            return InsertImageFromFileInfo(file, filename, rst, GlobalConfig.FixPX, false);
        }
        static bool isfirsttest = true;
        public static double InsertImageFromFileInfo(FileInfo file, string filename, ResourceTypeEnum rst
           , int fixpx, bool istemp = false)
        {
            string fallname = file.Extension.ToLower();
            if (MoldViewModel.OSVersion >= 6 && !istemp)
            {

                try
                {
                    double result = Helps.initImage(file, LoadUtils.getfilepath(filename, "image"), fixpx);
                    if (result == 0)
                    {
                        if (fallname == ".jpg" || fallname == ".png" || fallname == ".jpeg")
                            if (file.Length < 3000000)
                            {
                                MoldViewModel.OSVersion = 3;
                            }

                        return LoadUtils.InsertImageFromFileInfo(file, filename, rst, fixpx, true);
                    }

                    else
                    {
                        if (isfirsttest)
                        {
                            isfirsttest = false;
                            string fpath = LoadUtils.getfilepath(filename, "image");
                            if (!System.IO.File.Exists(fpath))
                            {
                                MoldViewModel.OSVersion = 3;
                                return LoadUtils.InsertImageFromFileInfo(file, filename, rst, fixpx, true);
                            }
                        }
                        return result;
                    }

                }
                catch (System.DllNotFoundException)
                {

                    MoldViewModel.OSVersion = 2;
                    MessageBox.Show("您的系统无法使用大图裁切模式，容易内存不足，客服qq：12345678");

                    return LoadUtils.InsertImageFromFileInfo(file, filename, rst, fixpx, false);
                }
                catch (Exception)
                {
                    return LoadUtils.InsertImageFromFileInfo(file, filename, rst, fixpx, true);
                }

            }
            else
            {

                if (fallname != ".jpg" && fallname != ".png" && fallname != ".jpeg")
                {
                    MessageBox.Show("您的操作系统不支持jpg、png、jpeg以外格式，\n\r有效解决该问题,建议安装windows7以上版本。");

                    return 0;
                }
                else
                {
                    LoadUtils.SaveByFileInfo(filename, "image", file);
                    return 1;
                }
            }
        }

        /// <summary>
        /// 插入有损图格式
        /// </summary>
        /// <param name="fsSource"></param>
        /// <param name="path"></param>
        /// <param name="filename"></param>
        public static void SaveStreamToStore(Stream fsSource, string path, string filename)
        {
            byte[] bytes = new byte[fsSource.Length];

            fsSource.Read(bytes, 0, bytes.Length);
            SaveFileToStore(filename, "image", bytes);
        }

        public static byte[] ConvertToPNGStream(WriteableBitmap bitmap)
        {
            MemoryStream stream = new MemoryStream();
            bitmap.ToImage().WriteToStream(stream);
            stream.Close();
            return stream.ToArray();
        }

        public static byte[] ImageToBytes(BitmapSource bitmap)
        {
            MemoryStream stream = new MemoryStream();
            new WriteableBitmap(bitmap).ToImage().WriteToStream(stream);
            byte[] bytes = stream.ToArray();
            stream.Close();
            return bytes;
        }


        /// <summary>
        /// 有损压缩JPG
        /// </summary>
        /// <param name="bitmap"></param>
        public static Stream ConvertToJPGStream1(WriteableBitmap bitmap)
        {
            int width = bitmap.PixelWidth;
            int height = bitmap.PixelHeight;

            //RGB模式
            int numcomponents = 3;

            byte[][,] pixeldata = new byte[numcomponents][,];
            for (int i = 0; i < numcomponents; i++)
            {
                pixeldata[i] = new byte[width, height];
            }


            for (int j = 0; j < height; j++)
            {
                for (int i = 0; i < width; i++)
                {
                    int z = bitmap.Pixels[width * j + i];
                    pixeldata[0][i, j] = (byte)((z >> 16));
                    pixeldata[1][i, j] = (byte)((z >> 8));
                    pixeldata[2][i, j] = (byte)((z));

                }
            }


            // jpeg encoder要求带有该数据结构的数据。
            FluxJpeg.Core.ColorModel colormodel = new FluxJpeg.Core.ColorModel();
            colormodel.colorspace = FluxJpeg.Core.ColorSpace.RGB;
            colormodel.Opaque = true;

            FluxJpeg.Core.Image img = new FluxJpeg.Core.Image(colormodel, pixeldata);

            //初始化压缩输出类
            MemoryStream stream = new MemoryStream();

            // create encoder
            FluxJpeg.Core.Encoder.JpegEncoder encoder = new FluxJpeg.Core.Encoder.JpegEncoder(img, 100, stream);

            // encode
            encoder.Encode();

            stream.Seek(0, SeekOrigin.Begin);
            return stream;
        }

        /// <summary>
        /// 有损压缩JPG
        /// </summary>
        /// <param name="bitmaps"></param>
        /// <param name="rowcount"></param>
        public static IEnumerable<FluxJpeg.Core.Image> ConvertWriteableBitmapsToFluxJpeg(IEnumerable<WriteableBitmap> bitmaps, int rowcount)
        {
            //RGB模式
            int numcomponents = 3;
            int i;

            foreach (WriteableBitmap bitmap in bitmaps)
            {
                int width = bitmap.PixelWidth;
                int height = bitmap.PixelHeight;

                byte[][,] pixeldata = new byte[numcomponents][,];
                for (i = 0; i < numcomponents; i++)
                {
                    pixeldata[i] = new byte[width, height];
                }


                for (int j = 0; j < height; j++)
                {
                    for (i = 0; i < width; i++)
                    {
                        int z = bitmap.Pixels[width * j + i];
                        float alpha = (byte)((z >> 24)) / 255.0F;
                        pixeldata[0][i, j] = (byte)((z >> 16) + ((1 - alpha) * 255));
                        pixeldata[1][i, j] = (byte)((z >> 8) + ((1 - alpha) * 255));
                        pixeldata[2][i, j] = (byte)(z + ((1 - alpha) * 255));

                    }
                }
                FluxJpeg.Core.ColorModel colormodel = new FluxJpeg.Core.ColorModel();
                colormodel.colorspace = FluxJpeg.Core.ColorSpace.RGB;
                colormodel.Opaque = true;

                // jpeg encoder要求带有该数据结构的数据。

                yield return new FluxJpeg.Core.Image(colormodel, pixeldata);


            }
        }

        /// <summary>
        /// 有损压缩节省容量（已过期）
        /// </summary>
        /// <param name="bitmaps"></param>
        /// <returns></returns>
        public static FluxJpeg.Core.Image[] ConvertWriteableBitmapsToFluxJpeg1(WriteableBitmap[] bitmaps)
        {
            //RGB模式
            int numcomponents = 3;
            FluxJpeg.Core.Image[] imgs = new FluxJpeg.Core.Image[bitmaps.Length];
            for (int ii = 0; ii < bitmaps.Length; ii++)
            {
                WriteableBitmap bitmap = bitmaps[ii];
                int width = bitmap.PixelWidth;
                int height = bitmap.PixelHeight;

                byte[][,] pixeldata = new byte[numcomponents][,];
                for (int i = 0; i < numcomponents; i++)
                {
                    pixeldata[i] = new byte[width, height];
                }


                for (int j = 0; j < height; j++)
                {
                    for (int i = 0; i < width; i++)
                    {
                        int z = bitmap.Pixels[width * j + i];
                        float alpha = (byte)((z >> 24)) / 255.0F;
                        pixeldata[0][i, j] = (byte)((z >> 16) + ((1 - alpha) * 255));
                        pixeldata[1][i, j] = (byte)((z >> 8) + ((1 - alpha) * 255));
                        pixeldata[2][i, j] = (byte)(z + ((1 - alpha) * 255));

                    }
                }

                // jpeg encoder要求带有该数据结构的数据。
                FluxJpeg.Core.ColorModel colormodel = new FluxJpeg.Core.ColorModel();
                colormodel.colorspace = FluxJpeg.Core.ColorSpace.RGB;
                colormodel.Opaque = true;



                imgs[ii] = new FluxJpeg.Core.Image(colormodel, pixeldata);
            }

            bitmaps = null;

            return imgs;
        }

        /// <summary>
        /// 将位图以JPG格式写入流。
        /// </summary>
        /// <param name="bitmap"></param>
        /// <param name="stream"></param>
        public static void ConvertToJPGStream1(this WriteableBitmap bitmap, Stream stream)
        {
            int width = bitmap.PixelWidth;
            int height = bitmap.PixelHeight;

            //RGB模式
            int numcomponents = 3;

            byte[][,] pixeldata = new byte[numcomponents][,];
            for (int i = 0; i < numcomponents; i++)
            {
                pixeldata[i] = new byte[width, height];
            }


            for (int j = 0; j < height; j++)
            {
                for (int i = 0; i < width; i++)
                {
                    int z = bitmap.Pixels[width * j + i];
                    float alpha = (byte)((z >> 24)) / 255.0F;
                    if (alpha == 1)
                    {
                        pixeldata[0][i, j] = (byte)((z >> 16)&255);
                        pixeldata[1][i, j] = (byte)(z >> 8 & 255);
                        pixeldata[2][i, j] = (byte)(z & 255);
                    }
                    else if (alpha > 0)
                    {
                        pixeldata[0][i, j] = (byte)((byte)Math.Min((z >> 16 & 255) / alpha, 255) * (alpha) + ((1 - alpha) * 255));
                        pixeldata[1][i, j] = (byte)((byte)Math.Min((z >> 8 & 255) / alpha, 255) * (alpha) + ((1 - alpha) * 255));
                        pixeldata[2][i, j] = (byte)((byte)Math.Min((z & 255) / alpha, 255) * (alpha) + ((1 - alpha) * 255));
                    }
                    else
                    {
                        pixeldata[0][i, j] = 255;
                        pixeldata[1][i, j] = 255;
                        pixeldata[2][i, j] = 255;
                    }
                }
            }


            // jpeg encoder要求带有该数据结构的数据。
            FluxJpeg.Core.ColorModel colormodel = new FluxJpeg.Core.ColorModel();
            colormodel.colorspace = FluxJpeg.Core.ColorSpace.RGB;
            colormodel.Opaque = true;

            FluxJpeg.Core.Image img = new FluxJpeg.Core.Image(colormodel, pixeldata);

            // create encoder
            FluxJpeg.Core.Encoder.JpegEncoder encoder = new FluxJpeg.Core.Encoder.JpegEncoder(img, 100, stream);

            // encode
            encoder.Encode();
        }

        public static void SaveICOToStore(WriteableBitmap img, string filename, string path = "image")
        {
            try
            {
                if (filename.EndsWith("jpg") || filename.EndsWith("JPG"))
                {
                    SaveFileToStore(filename, path, ConvertToJPGStream(img));
                }
                else
                {
                    SaveFileToStore(filename, path, ConvertToPNGStream(img));
                }
            }
            catch
            {

              
            }
        }

        public static string MakeFilePath(string folder, string fileName)
        {
            string path = Config.resourcePath;//本地存储路径


            string dirfolder = path + "\\" + folder;
            if (!Directory.Exists(dirfolder))
            {
                Directory.CreateDirectory(dirfolder);
            }
            return dirfolder + "\\" + fileName;
        }

        public static FileInfo MakeFileInfo(string folder, string fileName)
        {
            string path = MakeFilePath(folder, fileName);
            return new FileInfo(path);
        }

        public static string MakeFolderPath(string folder)
        {
            string path = Config.resourcePath;//本地存储路径

            return path + "\\" + folder;
        }

        /// <summary>
        /// 生成目录。
        /// </summary>
        /// <param name="folder"></param>
        public static void CreateDir(string folder)
        {
            string path = Config.resourcePath;//本地存储路径
            string dirfolder = path + "\\" + folder;
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            if (!Directory.Exists(dirfolder))
            {
                Directory.CreateDirectory(dirfolder);
            }
        }

        /// <summary>
        /// byteArray转BitmapSource
        /// </summary>
        /// <param name="imageBytes"></param>
        /// <returns></returns>
        public static BitmapSource BitmapSourcebyteArrayToImage(byte[] imageBytes)
        {
            BitmapSource bitmapSource = null;
            using (MemoryStream ms = new MemoryStream(imageBytes, 0, imageBytes.Length))
            {
                bitmapSource = new BitmapImage();

                bitmapSource.SetSource(ms);

            }
            return bitmapSource;
        }

        /// <summary>
        /// ImageToByteArray。
        /// </summary>
        /// <param name="bitmapSource"></param>
        /// <returns></returns>
        public static byte[] ImageToByteArray(BitmapSource bitmapSource)
        {
            byte[] BS = null;
            if (bitmapSource != null)
            {
                BS = ImageToBytes(bitmapSource);
            }
            return BS;
        }

        public static void CutFinish(CutMode cutmode, bool isrem, string FileFullName
            , string FileName, string FileExtension, double tranX, double tranY, double width, double height, int OldWidth, int OldHeight, double Scale)
        {
            int scale = -1;
            double result = 1;
            string imgs = LoadUtils.getfilepath(FileName, "image");
            string ext = FileExtension;
            switch (cutmode)
            {
                case CutMode.Original:
                    scale = 0;
                    if (width >= OldWidth && height >= OldHeight)
                    {
                        result = Helps.initImage(new System.IO.FileInfo(FileFullName), imgs, scale);
                    }
                    else
                    {

                        result = Helps.ImageCut(FileFullName, imgs, (int)(tranX / Scale), (int)(tranY / Scale)
                               , (int)(width / Scale), (int)(height / Scale)
                               , (int)Math.Max(width / Scale, height / Scale)
                              , ext == ".png");
                    }
                    break;
                case CutMode.SC3200:
                    scale = 3200;
                    if (!(width >= OldWidth && height >= OldHeight))
                    {
                        result = Helps.ImageCut(imgs, imgs, (int)(tranX / Scale), (int)(tranY / Scale)
                               , (int)(width / Scale), (int)(height / Scale)
                               , scale
                              , ext == ".png");
                    }
                    break;
                case CutMode.SC2500:
                    scale = 2500;
                    if (width >= OldWidth && height >= OldHeight)
                    {
                        result = Helps.ScalImage(imgs, imgs, (double)scale / Math.Max(OldWidth, OldHeight));
                    }
                    else
                    {

                        result = Helps.ImageCut(imgs, imgs, (int)(tranX / Scale), (int)(tranY / Scale)
                               , (int)(width / Scale), (int)(height / Scale), scale
                              , ext == ".png");
                    }
                    break;
                case CutMode.SC2000:
                    scale = 2000;
                    if (width >= OldWidth && height >= OldHeight)
                    {
                        result = Helps.ScalImage(imgs, imgs, (double)scale / Math.Max(OldWidth, OldHeight));
                    }
                    else
                    {
                        result = Helps.ImageCut(imgs, imgs, (int)(tranX / Scale), (int)(tranY / Scale)
                               , (int)(width / Scale), (int)(height / Scale), scale
                              , ext == ".png");
                    }
                    break;
                case CutMode.SC1500:
                    scale = 1500;
                    if (width >= OldWidth && height >= OldHeight)
                    {
                        result = Helps.ScalImage(imgs, imgs, (double)scale / Math.Max(OldWidth, OldHeight));
                    }
                    else
                    {
                        result = Helps.ImageCut(imgs, imgs, (int)(tranX / Scale), (int)(tranY / Scale)
                              , (int)(width / Scale), (int)(height / Scale), scale
                             , ext == ".png");
                    }
                    break;
                case CutMode.SC1000:
                    scale = 1000;
                    if (width >= OldWidth && height >= OldHeight)
                    {
                        result = Helps.ScalImage(imgs, imgs, (double)scale / Math.Max(OldWidth, OldHeight));
                    }
                    else
                    {

                        result = Helps.ImageCut(imgs, imgs, (int)(tranX / Scale), (int)(tranY / Scale)
                            , (int)(width / Scale), (int)(height / Scale), scale
                           , ext == ".png");
                    }
                    break;
            }

            if (result == 0)
            {
                MessageBox.Show("文件为空!");
            }
            else if (result == -1)
            {
                MessageBox.Show("操作失败!");
            }

            if (isrem)
            {
                GlobalConfig.FixPX = scale;
            }



        }

        /// <summary>
        /// 获取当前图片缩略图。
        /// </summary>
        /// <param name="imagename"></param>
        /// <returns></returns>
        public static BaseImage GetStorageBaseImage(string imagename, ResourceTypeEnum rt = ResourceTypeEnum.Image)
        {
            BaseImage img = null;
            string imagename1 = imagename;

            try
            {
                img = ZipOp.UnZip(GetFileFromStoree(imagename1, "image")
                  , new BaseImage { ID = imagename1 }) as BaseImage;
                if (img == null)
                {
                    img = ZipOp.UnZip(GetFileFromStoree(imagename1, "serverimage")
                              , new BaseImage { ID = imagename1 }) as BaseImage;

                }

                return img;
            }
            catch (Exception)
            {

                return null;
            }

        }

        /// <summary>
        /// 获取当前图片缩略图。
        /// </summary>
        /// <param name="imagename"></param>
        /// <returns></returns>
        public static BaseImage GetStorageMediaImage(string imagename)
        {
            BaseImage img = null;
            string imagename1 = imagename;

            try
            {
                img = ZipOp.UnZip(GetFileFromStoree(imagename1, "image")
                  , new BaseImage { ID = imagename1 }) as BaseImage;
                if (img == null)
                {
                    img = ZipOp.UnZip(GetFileFromStoree(imagename1, "serverimage")
                              , new BaseImage { ID = imagename1 }) as BaseImage;

                }

                return img;
            }
            catch (Exception)
            {

                return null;
            }

        }


        public static byte[] GetBytesFromStorage(string folder, string imagename, out string stroreimagename)
        {
            stroreimagename = imagename;

            try
            {
                return ReadBinaryFile(MakeFilePath(folder, imagename));
            }
            catch (Exception)
            {

                return null;
            }

        }

        /// <summary>
        /// 根据图片ID获取流。
        /// </summary>
        /// <param name="imagename"></param>
        /// <returns></returns>
        public static Stream GetImageByteFromStorage(string imagename)
        {
            Stream img = null;
            string picpath = MakeFilePath("image", imagename);
            try
            {
                if (!File.Exists(picpath))
                {
                    picpath = Path.ChangeExtension(picpath, ".tbi");
                    if (File.Exists(picpath))
                    {
                        img = ZipOp.UnZip(GetFileFromStoree(imagename, "image")
                                  , imagename);
                        System.IO.File.Delete(picpath);
                    }
                }
                else
                {
                    img = GetFileFromStoree(imagename, "image");
                }

                if (img == null)
                {
                    picpath = MakeFilePath("serverImage", imagename);
                    if (!File.Exists(picpath))
                    {
                        picpath = Path.ChangeExtension(picpath, ".tbi");
                        if (File.Exists(picpath))
                        {
                            img = ZipOp.UnZip(GetFileFromStoree(imagename, "serverImage")
                                     , imagename);

                        }

                    }
                    else
                    {
                        img = ZipOp.UnZip(GetFileFromStoree(imagename, "serverImage")
                                       , imagename);
                    }
                }

                return img;
            }
            catch (Exception)
            {

                return null;
            }

        }


        /// <summary>
        /// 生成缩略图。
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="width"></param>
        /// <param name="scale"></param>
        /// <returns></returns>
        public static WriteableBitmap CreateThumbnailImage(string filename, int width, out double scale)
        {
            string path = Config.resourcePath;//本地存储路径
            string dirfolder = path + "\\image";
            string filelocalpath = dirfolder + "\\" + filename;

            using (Stream imageStreamSource = System.IO.File.Open(filelocalpath
                                               , FileMode.Open))
            {
                BitmapImage bmp = new BitmapImage();
                bmp.SetSource(imageStreamSource);

                double newwidth = width;
                double newheight = (((double)bmp.PixelHeight) / bmp.PixelWidth) * newwidth;

                if (bmp.PixelHeight > bmp.PixelWidth)
                {
                    newheight = width;
                    newwidth = (((double)bmp.PixelWidth) / bmp.PixelHeight) * newheight;
                    scale = (newheight / bmp.PixelHeight);
                }
                else
                {
                    scale = (newwidth / bmp.PixelWidth);
                }


                Image bmp1 = new Image();
                bmp1.Source = bmp;
                var writeableBitmap = new WriteableBitmap((int)newwidth, (int)newheight);
                ScaleTransform matrix = new ScaleTransform();


                matrix.ScaleX = newwidth / bmp.PixelWidth;
                matrix.ScaleY = newheight / bmp.PixelHeight;
                writeableBitmap.Render(bmp1, matrix);
                writeableBitmap.Invalidate();
                var x = new WriteableBitmap((int)newwidth, (int)newheight);
                for (int i = 0; i < x.Pixels.Length; i++)
                {
                    x.Pixels[i] = writeableBitmap.Pixels[i];
                }

                x.Invalidate();

                bmp1 = null;
                bmp = null;
                writeableBitmap = null;
                return x;


            }
        }



        /// <summary>
        /// 生成缩略图。
        /// </summary>
        /// <param name="bi"></param>
        /// <param name="width"></param>
        /// <param name="scale"></param>
        /// <returns></returns>
        public static WriteableBitmap CreateThumbnailImage(BitmapImage bi, int width, out double scale)
        {
            double newwidth = width;
            double newheight = (((double)bi.PixelHeight) / bi.PixelWidth) * newwidth;

            if (bi.PixelHeight > bi.PixelWidth)
            {
                newheight = width;
                newwidth = (((double)bi.PixelWidth) / bi.PixelHeight) * newheight;
                scale = (newheight / bi.PixelHeight);
            }
            else
            {
                scale = (newwidth / bi.PixelWidth);
            }


            Image bmp1 = new Image();
            bmp1.Source = bi;
            var writeableBitmap = new WriteableBitmap((int)newwidth, (int)newheight);
            ScaleTransform matrix = new ScaleTransform();


            matrix.ScaleX = newwidth / bi.PixelWidth;
            matrix.ScaleY = newheight / bi.PixelHeight;
            writeableBitmap.Render(bmp1, matrix);
            writeableBitmap.Invalidate();
            var x = new WriteableBitmap((int)newwidth, (int)newheight);
            for (int i = 0; i < x.Pixels.Length; i++)
            {
                x.Pixels[i] = writeableBitmap.Pixels[i];
            }

            x.Invalidate();

            bmp1 = null;
            bi = null;
            writeableBitmap = null;
            return x;
        }

        /// <summary>
        /// 从存储中读取图片。
        /// </summary>
        /// <param name="imagename"></param>
        /// <param name="Folder"></param>
        /// <returns></returns>
        public static BitmapSource GetStorageImage(string imagename, string Folder)
        {
            try
            {
                BitmapSource bmp = null;
                bmp = new BitmapImage();
                ((BitmapImage)bmp).CreateOptions = BitmapCreateOptions.None;
                ((BitmapImage)bmp).SetSource(GetFileFromStoree(imagename, Folder));

                return bmp;
            }
            catch (Exception)
            {

                return null;
            }

        }

        /// <summary>
        /// 从存储中读取媒体缩略图。
        /// </summary>
        /// <param name="imagename"></param>
        /// <returns></returns>
        public static BitmapImage GetStorageMediaImage(string imagename, string ext, bool hasv, double getfromtime)
        {
            try
            {
                string imagename1 = imagename.Split('.').First() + ext;
                string picpath = MakeFilePath("MediaResource", imagename1);
                string basicvideopath = MakeFilePath("MediaResource", imagename);
                if (!File.Exists(picpath))
                {
                    return null;
                }

                Helps.GetMideoThrumb(picpath, basicvideopath, hasv,true,getfromtime);
                return GetStorageMediaImage(imagename, ext, hasv,false);

            }
            catch (Exception)
            {

                return null;
            }

        }

        /// <summary>
        /// 从存储中读取媒体缩略图。
        /// </summary>
        /// <param name="imagename"></param>
        /// <returns></returns>
        public static BitmapImage GetStorageMediaImage(string imagename, string ext, bool hasv,bool isfirstget)
        {
            try
            {
                string imagename1 = imagename.Split('.').First() + ext;
                string picpath = MakeFilePath("MediaResource", imagename1);
                string basicvideopath = MakeFilePath("MediaResource", imagename);
                if (!File.Exists(picpath))
                {
                   
                    return null;
                }

                Stream tbvstream = GetFileFromStoree(imagename, "MediaResource");
                 

                if (tbvstream == null)
                {
                    if (isfirstget)
                    {
                        Helps.GetMideoThrumb(picpath, basicvideopath, hasv,false, 0);
                        return GetStorageMediaImage(imagename, ext, hasv,false);
                    }
                    return null;

                }

                MemoryStream mem1 = new MemoryStream();

                tbvstream.CopyTo(mem1);
                mem1.Seek(0, SeekOrigin.Begin);
                var thumbnail = new BitmapImage();

                thumbnail.SetSource(mem1);

                tbvstream.Flush();
                tbvstream.Close();

                return thumbnail;
            }
            catch (Exception)
            {

                return null;
            }

        }

        /// <summary>
        /// 根据完整路径读取图片。
        /// </summary>
        /// <param name="imagepath"></param>
        /// <returns></returns>
        public static BitmapImage GetStorageImageByFullPath(string imagepath)
        {
            if (File.Exists(imagepath))
            {
                using (Stream imageStreamSource = GetFileFromStoree(imagepath))
                {
                    BitmapImage image = new BitmapImage();
                    image.SetSource(imageStreamSource);
                    return image;
                }
               
            }
            else
            {
                return null;
            }

        }

        /// <summary>
        /// 从存储中读取图片。
        /// </summary>
        /// <param name="imagename"></param>
        /// <returns></returns>
        public static BitmapImage GetStorageImage(string imagename, ResourceTypeEnum rt = ResourceTypeEnum.Image)
        {
            try
            {
                if (rt != ResourceTypeEnum.MediaResource)
                {
                    if (IsInStore(imagename, "image"))
                    {

                        using (Stream imageStreamSource = GetFileFromStoree(MakeFilePath("image", imagename)))
                        {
                            BitmapImage bi = new BitmapImage();
                            bi.SetSource(imageStreamSource);
                            return bi;
                        }
                    }
                    else
                    {
                        BaseImage img1 = GetStorageBaseImage(imagename, rt);
                        if (img1 == null)
                        {
                            return null;
                        }
                        return img1.Image as BitmapImage;
                    }



                }
                else
                {
                    Stream imageStreamSource = GetFileFromStoree(imagename, "MediaResource");
                    if (imageStreamSource == null) { return null; }
                    BitmapImage bi = new BitmapImage();
                    bi.SetSource(imageStreamSource);
                    return bi;
                }
            }
            catch (Exception)
            {

                return null;
            }

        }

        /// <summary>
        /// 二进制读取文件
        /// </summary>
        /// <param name="filePath">文件路径</param>
        /// <returns>返回二进制文件</returns>
        public static byte[] ReadBinaryFile(string filePath)
        {

            if (!File.Exists(filePath))
            {
                filePath = filePath.Replace(".jpg", ".tbi").Replace(".png", ".tbi");
            }
            using (var fileStreamSource = System.IO.File.OpenRead(filePath))
            {
                return fileStreamSource.GetAllBytes();
            }
        }

        /// <summary>
        /// 从当前使用文件夹中获取文件流。
        /// 内建文件的初始化不在此处进行。
        /// </summary>
        /// <param name="fileInfo"></param>
        /// <returns></returns>
        public static Stream GetStreamFromFileInfo(FileInfo fileInfo)
        {
            try
            {
                return fileInfo.OpenRead();
            }
            catch
            {

                return null;
            }

        }


        /// <summary>
        /// 获取文件
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static Stream GetFileFromStoree(string fileName, string folder)
        {
            try
            {
                string path = Config.resourcePath;//本地存储路径
                string dirfolder = path + "\\" + folder;

                string fileislocalpath = dirfolder + "\\" + fileName;

                if (folder == "fonts")
                {
                    fileislocalpath = fileislocalpath.Replace(".jpg", ".ttf").Replace(".png", ".ttf").Replace(".zip", ".ttf").Replace(".asa", ".ttf");
                }
                else if (!File.Exists(fileislocalpath))
                {
                    fileislocalpath = fileislocalpath.Replace(".jpg", ".tbi").Replace(".png", ".tbi");
                }
                return GetFileFromStoree(fileislocalpath);
            }
            catch
            {

                return null;
            }

        }

        public static System.IO.Stream GetFileFromStoree(string filePath)
        {
            if (File.Exists(filePath))
            {
                return File.OpenRead(filePath);
            }
            else
            {
                return null;
            }
        }


        /// <summary>
        /// 获取文件
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static bool IsFileInStoree(string fileName, string folder)
        {
            try
            {
                string path = Config.resourcePath;//本地存储路径
                string dirfolder = path + "\\" + folder;


                string fileislocalpath = dirfolder + "\\" + fileName;

                return System.IO.File.Exists(fileislocalpath);
            }
            catch
            {
                return false;
            }

        }

        /// <summary>
        /// 临时存储jpgstream保存为jpg格式
        /// </summary>
        /// <param name="bitmap"></param>
        /// <returns></returns>
        private static byte[] ConvertToJPGStream(WriteableBitmap bitmap)
        {
            MemoryStream stream = new MemoryStream();
            int width = bitmap.PixelWidth;
            int height = bitmap.PixelHeight;

            //RGB模式
            int numcomponents = 3;

            byte[][,] pixeldata = new byte[numcomponents][,];
            for (int i = 0; i < numcomponents; i++)
            {
                pixeldata[i] = new byte[width, height];
            }


            for (int j = 0; j < height; j++)
            {
                for (int i = 0; i < width; i++)
                {
                    int z = bitmap.Pixels[width * j + i];
                    pixeldata[0][i, j] = (byte)((z >> 16));
                    pixeldata[1][i, j] = (byte)((z >> 8));
                    pixeldata[2][i, j] = (byte)((z));

                }
            }


            // jpeg encoder要求带有该数据结构的数据。
            FluxJpeg.Core.ColorModel colormodel = new FluxJpeg.Core.ColorModel();
            colormodel.colorspace = FluxJpeg.Core.ColorSpace.RGB;

            FluxJpeg.Core.Image img = new FluxJpeg.Core.Image(colormodel, pixeldata);

            // create encoder
            FluxJpeg.Core.Encoder.JpegEncoder encoder = new FluxJpeg.Core.Encoder.JpegEncoder(img, 100, stream);

            // encode
            encoder.Encode();

            stream.Seek(0, SeekOrigin.Begin);
            byte[] bytes = new byte[stream.Length];
            stream.Read(bytes, 0, (int)stream.Length);
            return bytes;
        }

        public static BitmapImage SaveImage(WriteableBitmap bitmap, string filename, string foldername)
        {
            string fname = MakeFilePath(foldername, filename);

            if (!File.Exists(fname))
            {
                FileStream fileStreamSave
                    = new FileStream(fname, FileMode.Create);

                if (fname.ToLower().EndsWith(".jpg"))
                {
                    bitmap.ConvertToJPGStream1(fileStreamSave);
                }
                else
                {
                    bitmap.WritePNG(fileStreamSave);
                }
                fileStreamSave.Seek(0, SeekOrigin.Begin);

                BitmapImage bi = new BitmapImage();
                bi.SetSource(fileStreamSave);
                fileStreamSave.Close();


                return bi;
            }
            else
            {
                Stream strwstream = GetImageByteFromStorage(filename);
                BitmapImage bi = new BitmapImage();
                bi.SetSource(strwstream);

                return bi;
            }

        }

        public static bool SaveImage2(WriteableBitmap bitmap, string filename, string foldername)
        {
            try
            {
                string fname = MakeFilePath(foldername, filename);

                FileStream fileStreamSave
                        = new FileStream(fname, FileMode.Create);

                if (fname.ToLower().EndsWith(".jpg"))
                {
                    bitmap.ConvertToJPGStream1(fileStreamSave);
                }
                else
                {
                    bitmap.WritePNG(fileStreamSave);
                }
                fileStreamSave.Flush();
                fileStreamSave.Close();
                return true;
            }
            catch
            {

                return false;
            }


        }

        /// <summary>
        /// 原图片存储。
        /// </summary>
        /// <param name="bitmap"></param>
        /// <param name="filename"></param>
        /// <param name="foldername"></param>
        /// <returns></returns>
        public static BitmapImage SaveImage1(BitmapSource bitmap, string filename, string foldername)
        {
            string fname = MakeFilePath(foldername, filename);
            if (!File.Exists(fname))
            {
                using (FileStream fileStreamSave
                    = new FileStream(fname, FileMode.Create))
                {
                    WriteBitmapSourceToStream(bitmap, filename, foldername, fileStreamSave);
                    fileStreamSave.Seek(0, SeekOrigin.Begin);
                    BitmapImage bi = new BitmapImage();
                    bi.SetSource(fileStreamSave);

                    return bi;
                }
            }
            else
            {
                Stream fileStreamSave = GetImageByteFromStorage(filename);

                BitmapImage bi = new BitmapImage();
                bi.SetSource(fileStreamSave);

                return bi;
            }
        }

        /// <summary>
        /// 存储位图到指定文件
        /// </summary>
        /// <param name="bitmap"></param>
        /// <param name="filename"></param>
        /// <param name="foldername"></param>
        /// <returns></returns>
        public static void WriteBitmapSourceToStore(BitmapSource bitmap, string filename, string foldername)
        {
            using (Stream fileStreamSave
                     = File.Create(MakeFilePath(foldername, filename)))
            {

                if (bitmap.GetType() == typeof(WriteableBitmap))
                {
                    WriteWriteableBitmapToStream(bitmap as WriteableBitmap, filename, foldername, fileStreamSave);
                }
                else
                {
                    WriteWriteableBitmapToStream(new WriteableBitmap(bitmap), filename, foldername, fileStreamSave);
                }
            }
        }

        public static void WriteBitmapSourceToStream(BitmapSource bitmap, string filename, string foldername, Stream stream)
        {
            if (bitmap.GetType() == typeof(WriteableBitmap))
            {
                WriteWriteableBitmapToStream(bitmap as WriteableBitmap, filename, foldername, stream);
            }
            else
            {
                WriteWriteableBitmapToStream(new WriteableBitmap(bitmap), filename, foldername, stream);
            }
        }

        public static void WriteWriteableBitmapToStream(WriteableBitmap bitmap, string filename, string foldername, Stream stream)
        {
            if (stream != null)
            {
                if (filename.ToLower().EndsWith(".jpg"))
                {
                    bitmap.ConvertToJPGStream1(stream);
                }
                else
                {
                    bitmap.WritePNG(stream);
                }

                return;
            }



            string fname = MakeFilePath(foldername, filename);
            if (!File.Exists(fname))
            {
                FileStream fileStreamSave
                     = new FileStream(fname, FileMode.Create);
                if (fname.ToLower().EndsWith(".jpg"))
                {
                    bitmap.ConvertToJPGStream1(fileStreamSave);
                }
                else
                {
                    bitmap.WritePNG(fileStreamSave);
                }
                fileStreamSave.Flush();
                fileStreamSave.Close();
            }



        }

        public static void WriteBinaryFile(string fileName, byte[] binary)
        {
            File.WriteAllBytes(fileName, binary);
            binary = null;
        }

        /// <summary>
        /// 存储流到
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="folder"></param>
        /// <param name="fileinfo"></param>
        /// <returns></returns>
        public static bool SaveByFileInfo(string fileName, string folder, FileInfo fileinfo)
        {
            string path = Config.resourcePath;//本地存储路径

            string dirfolder = path + "\\" + folder;
            string pathFolder = dirfolder + "\\" + fileName;

            if (!fileName.Contains("."))
            {
                string eex = fileinfo.Extension.ToLower();
                pathFolder += eex;
            }

            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            if (!Directory.Exists(dirfolder))
            {
                Directory.CreateDirectory(dirfolder);
            }

            if (File.Exists(pathFolder))
            {
                return true;
            }

            try
            {
                fileinfo.CopyTo(pathFolder);
                return true;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
                return false;
            }
        }

        public static bool SaveXapToStore(string fileName, string folder, byte[] data)
        {
            if (data == null || data.Length == 0)
            {
                throw new NotImplementedException("文件为空!");
            }

            string path = Config.resourcePath;//本地存储路径

            string dirfolder = path + "\\" + folder;

            try
            {
                string fileislocalpath = dirfolder + "\\" + fileName;
                WriteBinaryFile(fileislocalpath, data);
                return true;
            }

            catch (Exception)
            {
                return false;
            }
        }

        public static bool SaveDll(string fileName, byte[] data)
        {
            if (data == null || data.Length == 0)
            {
                MessageBox.Show("文件为空!");
                return false;
            }

            string localpath = string.Format(CultureInfo.InvariantCulture, "{0}{1}CALTEVO", Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), System.IO.Path.DirectorySeparatorChar);//本地存储路径

            string fileislocalpath = localpath + "\\" + fileName;

            try
            {
                WriteBinaryFile(fileislocalpath, data);
                return true;
            }

            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
            return false;
        }

        /// <summary>
        /// 保存文件至目标位置。
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="folder"></param>
        /// <param name="data"></param>
        /// <param name="isjifen">写入失败时是否抛出异常</param>
        public static void SaveFileToStore(string fileName, string folder, byte[] data,bool isjifen=false)
        {
            if (data == null || data.Length == 0)
            {
                throw new NotImplementedException("文件为空!");
            }

            string path = Config.resourcePath;//本地存储路径

            string dirfolder = path + "\\" + folder;
            string fileislocalpath = dirfolder + "\\" + fileName;

            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            if (!Directory.Exists(dirfolder))
            {
                Directory.CreateDirectory(dirfolder);
            }
            if (File.Exists(fileislocalpath))
            {
                return;
            }

            if (File.Exists(fileislocalpath.Replace(".tbi", ".png")) || File.Exists(fileislocalpath.Replace(".tbi", ".jpg")))
            {
                return;
            }

            try
            {
                WriteBinaryFile(fileislocalpath, data);


            }

            catch (Exception e)
            {
                MessageBox.Show(e.Message + "请打开[设置]进行换个位置或清理文件（请先复制备份）\n\r默认路径:" + Config.resourcePath);
                try
                {
                    File.Delete(fileislocalpath);
                }
                catch
                { }
                if (isjifen)
                {
                    throw new Exception();
                }
            }
            finally
            {
                data = null;
            }
        }

        /// <summary>
        /// 删除文件
        /// </summary>
        /// <param name="folder"></param>
        /// <param name="filename"></param>
        public static void Deletefile(string folder, string filename)
        {
            try
            {
                string path = Config.resourcePath;//本地存储路径

                string dirfolder = path + "\\" + folder;
                List<string> dels = new List<string>();
                dels.Add(dirfolder + "\\" + filename);
                dels.Add(dirfolder + "\\" + filename.Replace(".jpg", ".ttf"));
                dels.Add(dirfolder + "\\" + filename.Replace(".png", ".ttf"));
                dels.Add(dirfolder + "\\" + filename.Replace(".png", ".tbi"));
                dels.Add(dirfolder + "\\" + filename.Replace(".jpg", ".tbi"));
                dels.Add(dirfolder + "\\" + filename.Replace(".tbi", ".jpg"));
                dels.Add(dirfolder + "\\" + filename.Replace(".tbi", ".png"));

                foreach (string del in dels)
                {

                    if (File.Exists(del))
                    {
                        File.Delete(del);
                    }


                }
            }
            catch
            {


            }
        }

        /// <summary>
        /// 删除程序包文件
        /// </summary>
        public static void Deletexapfile()
        {
            try
            {

                string path = Config.resourcePath;//本地存储路径

                string delpath = path + "\\ValriLia.xap";

                if (File.Exists(delpath))
                {
                    File.Delete(delpath);
                }

            }
            catch
            {


            }
        }

        /// <summary>
        /// 备份文件
        /// </summary>
        /// <param name="folder"></param>
        /// <param name="filename"></param>
        public static string Backupfile(string folder, string filename)
        {
            try
            {
                string path = Config.resourcePath;//本地存储路径

                string dirfolder = path + "\\" + folder;
                
                string dirfolder2 = dirfolder + "\\" + filename;

                if (File.Exists(dirfolder2))
                {

                    
                    string bf = Config.resourcePath + "\\backup";
                    if (!Directory.Exists(bf))
                    {
                        Directory.CreateDirectory(bf);
                    }

                    string newpath = bf + "\\" + string.Format("{0:yyyyMMddHHmmss}{1}",
                            DateTime.Now
                    ,filename);

                    File.Copy(dirfolder2, newpath);


                    return string.Format("文件已经备份在{0},修复文件请联系客服qq:12345678", newpath);
                }
                else
                {
                    return filename + "不存在";
                }


            }
            catch (Exception e)
            {

                return filename + "备份失败!"+e.Message;
            }
        }

        /// <summary>
        /// 删除文件夹中的文件
        /// </summary>
        /// <param name="folder"></param>
        public static void Deletefiles(string folder)
        {
            try
            {
                
                string path = Config.resourcePath;//本地存储路径


                string dirfolder = path + "\\" + folder;
                System.Collections.Generic.IEnumerable<string> strresok = Directory.EnumerateFiles(dirfolder);
                foreach (string file in strresok)
                {
                    try
                    {
                        File.Delete(file);
                    }
                    catch
                    {
                    }

                }
            }

            catch
            {


            }
        }

        /// <summary>
        /// 删除文件夹内容
        /// </summary>
        /// <param name="folder"></param>
        public static void DeleteFilesAndFolders(string folder)
        {
            try
            {
                string path = Config.resourcePath;//本地存储路径

                string dirfolder = path + "\\" + folder;

                if (!Directory.Exists(dirfolder)) return;


                System.Collections.Generic.IEnumerable<string> strresok = Directory.EnumerateFiles(dirfolder);

                foreach (string file in strresok)
                {
                    File.Delete(file);
                }

                System.Collections.Generic.IEnumerable<string> strall = Directory.EnumerateDirectories(dirfolder);

                foreach (string dir in strall)
                {
                    DeleteDirectory(dir);
                }

            }

            catch
            {


            }
        }


        private static void DeleteDirectory(string path)
        {
            System.Collections.Generic.IEnumerable<string> strresok = Directory.EnumerateFiles(path);

            foreach (string file in strresok)
            {
                File.Delete(file);
            }
            System.Collections.Generic.IEnumerable<string> strall = Directory.EnumerateDirectories(path);


            foreach (string dir in strall)
            {
                DeleteDirectory(dir);
            }
            // remove directory after files have been deleted
            Directory.Delete(path);
        }

        /// <summary>
        /// 删除文件夹中的文件
        /// </summary>
        /// <param name="folder"></param>
        public static bool DeleteFolderChildren(string folder)
        {
            try
            {

                string path = Config.resourcePath;//本地存储路径

                string dirfolder = path + "\\" + folder;

                if (!Directory.Exists(dirfolder))
                {
                    return true;
                }
                else
                {
                    foreach (string file in Directory.EnumerateFiles(dirfolder))
                    {
                        File.Delete(file);
                    }
                    return true;

                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 清理存储
        /// </summary>
        public static bool CleanStorage()
        {
            return DeleteFolderChildren("serverProductResource")
                && DeleteFolderChildren("serverFolder")
                && DeleteFolderChildren("serverProduct")
                && DeleteFolderChildren("serverImage")
                && DeleteFolderChildren("image")
                && DeleteFolderChildren("temp")
                && DeleteFolderChildren("tempsplit");
        }

        public static string getfilepath(string filename, string folder)
        {
            string path = Config.resourcePath;//本地存储路径
            string dirfolder = path + "\\" + folder;
            return dirfolder + "\\" + filename;
        }

        /// <summary>
        /// 存储中是否存在
        /// </summary>
        /// <param name="imagename"></param>
        /// <returns></returns>
        internal static bool IsInStore(string imagename, string folder)
        {
            try
            {
                string path = Config.resourcePath;//本地存储路径
                string dirfolder = path + "\\" + folder;
                string fileislocalpath = dirfolder + "\\" + imagename;

                if (File.Exists(fileislocalpath))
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
        }

        /// <summary>
        /// 字体存储中是否存在
        /// </summary>
        /// <param name="fontid"></param>
        /// <returns></returns>
        internal static bool IsFontInStore(string fontid)
        {
            string path = fontid;

            if (!IsInStore(path, "fonts"))
            {
                path = fontid.Split('.').First() + ".ttf";
                return IsInStore(path, "fonts");
            }
            return true;
        }


        /// <summary>
        ///   <para>图片转换为JPG或PNG流。</para>
        /// </summary>
        ///   <param name="bitmapSource">图片。</param>
        ///   <returns></returns>
        public static Stream GetBase64Image(BitmapSource bitmapSource, bool isjpg, bool isstar = false)
        {
            WriteableBitmap writeableBitmap = null;

            if (bitmapSource.GetType() == typeof(WriteableBitmap))
            {
                writeableBitmap = bitmapSource as WriteableBitmap;
            }
            else
            {
                writeableBitmap = new WriteableBitmap(bitmapSource);
            }




            if (isstar)
            {
                writeableBitmap = writeableBitmap.ColorChange();
                isjpg = false;
            }



            Stream stream;
            if (isjpg)
            {
                stream = ConvertToJPGStream1(writeableBitmap);
                stream.Seek(0, SeekOrigin.Begin);
                writeableBitmap = null;
                return stream;
            }
            else
            {
                Stream streams = writeableBitmap.WritePNGMemoryStreamOnly();
                streams.Seek(0, SeekOrigin.Begin);
                writeableBitmap = null;
                return streams;
            }
        }

        internal static void Cleartemplayer()
        {
            LoadUtils.Deletefiles("templayer");
        }

        internal static bool doctoimages(string docfilepath, string jpgfilename)
        {
            string outputfolder = getfilepath(jpgfilename, "mett");
            CreateDir("mett\\" + jpgfilename);

            string converter = "w2p.exe";

            string command = string.Format("{0} \"{1}\" \"{2}\" \"{3}\"", converter, docfilepath, outputfolder, jpgfilename);


            string donefolder = getfilepath("a" + jpgfilename, "mett");
            command += string.Format("&&md \"{0}\"", donefolder);
            Helps.ExcuteCommand(string.Format("/c {0}", command));
            int times = 60;

            for (int i = 0; i < times; i++)
            {
                if (Directory.Exists(donefolder))
                {
                    break;
                }
                else
                {
                    Thread.Sleep(1000);

                    if (i == times - 1)
                    {
                        if (MessageBox.Show("生成图片比较慢，是否继续等待？", "请确认", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                        {
                            times += 60;
                        }
                        else
                        {
                            return false;
                        }
                    }
                }
            }

            return true;
        }

        internal static bool pdftoimages(string pdffilepath, string jpgfilename)
        {
            string outputfolder = getfilepath(jpgfilename, "mett");
            CreateDir("mett\\" + jpgfilename);
            string outputpattern = outputfolder + "\\" + jpgfilename + "%d.jpg";
            string gspath = "gswin32c.exe";
            if (!File.Exists(gspath))
            {
                gspath = "gswin64c.exe";
            }
            string command = string.Format(@"{0} -r300 -dSAFER -dBATCH -dNOPAUSE  -sDEVICE=jpeg -dGraphicsAlphaBits=4  -dDEVICEWIDTHPOINTS=960  -dDEVICEHEIGHTPOINTS=960  -dPDFFitPage -sOutputFile=""{1}"" ""{2}""", gspath, outputpattern, pdffilepath);
            string donefolder = getfilepath("a" + jpgfilename, "mett");
            command += string.Format("&&md \"{0}\"", donefolder);
            Helps.ExcuteCommand(string.Format("/c {0}", command));
            int times = 60;
            for (int i = 0; i < times; i++)
            {
                if (Directory.Exists(donefolder))
                {
                    break;
                }
                else
                {
                    Thread.Sleep(1000);
                    if (i == times - 1)
                    {
                        if (MessageBox.Show("生成图片比较慢，是否继续等待？", "请确认", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                        {
                            times += 60;
                        }
                        else
                        {
                            return false;
                        }
                    }
                }
            }

            return true;
        }

        internal static bool trimimages(string jpgfilename, string finishfolder)
        {

            string pagesfolder = getfilepath(jpgfilename, "mett");
            string outputfolder = getfilepath(finishfolder, "mett");

            string addresspath = QuarafenNative.Utility.NativeDllHP.GetCALTEVONavPath();
            string command= "set amdd=" + outputfolder + "\\&&set nav=\"" + addresspath + "\"";
            string convertcall = "call %nav%twwconvert86";

            for (int ii = 1; ii < 1000; ii++)
            {
                if (command.Length > 7500)
                {
                    MessageBox.Show(string.Format("页数太多，只取前面{0}页", ii - 1));
                    break;
                }

                string pagefile = getfilepath(jpgfilename + ii + ".jpg", "mett\\" + jpgfilename);
                if (!File.Exists(pagefile))
                {
                    break;
                }

                string trimargs = string.Format("\"{0}\" -trim +repage -resize \"{1}\" \"{2}\""
                    , pagefile, "1280x4000>", "%amdd%" + jpgfilename + ii + ".jpg");
                command += string.Format("&&{2} {0}", trimargs, "%amdd%" + jpgfilename + ii + ".jpg", convertcall);
            }

            command += string.Format("&&rd /s/q \"{0}\"", pagesfolder);
            Helps.ExcuteCommand(string.Format("/c {0}", command));

            int times = 60;

            for (int i = 0; i < times; i++)
            {
                if (!Directory.Exists(pagesfolder))
                {
                    break;
                }
                else
                {
                    Thread.Sleep(1000);
                    if (i == times - 1)
                    {
                        if (MessageBox.Show("处理图片比较慢，是否继续等待？", "请确认", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                        {
                            times += 60;
                        }
                        else
                        {
                            return false;
                        }
                    }
                }
            }
            return true;

        }
    }
}
