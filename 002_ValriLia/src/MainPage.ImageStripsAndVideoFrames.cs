/*
 * Renders a page's visual tree into horizontal strips and turns each group of layers on each page
 * into a frame description for video assembly. The two iterator methods render one strip of at
 * most perspilitpixel rows per step. Each step shifts the render up by the rows already taken and
 * yields either JPEG raster data or PNG/BMP bytes, and nothing is rendered until the caller
 * enumerates. savefranes walks one paper's layer groups by recursing on index, appends one
 * MediaFrame per group to the MediaPaper and queues ffmpeg crop commands in a string batch. After
 * the last group it selects the next paper and continues on a timer, and after the last paper it
 * hands the collected frame sets and the pending batch to createMedie.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using GeneralInterFace;
using LoginInterFace;
using Quarafen.ImageEditor;
namespace ValriLia
{
    public partial class MainPage : UserControl
    {
        #region 生成视频追加

        #region 生成图片
        /// <summary>
        /// Yields rowcount strips as FluxJpeg images, each a raster of three byte planes indexed
        /// [x, y], with alpha already flattened onto white. Because this is an iterator, each strip
        /// is rendered only when the caller asks for the next item, so pr must keep its look until
        /// enumeration ends.
        /// </summary>
        public IEnumerable<FluxJpeg.Core.Image> saveandgetjpgimages(int imgWidth, int imgHeight, int perspilitpixel, int rowcount, double scalex, double scaley, FrameworkElement pr, FrameworkElement container)
        {
            // Strip height is capped at perspilitpixel and measured in scaled pixels. Example:
            // imgHeight 1000, scaley 1 and perspilitpixel 300 give strips of 300, 300, 300 and 100
            // rows, with preheight 0, 300, 600 and 900 before each render.
            int fristheight = Math.Min(perspilitpixel, (int)(imgHeight * scaley));
            int preheight = 0;

            for (int i = 0; i < rowcount; i++)
            {
                // The bitmap width is the scaled page width; for example, imgWidth 800 with scalex
                // 0.5 gives 400 columns.
                var bitmap = new WriteableBitmap((int)(imgWidth * scalex), fristheight);
                if (scalex == 1 && scaley == 1)
                {
                    // Shifting the tree up by preheight puts the next unrendered band at row 0 of
                    // this strip-sized bitmap.
                    bitmap.Render(pr, new TranslateTransform { Y = -preheight });
                }
                else
                {
                    // CompositeTransform scales before it translates, so TranslateY is in scaled
                    // pixels, matching preheight, which sums scaled strip heights; centre 0,0
                    // scales from the top-left corner.
                    CompositeTransform t = new CompositeTransform();
                    t.TranslateX = 0;
                    t.TranslateY = -preheight;
                    t.CenterX = 0;
                    t.CenterY = 0;
                    t.ScaleX = scalex;
                    t.ScaleY = scaley;
                    bitmap.Render(pr, t);
                }
                bitmap.Invalidate();
                // The next strip's height is worked out only after this render, from the scaled
                // rows still left.
                preheight += fristheight;
                fristheight = Math.Min(perspilitpixel, (int)(imgHeight * scaley - preheight));

                // 获取其像素
                int widthl = bitmap.PixelWidth;
                int heightl = bitmap.PixelHeight;
                // Three planes (red, green, blue), each sized [width, height], in the form the
                // FluxJpeg Image constructor below takes them.
                byte[][,] pixels = new byte[3][,];
                for (int k = 0; k < 3; k++)
                {
                    pixels[k] = new byte[widthl, heightl];
                }

                // Pixels holds one ARGB int per pixel, row after row, so pixel (w, j) is at widthl
                // * j + w.
                int[] bitmappixels = bitmap.Pixels;
                for (int j = 0; j < heightl; j++)
                {
                    int lh = widthl * j;
                    for (int w = 0; w < widthl; w++)
                    {
                        int pixee = bitmappixels[lh + w];
                        // Alpha as a fraction from the top byte; it equals 1 only for byte 255,
                        // and those pixels copy their channels unchanged.
                        float alpha = ((byte)(pixee >> 24)) / 255.0f;
                        if (alpha == 1)
                        {
                            pixels[0][w, j] = ((byte)((pixee >> 16) & 0xFF));
                            pixels[1][w, j] = ((byte)((pixee >> 8) & 0xFF));
                            pixels[2][w, j] = ((byte)((pixee) & 0xFF));
                        }
                        else if (alpha > 0)
                        {
                            // WriteableBitmap pixels are premultiplied, so each channel is divided
                            // by alpha (capped at 255) and then blended over white. Example: alpha
                            // 128 (about 0.502) and red 64: 64 / 0.502 gives 127, and 127 * 0.502
                            // + 0.498 * 255 gives 190.
                            pixels[0][w, j] = ((byte)((byte)Math.Min(((pixee >> 16) & 0xFF) / alpha, 255) * alpha + (1 - alpha) * 255));
                            pixels[1][w, j] = ((byte)((byte)Math.Min(((pixee >> 8) & 0xFF) / alpha, 255) * alpha + (1 - alpha) * 255));
                            pixels[2][w, j] = ((byte)((byte)Math.Min(((pixee) & 0xFF) / alpha, 255) * alpha + (1 - alpha) * 255));
                        }
                        else
                        {
                            // Fully transparent pixels become white, so the JPEG, which has no
                            // alpha, shows white there.
                            pixels[0][w, j] = 255;
                            pixels[1][w, j] = 255;
                            pixels[2][w, j] = 255;
                        }
                    }
                }
                // The channel data has already been copied into pixels, so the bitmap can be
                // dropped before the JPEG image is built.
                bitmap.Clear();
                bitmap = null;
                //解决内存的问题这象素太费了
                if (i % 4 == 1)
                {
                    // Runs for i = 1, 5, 9 and so on: a full collection, a wait for finalizers,
                    // then a second collection to reclaim what those finalizers released.
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                    GC.Collect();
                }

                // Opaque RGB model, matching the three planes and the alpha flattened above.
                FluxJpeg.Core.ColorModel colorModel = new FluxJpeg.Core.ColorModel { colorspace = FluxJpeg.Core.ColorSpace.RGB, Opaque = true };
                FluxJpeg.Core.Image jpgimage = new FluxJpeg.Core.Image(colorModel, pixels);

                // The next strip is rendered only when the caller moves on, after it has used this
                // one.
                yield return jpgimage;
            }


        }
        #endregion





        /// <summary>
        /// Same strip walk as saveandgetjpgimages, but the render is also shifted by translatex and
        /// translatey. Each strip is yielded as encoded bytes: PNG when ispng is true, otherwise
        /// BMP. Rendering and encoding happen lazily, one strip per enumeration step.
        /// </summary>
        public IEnumerable<byte[]> saveandgetpngstream(int imgWidth, int imgHeight, int perspilitpixel, int rowcount, int translatex, int translatey, double scalex, double scaley, FrameworkElement pr, Stream filestream, int MaxParaCount = int.MinValue, bool ispng = true)
        {
            int fristheight = Math.Min(perspilitpixel, (int)(imgHeight * scaley));
            int preheight = 0;

            for (int i = 0; i < rowcount; i++)
            {
                var bitmap = new WriteableBitmap((int)(imgWidth * scalex), fristheight);
                if (scalex == 1 && scaley == 1)
                {
                    // translatey is added to the upward shift, so a negative value reads further
                    // down the page; for example, preheight 300 and translatey -50 render from
                    // page row 350.
                    bitmap.Render(pr, new TranslateTransform { Y = -preheight + translatey, X = translatex });
                    bitmap.Invalidate();
                }
                else
                {
                    CompositeTransform t = new CompositeTransform();
                    // Translation is applied after scaling, so translatex and translatey are in
                    // output pixels, not page pixels.
                    t.TranslateX = translatex;
                    t.TranslateY = -preheight + translatey;
                    t.CenterX = 0;
                    t.CenterY = 0;
                    t.ScaleX = scalex;
                    t.ScaleY = scaley;
                    bitmap.Render(pr, t);
                    bitmap.Invalidate();
                }
                preheight += fristheight;
                // As in the JPEG version, the next height comes from the scaled rows left after
                // this strip.
                fristheight = Math.Min(perspilitpixel, (int)(imgHeight * scaley - preheight));
                byte[] data;
                if (ispng)
                {
                    // Encoding runs before the bitmap reference is released, so only the byte
                    // array outlives this step.
                    data = bitmap.WriteableBitmapsToPNGBytes();
                }
                else
                {
                    data = bitmap.WriteableBitmapsToBMPBytes();
                }
                bitmap = null;
                //解决内存的问题这象素太费了
                if (i % 4 == 1)
                {
                    // Same forced collection on strips 1, 5, 9 and so on as in the JPEG version.
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                    GC.Collect();
                }
                yield return data;
            }
        }


        #endregion


        /// <summary>
        /// Builds the MediaFrame for layer group dw[index] of paper p, adds it to vp, then calls
        /// itself for the next group; after the last group it moves to the next paper or starts
        /// createMedie. parapaper carries pending crop commands by value through each call, while
        /// paraBlocks collects full batches and is shared by all calls. Because later papers run in
        /// timer callbacks, the method returns before the whole job is done.
        /// </summary>
        public void savefranes(int width, int height, FrameworkElement pr, int rowcount, List<List<ContainerBase>> dw, int index, Paper p, MediaPaper vp, string format, int mainpapercount, string parapaper, MediaFrameParas curMediaFrameParas, string firstpaperico, List<string> paraBlocks, List<string> paraBlocks1, int fps, bool ismorecolor)
        {
            // Only layers[0] decides the kind of frame; the rest of the group is touched only by
            // the visibility reset at the end.
            List<ContainerBase> layers = dw[index];
            MediaFrame frame = new MediaFrame();
            vp.Frames.Add(frame);

            // Rotation is copied from rotateangle and LayerRect to every frame, whatever the group
            // type.
            frame.RotateAngle = rotateangle;
            frame.RotateRect = LayerRect;

            // The first group is always saved as one full-page PNG, whatever its layer type.
            if (index == 0)
            {
                // The page's background music, found as a video layer's file is; none for the null media.
                vp.BGSoundFilePath = p.BGSound.ImageBrushUrl == "nullmedia" ? "" : LoadUtils.MakeFilePath("MediaResource", p.BGSound.ImageBrushUrl.Split('.').First() + p.BGSound.ImageFrom.Ext).Replace("\\", "/");
                vp.IsPlayAllTime = p.IsPlayAllTime;
                vp.AutoLoop = p.AutoLoop;
                // A GUID name keeps each capture distinct. The file is written under the mett
                // folder, while frame.FilePath holds the same name behind the mettshort prefix.
                string pngname = Guid.NewGuid() + ".png";
                string tempath = LoadUtils.MakeFilePath("mett", pngname);
                frame.FilePath = mettshort + pngname;
                using (Stream filestream = System.IO.File.Open(tempath, System.IO.FileMode.Create))
                {
                    this.savepng(width, height, perspilitpixel, rowcount, 1, 1, pr, filestream);
                    // After the page image is written, the selected paper's fill is made
                    // transparent and its brush rebuilt, so renders made afterwards no longer
                    // include that fill.
                    viewModel.SelectedPaper.Fill.TypeBrush = TypeBrush.TransParent;
                    viewModel.SelectedPaper.Fill.MakeBrush();
                }
                var rect = p.ChildrenRect;
                // Later frames add p.ChildrenRect.X and Y to their canvas positions.
                viewModel.ClipPaper(rect.X, rect.Y, rect.Width, rect.Height, rect.Width, rect.Height); //小专辑修改页面大小
            }

            else if (layers[0].GetType() == typeof(MediaContainer))
            {
                var mc = layers[0] as MediaContainer;
                var mf = mc.ForeFill;
                var mresource = mc.ForeFill.ImageFrom;

                // Audio counts only when the source has it, it is shown and the volume is not 0;
                // video counts only when the source has it and it is shown.
                frame.HasA = mresource.HasA && mf.DisplayA && mf.Volume != 0;
                frame.HasV = mresource.HasV && mf.DisplayV;

                // These flags only ever turn on: once one frame has audio or video, the media
                // paper and the current frame parameters keep it.
                vp.HasA = frame.HasA || vp.HasA;
                vp.HasV = frame.HasV || vp.HasV;

                curMediaFrameParas.HasA = curMediaFrameParas.HasA || vp.HasA;
                curMediaFrameParas.HasV = curMediaFrameParas.HasV || vp.HasV;
                frame.Volume = mf.Volume;
                frame.Animations = mc.Animations;
                frame.ToBlack = mc.Showasblack;
                if (mc.ShowSetpts)
                {
                    // A setpts of 0 is replaced by 1 before use.
                    frame.Setpts = mc.Setpts;
                    if (frame.Setpts == 0)
                        frame.Setpts = 1;
                }

                if (mc.ShowBlured && mc.BlurData != null)
                {
                    // The blur value is half the radius, to one decimal; for example, radius 9
                    // gives 4.5.
                    frame.blurValue = Math.Round(mc.BlurData.Radius / 2, 1);
                }

                // First pass: the position on the canvas, minus the border, without the page
                // offset; it is stored in re for the mask render below.
                frame.X = (int)(mc.ActualCanvaLeft - layers[0].BorderThickness);
                frame.Y = (int)(mc.ActualCanvaTop - layers[0].BorderThickness);
                var re = mc.getRectAdd2();
                frame.Width = (int)re.Width;
                frame.Height = (int)re.Height;
                // Sizes are made even and at least 2: 301 becomes 300, and 1 becomes 0 and then 2.
                if (frame.Width % 2 == 1) frame.Width -= 1;
                if (frame.Height % 2 == 1) frame.Height -= 1;
                if (frame.Width == 0) frame.Width = 2;
                if (frame.Height == 0) frame.Height = 2;
                re.X = frame.X;
                re.Y = frame.Y;
                // Second pass: the same position plus the children rectangle offset, which is what
                // the frame keeps.
                frame.X = (int)(mc.ActualCanvaLeft - layers[0].BorderThickness + p.ChildrenRect.X);
                frame.Y = (int)(mc.ActualCanvaTop - layers[0].BorderThickness + p.ChildrenRect.Y);
                // The media file is found from the part of the brush URL before the first dot plus
                // the resource's extension, under MediaResource, with forward slashes.
                frame.FilePath = LoadUtils.MakeFilePath("MediaResource", mc.ForeFill.ImageBrushUrl.Split('.').First() + mresource.Ext).Replace("\\", "/");
                frame.FrameRate = mresource.FrameRate;
                Rect re2 = new Rect();
                bool IsCropOut = false;
                frame.IsReplayChild = mc.IsReplayChild;
                frame.HasAnimation = mc.HasAnimationLayer();

                if (frame.HasV)
                {
                    // A mask image is rendered only for video frames that carry a mask, a mask
                    // image, rounded corners or partial opacity; its bounds come from re, in
                    // canvas coordinates.
                    if (mc.ShowMask || mc.ShowMaskImage || mc.CornerRadius != 0 || mc.Opacity != 1)
                    {
                        string maskpngname = Guid.NewGuid() + ".png";
                        string maskpath = LoadUtils.MakeFilePath("mett", maskpngname);
                        frame.MaskFilePath = mettshort + maskpngname;
                        this.currentlayertoImageforMediaMask(maskpath, mc, re);
                    }

                    // When the fill's size differs from the source's, re2 takes the fill's
                    // translation and size, made even as above, and the media is marked for a
                    // crop.
                    if (mresource.Height != mc.ForeFill.Height || mresource.Width != mc.ForeFill.Width)
                    {
                        re2.X = (int)mc.ForeFill.TranX;
                        re2.Y = (int)mc.ForeFill.TranY;
                        re2.Width = (int)mc.ForeFill.Width;
                        re2.Height = (int)mc.ForeFill.Height;
                        if (re2.Width % 2 == 1) re2.Width -= 1;
                        if (re2.Height % 2 == 1) re2.Height -= 1;
                        if (re2.Width == 0) re2.Width = 2;
                        if (re2.Height == 0) re2.Height = 2;
                        IsCropOut = true;
                    }
                }

                frame.ClipStartTime = mc.ForeFill.ClipStartTime;
                frame.ClipEndTime = mc.ForeFill.ClipEndTime;

                // A cut file is needed for a crop or for any trim at either end.
                if (IsCropOut || mc.ForeFill.ClipEndTime != mresource.Duration || mc.ForeFill.ClipStartTime != 0)
                {
                    // The cut's name joins the base name, the clip times, the crop rectangle and a
                    // 0, then drops the dots. Example: base abc, start 1.5, end 10 and an empty
                    // rectangle give abc1.51000000, then abc151000000 plus the extension.
                    string path = System.Linq.Enumerable.First<string>(mc.ForeFill.ImageBrushUrl.Split(new char[] { '.' })) + mc.ForeFill.ClipStartTime + mc.ForeFill.ClipEndTime + re2.X + re2.Y + re2.Width + re2.Height + 0;
                    path = path.Replace(".","")+ mresource.Ext;
                    string pathpng = LoadUtils.MakeFilePath("mett", path);
                    // A cut is queued only if its file is not on disk and no earlier frame has
                    // queued the same name, so repeated cuts of one clip produce one command.
                    if (!File.Exists(pathpng) && !cropedmedia.Contains(path))
                    {
                        cropedmedia.Add(path);
                        // CropMedia returns the command text; it is passed whether a trim and
                        // whether a crop is needed, plus the frame's audio and video flags.
                        string curpara = Helps.CropMedia(frame.FilePath, pathpng, mc.ForeFill.ClipStartTime, mc.ForeFill.ClipEndTime - mc.ForeFill.ClipStartTime, re2, mc.ForeFill.ClipEndTime != mresource.Duration || mc.ForeFill.ClipStartTime != 0, IsCropOut, frame.HasA, frame.HasV);
                        // The first command opens the batch as it is; later ones are joined with
                        // "&&ffmpeg.exe ".
                        if (parapaper == "")
                        {
                            parapaper += curpara;
                        }
                        else
                        {
                            var parapaper1 = (parapaper + "&&ffmpeg.exe " + curpara);
                            // The joined text is kept only while it is shorter than blocksize;
                            // otherwise the old batch goes to paraBlocks and this command starts a
                            // new one. Example: blocksize 8000, a batch of 7900 and a command of
                            // 200 give 7900 + 13 + 200 = 8113, so a new batch starts.
                            if (parapaper1.Length < this.blocksize)
                            {
                                parapaper = parapaper1;
                            }
                            else
                            {
                                paraBlocks.Add((parapaper).ToString());
                                parapaper = curpara;
                            }
                        }
                    }

                    // The frame now points at the cut file, whether it was queued now or earlier.
                    frame.FilePath = mettshort+path;

                }
                frame.MediaDuration = mresource.VDuration;
                frame.HasSetAnimation = true;
                frame.AudioDuration = mresource.ADuration;
                frame.AutoLoop = mc.AutoLoop;
                frame.IsXFlip = mc.showXFlip;
                frame.IsYFlip = mc.showYFlip;
                frame.CalCuteDuration = mc.GetCalCuteDuration(false);
                frame.ACalCuteDuration = frame.CalCuteDuration;
                // The media paper's duration is the longest frame duration. When setpts is shown,
                // each frame's duration is first reduced by (clip end minus clip start) times (1
                // minus setpts). Example: duration 10, an 8 s clip and setpts 0.5 give 6.
                vp.CalCuteDuration = Math.Max(mc.ShowSetpts ? (frame.CalCuteDuration - (mc.ShowSetpts ? (frame.ClipEndTime - frame.ClipStartTime) * (1 - frame.Setpts) : 0d)) : frame.CalCuteDuration, vp.CalCuteDuration);
            }

            else if (layers[0].HasSetAnimationLayer(ismainpaper))
            {
                // Animated groups: a folder whose child paper animates points at a .mov named
                // after the child paper's ID; any other animated layer is rendered to a PNG.
                string maskpngname = Guid.NewGuid() + ".png";
                bool HasChildAnimation = false;
                bool HasChildrebSetSound = false;

                if (layers[0].GetType() == typeof(FolderContainer))
                {
                    Paper childpaper = (layers[0] as FolderContainer).Child;
                    HasChildAnimation = childpaper.HasChildAnimation;
                    if (HasChildAnimation)
                    {
                        maskpngname = childpaper.ID + ".mov";
                        HasChildrebSetSound = childpaper.HasChildrebSetSound();
                        frame.IsFolderMov = true;
                        frame.IsXFlip = layers[0].showXFlip;
                        frame.IsYFlip = layers[0].showYFlip;
                        // Example: a computed 5 s becomes 5.0001.
                        frame.MediaDuration = childpaper.GetCalCuteDuration(HasChildAnimation) + 0.0001;
                    }

                }

                frame.Animations = layers[0].Animations;
                var re = layers[0].getRectAdd2();
                frame.Width = (int)re.Width;
                frame.Height = (int)re.Height;
                if (frame.Width % 2 == 1) frame.Width -= 1;
                if (frame.Height % 2 == 1) frame.Height -= 1;
                if (frame.Width == 0) frame.Width = 2;
                if (frame.Height == 0) frame.Height = 2;
                // re starts relative to the layer. Adding the canvas position gives canvas
                // coordinates, the children rectangle offset then gives the frame position, and re
                // takes the evened size.
                re.X = re.X + layers[0].ActualCanvaLeft;
                re.Y = re.Y + layers[0].ActualCanvaTop;
                frame.X = (int)(re.X + p.ChildrenRect.X);
                frame.Y = (int)(re.Y + p.ChildrenRect.Y);
                re.Width = frame.Width;
                re.Height = frame.Height;
                // A folder with child animation counts as video, with audio only if the child
                // paper has sound set; the flags spread to vp and curMediaFrameParas as in the
                // media branch.
                if (HasChildAnimation)
                {
                    frame.HasV = true;
                    frame.HasA = HasChildrebSetSound;
                    vp.HasV = frame.HasV || vp.HasV;
                    vp.HasA = frame.HasA || vp.HasA;
                    curMediaFrameParas.HasV = curMediaFrameParas.HasV || vp.HasV;
                    curMediaFrameParas.HasA = curMediaFrameParas.HasA || vp.HasA;
                    frame.IsReplayChild = (layers[0] as FolderContainer).IsReplayChild;
                    if (layers[0].ShowMask || layers[0].ShowMaskImage || layers[0].CornerRadius != 0 || layers[0].Opacity != 1)
                    {
                        string childmaskname = Guid.NewGuid() + ".png";
                        string childmaskpath = LoadUtils.MakeFilePath("mett", childmaskname);
                        frame.MaskFilePath = mettshort + childmaskname;
                        this.currentlayertoImageforMediaMask(childmaskpath, layers[0], re);
                        // After the mask render, the layer's fill brush type is put back from
                        // oldTypeBrush.
                        layers[0].Fill.TypeBrush = layers[0].oldTypeBrush;
                    }
                }
                frame.HasAnimation = layers[0].HasAnimationLayer();
                frame.HasSetAnimation = layers[0].HasSetAnimationLayer(ismainpaper);
                string maskpath = LoadUtils.MakeFilePath("mett", maskpngname);
                frame.FilePath = mettshort + maskpngname;
                // Without child animation, the layer itself is rendered into the PNG named
                // maskpngname, which is also the frame's file.
                if (!HasChildAnimation)
                {
                    this.currentlayertoImageforMediaMask(maskpath, layers[0], re);
                }
                frame.CalCuteDuration = layers[0].GetCalCuteDuration(HasChildAnimation);
                frame.ACalCuteDuration = frame.CalCuteDuration;
                // No setpts adjustment here; the page duration is simply the largest frame
                // duration so far.
                vp.CalCuteDuration = Math.Max(frame.CalCuteDuration, vp.CalCuteDuration);

            }

            else
            {
                // A fresh GUID name is used for each static group, so each group gets its own page
                // capture.
                string pngname = Guid.NewGuid() + ".png";
                string maskpath = LoadUtils.MakeFilePath("mett", pngname);
                frame.FilePath = mettshort + pngname;
                frame.Animations = layers[0].Animations;
                using (Stream filestream = System.IO.File.Open(maskpath, System.IO.FileMode.Create))
                {

                    // This group has no media or animation, so the whole page is captured offset
                    // by the children rectangle. With ten arguments this calls the void overload in
                    // MainPage.cs, which writes the PNG to filestream.
                    this.saveandgetpngstream(width, height, perspilitpixel, rowcount, (int)viewModel.SelectedPaper.ChildrenRect.X, (int)viewModel.SelectedPaper.ChildrenRect.Y, 1, 1, pr, filestream);
                }

            }

            foreach (var item in layers)
            {
                // Every layer of the group is collapsed for ShowBeforeMediaSave once its frame is
                // saved.
                item.ShowBeforeMediaSave = System.Windows.Visibility.Collapsed;
            }

            // Groups of the same paper are handled by direct recursion, one call per group,
            // passing the updated parapaper along.
            if (index + 1 < Helps.Count(dw))
            {

                this.savefranes(width, height, pr, rowcount, dw, index + 1, p, vp, format, mainpapercount, parapaper, curMediaFrameParas, firstpaperico, paraBlocks, paraBlocks1, fps, ismorecolor);
            }
            else
            {

                // When p sits at index mainpapercount - 1 or later and is not last, the next paper
                // is handled as a child paper with its own MediaFrameParas in
                // ChildMediaframeparass. Otherwise the next paper's media paper joins
                // Mediaframeparas.
                if (viewModel.Papers.IndexOf(p) >= mainpapercount - 1 && viewModel.Papers.Last() != p)
                {
                    int index1 = viewModel.Papers.IndexOf(p);
                    p = viewModel.Papers[index1 + 1];
                    // The next paper is selected first, and its canvas is fetched from PaperLBX
                    // inside the 200 ms callback, after the selection has changed.
                    viewModel.SelectedPaper = p;
                    Loader.ShowInfo("抓取图层中，请稍候。。。", 100);
                    UIHelper.SetTimeout(200, () =>
                    {
                        var container = this.GetClickedItem(this.PaperLBX.ItemContainerGenerator.ContainerFromItem(p), typeof(Canvas));
                        FrameworkElement pr1 = container as Canvas;
                        // Child papers can differ in size, so width and height are read from the
                        // paper and made even, and rowcount is recounted, rounding up. Example:
                        // height 1000 and perspilitpixel 300 give 3 full strips plus one, so 4.
                        width = (int)viewModel.SelectedPaper.Width;
                        height = (int)viewModel.SelectedPaper.Height;
                        if (width % 2 == 1) width--;
                        if (height % 2 == 1) height--;
                        int modheight = height % perspilitpixel;
                        if (modheight == 0)
                        {
                            rowcount = height / perspilitpixel;
                        }
                        else
                        {
                            rowcount = height / perspilitpixel + 1;
                        }
                        var dw1 = MainPage.splitcontainers();
                        MediaPaper vp1 = new MediaPaper(width, height);
                        if (this.ChildMediaframeparass == null)
                        {
                            this.ChildMediaframeparass = new List<MediaFrameParas>();
                        }
                        MediaFrameParas cur = new MediaFrameParas(width, height, p.ID);
                        this.ChildMediaframeparass.Add(cur);
                        // The child's media paper records the duration of its parent's media
                        // paper, found by ParentPaperIndex in Mediaframeparas.
                        vp1.ParentCalCuteDuration = Mediaframeparas.MediaPapers[p.ParentPaperIndex].CalCuteDuration;
                        cur.MediaPapers.Add(vp1);
                        vp1.MinPositionforMp4 = p.MinPositionforMp4;
                        this.savefranes(width, height, pr1, rowcount, dw1, 0, p, vp1, format, mainpapercount, parapaper, cur, firstpaperico, paraBlocks, paraBlocks1, fps, ismorecolor); //新的视频流
                    });
                }
                else
                {
                    // Next main paper: it reuses width, height and rowcount from this call.
                    if (viewModel.Papers.Last() != p)
                    {
                        int index1 = viewModel.Papers.IndexOf(p);
                        p = viewModel.Papers[index1 + 1];
                        viewModel.SelectedPaper = p;
                        Loader.ShowInfo("抓取图层中，请稍候。。。", 100);
                        UIHelper.SetTimeout(200, () =>
                        {
                            var container = this.GetClickedItem(this.PaperLBX.ItemContainerGenerator.ContainerFromItem(p), typeof(Canvas));
                            FrameworkElement pr1 = container as Canvas;
                            var dw1 = MainPage.splitcontainers();
                            MediaPaper vp1 = new MediaPaper(width, height);
                            // Its media paper is added to Mediaframeparas, which is then passed as
                            // curMediaFrameParas for its frames.
                            Mediaframeparas.MediaPapers.Add(vp1);
                            this.savefranes(width, height, pr1, rowcount, dw1, 0, p, vp1, format, mainpapercount, parapaper, this.Mediaframeparas, firstpaperico, paraBlocks, paraBlocks1, fps, ismorecolor);
                        });
                    }
                    else
                    {
                        // No paper is left, so the final step is deferred by 512 ms rather than
                        // called directly.
                        Loader.ShowInfo("生成视频中，请稍候。。。", 100);
                        UIHelper.SetTimeout(512,
                           () =>
                           {
                               // This runs only after the last paper's last group; the crop commands still in
                               // parapaper lead the first block of commands.
                               this.createMedie(format, this.Mediaframeparas, this.ChildMediaframeparass, "Tempfolder", parapaper);
                           });
                    }
                }


            }
        }
    }
}
