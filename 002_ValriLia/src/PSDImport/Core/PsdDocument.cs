/*
 * Holds a parsed PSD: header fields, resource blocks, a flat layer list plus the rebuilt tree, and
 * the composite raster, together with the machinery that loads layer pixels only when asked.
 * OpenLazyAccess must run before EnsureLayerPixels or GetLayerPixels. Those methods seek to each
 * channel's recorded file offset, decode raw, RLE or ZIP data into a byte plane, and downsample
 * very large mask-free layers. GetLayerPixels then combines the channels into ARGB, retrying at
 * coarser steps when memory runs out. It applies the adjustment chain, vector fill colour and fill
 * opacity in that order. CloseLazyAccess and ReleaseAll drop the stream and the pixel memory
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;

namespace ValriLia.PSDImport.Core
{
    /// <summary>
    /// 单个图层/通道的像素数据
    /// </summary>
    internal sealed class PsdChannel
    {
        /// <summary>通道 ID：0 红 / 1 绿 / 2 蓝 / -1 透明 / -2 图层蒙版 / -3 真实图层蒙版</summary>
        public int Id;
        /// <summary>解码后的平面字节（每像素 1 字节）。可能被释放，访问前确保 EnsureLayerPixels</summary>
        public byte[] Data;
        /// <summary>通道实际宽（蒙版通道与图层可不同尺寸）</summary>
        public int Width;
        /// <summary>
        /// Together with Width, LoadChannel overwrites this with the reduced plane size when the
        /// layer's PixelStep exceeds 1. Example: 1000 rows at step 4 become 250.
        /// </summary>
        public int Height;
        /// <summary>通道原始数据字节长度（供惰性读取用）</summary>
        public int PendingLength;
        /// <summary>0=原始 1=RLE 2=ZIP 3=ZIP 预测</summary>
        public short Compression;
        /// <summary>通道数据在文件中的起始字节偏移（含压缩方式的 2 字节头，供惰性读取 Seek 用）</summary>
        public long DataOffset;
        /// <summary>RLE 行长度表（解码前存放）</summary>
        public ushort[] RowLens;
        /// <summary>通道尺寸 0×0（如填充图层），无像素数据</summary>
        public bool IsEmpty;
    }

    /// <summary>
    /// 已解析的 PSD 文件（五段结构 + 图层树）
    /// </summary>
    internal sealed class PsdDocument
    {
        // ---- L1：文件头 ----
        public int Width;
        public int Height;
        public double Dpi = 72.0; // PS 图像资源 1005 的水平分辨率；缺失时按 PS 默认 72
        public short ChannelCount;   // 合成图通道数（含 alpha）
        public short Depth;          // 每通道位数
        public PsdColorMode ColorMode;

        // ---- L3：图像资源块 ----
        public bool CompositeOnly;   // 用户开启了「最大兼容性」，图层全报废，导入合成扁平图

        /// <summary>
        /// One raw byte block per entry. ReleaseAll sets the list to null rather than clearing it.
        /// </summary>
        public List<byte[]> PatternResources = new List<byte[]>();

        /// <summary>Type Tool (Txt2) 块载荷（EngineData 结构，用于路径文字检测）</summary>
        public byte[] Txt2Data;

        // ---- L4：图层与蒙版信息 ----
        /// <summary>含各种填充层、文字层等，不含合成图</summary>
        public List<PsdLayer> Layers = new List<PsdLayer>();
        /// <summary>还原后的顶层图层/组</summary>
        public List<PsdLayer> RootLayers;

        // ---- L5：图像数据（合成图） ----
        /// <summary>ARGB 平面数组，长度 = Width × Height</summary>
        public int[] CompositePixels;

        // ================= 懒加载支持 =================
        // 流式模式（导入按钮调用）：保持磁盘文件流打开，按图层惰性读像素，峰值内存 O(单图层)。
        // 兼容模式：HoldStream 为调用方持有的流，保持打开。
        internal Func<Stream> StreamFactory;   // 流式模式：每次调用打开一个新的只读流
        internal Stream HoldStream;            // 兼容模式：调用方拥有的流，收尾不关闭
        private Stream _lazyStream;            // 导入构建期间打开的像素读取流
        /// <summary>
        /// Reader over _lazyStream. LoadChannel throws while this is null, so channels can only
        /// load between OpenLazyAccess and CloseLazyAccess.
        /// </summary>
        private PsdBigEndianReader _lazyReader;
        /// <summary>
        /// Set by the first EnsureLayerPixels call, so every layer's downsample step is chosen
        /// once, before the first lazy channel decode.
        /// </summary>
        private bool _stepResolved;

        /// <summary>导入构建开始前打开惰性读取流</summary>
        internal void OpenLazyAccess()
        {
            // Repeated calls do nothing while a stream is already open.
            if (_lazyStream != null) return;
            if (HoldStream != null)
            {
                _lazyStream = HoldStream;
                // Rewinds the shared stream; every channel load still seeks to its own absolute
                // offset.
                _lazyStream.Position = 0;
            }
            else if (StreamFactory != null)
            {
                // If the factory throws, no reader is created, and the failure only surfaces later
                // as InvalidOperationException from LoadChannel.
                try { _lazyStream = StreamFactory(); }
                catch { _lazyStream = null; }
            }
            if (_lazyStream != null)
                _lazyReader = new PsdBigEndianReader(_lazyStream);
        }

        /// <summary>构建收尾时关闭惰性流（兼容模式不关，调用方可能还在后续操作）</summary>
        internal void CloseLazyAccess()
        {
            if (_lazyReader != null) { _lazyReader.Dispose(); _lazyReader = null; }
            // The reference check separates a factory-opened stream, which is disposed here, from
            // HoldStream.
            if (_lazyStream != null && !ReferenceEquals(_lazyStream, HoldStream))
            {
                try { _lazyStream.Dispose(); } catch { }
            }
            _lazyStream = null;
            CompositePixels = null;   // 合成栅格回退专用，用完即释
        }

        /// <summary>释放全部像素与集合引用</summary>
        internal void ReleaseAll()
        {
            CloseLazyAccess();
            if (Layers != null)
            {
                foreach (PsdLayer l in Layers)
                    if (l != null) l.ReleaseAllData();
                // Replaced with an empty list rather than null, so code that later loops over
                // Layers keeps working.
                Layers = new List<PsdLayer>();
            }
            RootLayers = null;
            Txt2Data = null;
            PatternResources = null;
        }

        /// <summary>确保图层像素已解码到内存（懒加载按需读取并解压）</summary>
        internal void EnsureLayerPixels(PsdLayer layer)
        {
            if (layer == null) return;
            if (!_stepResolved)
            {
                _stepResolved = true;
                foreach (PsdLayer l in Layers) ResolveLayerStep(l);
            }
            // ResolveLayerStep already skips masked layers; this also resets any step above 1 that
            // was set by other code before the masked layer's channels load.
            if (layer.PixelStep > 1 && layer.HasMask)
                layer.PixelStep = 1;      // 蒙版严禁降采样，永远按满精度
            foreach (PsdChannel ch in layer.Channels)
                if (!ch.IsEmpty && ch.Data == null) LoadChannel(layer, ch);
        }

        /// <summary>释放图层解码后的通道数据</summary>
        internal void ReleaseLayerPixels(PsdLayer layer)
        {
            if (layer != null) layer.ReleasePixels();
        }

        /// <summary>把图层像素组合为 ARGB 数组（自动解码通道 + 色彩空间转换）。含蒙版裁切。</summary>
        internal int[] GetLayerPixels(PsdLayer layer)
        {
            return GetLayerPixels(layer, true);
        }

        /// <summary>
        /// 合成图层像素。
        /// applyMask：true=应用矢量/真实蒙版裁切（默认预览）。
        ///            false=只做色彩空间转换，不裁切蒙版。
        /// 内存不足时（无蒙版图层）自动加倍降采样步长重试。
        /// </summary>
        internal int[] GetLayerPixels(PsdLayer layer, bool applyMask)
        {
            EnsureLayerPixels(layer);
            int[] px;
            int tries = 0;
            while (true)
            {
                try { px = PsdPixelCombiner.CombineLayer(layer, ColorMode, applyMask); break; }
                catch (OutOfMemoryException)
                {
                    // Masked layers rethrow at once. Otherwise the step doubles on each failure,
                    // for at most five retries and never past 64. Example: starting at step 1, the
                    // retries use 2, 4, 8, 16 and 32; starting at 4, they stop after 64.
                    if (layer.HasMask || layer.PixelStep >= 64 || tries >= 5) throw;
                    // Old planes are dropped and collected first, so the reload at the coarser
                    // step has room.
                    layer.ReleasePixels();
                    GC.Collect();
                    layer.PixelStep *= 2;
                    PsdImportLog.Info("内存不足: \"" + layer.Name + "\" 自动降采样 1/" + layer.PixelStep + " 重试");
                    EnsureLayerPixels(layer);
                }
                tries++;
            }
            // 应用调整链
            ValriLia.PSDImport.Builders.AdjustmentApplier.ApplyChain(layer, px);
            // The vector fill runs before fill opacity. ApplyFillOpacity returns early when a
            // vector fill colour exists, so opacity is scaled in only once.
            ApplyVectorFillColor(layer, px);   // 有矢量填充色时替换 RGB
            ApplyFillOpacity(layer, px);       // 图层 fillOpacity != 255 压 alpha 通道
            return px;
        }

        /// <summary>无矢量填充色时：把 fillOpacity (0~255) 压到各像素的 alpha 与 RGB 上。</summary>
        private static void ApplyFillOpacity(PsdLayer layer, int[] pixels)
        {
            // Skipped when a vector fill is present, because ApplyVectorFillColor has already
            // folded opacity into alpha.
            if (layer.FillOpacity >= 255 || layer.VectorFillColor.HasValue || pixels == null) return;
            int f = layer.FillOpacity;
            for (int i = 0; i < pixels.Length; i++)
            {
                int a = (pixels[i] >> 24) & 0xFF;
                if (a == 0) continue;
                // RGB is scaled along with alpha. Example: with f = 128, pixel 0xFF804020 becomes
                // alpha 128 with RGB 0x40, 0x20, 0x10.
                a = a * f / 255;
                int c = pixels[i] & 0xFFFFFF;
                int r = ((c >> 16) & 0xFF) * f / 255;
                int g = ((c >> 8) & 0xFF) * f / 255;
                int b = (c & 0xFF) * f / 255;
                pixels[i] = (a << 24) | (r << 16) | (g << 8) | b;
            }
        }

        /// <summary>把 layer.VectorFillColor 叠到合成栅格上：各像素 alpha 先乘 fillOpacity，
        /// RGB 替换为填充色并按 alpha 预乘。</summary>
        private static void ApplyVectorFillColor(PsdLayer layer, int[] pixels)
        {
            if (!layer.VectorFillColor.HasValue || pixels == null) return;
            System.Windows.Media.Color c = layer.VectorFillColor.Value;
            int r = c.R, g = c.G, b = c.B;
            int opacity = layer.FillOpacity;   // 0~255
            for (int i = 0; i < pixels.Length; i++)
            {
                int p = pixels[i];
                int a = (p >> 24) & 0xFF;
                if (opacity != 255) a = a * opacity / 255;   // 合成时乘上 fillOpacity
                if (a == 0) continue;
                // premultiplied: R' = a × R / 255 ；保持 a 通道原样（已含不透明度缩放）
                int nr = (r * a) / 255, ng = (g * a) / 255, nb = (b * a) / 255;
                // Only the raster's alpha survives; the colour comes from the fill. Example: fill
                // R 200 at alpha 128 stores R 100.
                pixels[i] = (a << 24) | (nr << 16) | (ng << 8) | nb;
            }
        }

        // ---- 阅读 / 内存优化 ----
        /// <summary>超过 4800 万像素的无蒙版图层按 2 的幂增大降采样步长，直到不超过 1600 万像素（最多 1/64）</summary>
        private static void ResolveLayerStep(PsdLayer layer)
        {
            if (layer.HasMask) return;
            // Computed in long because width × height of a huge layer can exceed int.
            long area = (long)layer.W * layer.H;
            if (area <= 48000000L) return;
            int step = 1;
            long maxPixels = 16000000L;
            // Ceiling division sizes the reduced plane. Example: a 10000×8000 layer (80M pixels)
            // gives 5000×4000 = 20M at step 2, still above 16M, then 2500×2000 = 5M at step 4.
            while ((long)((layer.W + step - 1) / step) * ((layer.H + step - 1) / step) > maxPixels && step < 64)
                step *= 2;
            if (step > 1)
            {
                layer.PixelStep = step;
                PsdImportLog.Info("超大图层 \"" + layer.Name + "\" " + layer.W + "x" + layer.H +
                                  " 降采样 1/" + step + " 导入（内存保护，逻辑尺寸不变）");
            }
        }

        private void LoadChannel(PsdLayer layer, PsdChannel ch)
        {
            if (_lazyReader == null) throw new InvalidOperationException("通道数据未加载且懒加载流不可用（OpenLazyAccess 未调用）");

            int cw, ch2;
            // Mask channels are sized by their own rectangle rather than the layer bounds. A -3
            // channel on a layer without a real mask falls back to the layer size.
            if (ch.Id == -2)
            { cw = Math.Max(0, layer.MaskRight - layer.MaskLeft); ch2 = Math.Max(0, layer.MaskBottom - layer.MaskTop); }
            else if (ch.Id == -3 && layer.HasRealMask)
            { cw = Math.Max(0, layer.RealMaskRight - layer.RealMaskLeft); ch2 = Math.Max(0, layer.RealMaskBottom - layer.RealMaskTop); }
            else
            { cw = layer.W; ch2 = layer.H; }
            int planeSize = checked(cw * ch2);          // 平面字节数（尺寸乘积越界即报错）

            _lazyReader.Seek(ch.DataOffset);            // 通道数据在文件中的起始偏移（含压缩方式的 2 字节头）
            byte[] data;
            if (ch.Compression == 0)                    // 原始无压缩
            {
                int payload = ch.PendingLength - 2;    // 数据 = 总长 − 2 字节压缩方式头
                if (payload < 0) payload = 0;
                int expected = planeSize;
                data = new byte[expected];
                if (payload > 0)
                {
                    // A short payload leaves the tail of the plane zero-filled; a longer one is
                    // cut to the plane size.
                    int copy = Math.Min(expected, payload);
                    Buffer.BlockCopy(_lazyReader.ReadBytes(copy), 0, data, 0, copy);
                }
            }
            else if (ch.Compression == 2 || ch.Compression == 3) // ZIP / ZIP 预测
            {
                int payload = ch.PendingLength - 2;
                if (payload < 0) payload = 0;
                byte[] zipData = payload > 0 ? _lazyReader.ReadBytes(payload) : new byte[0];
                try
                {
                    // The flag selects the prediction variant used for compression 3.
                    data = PsdZipDecoder.DecodePlane(zipData, cw, ch2, ch.Compression == 3);
                }
                catch (Exception ex)
                {
                    PsdImportLog.Error("ZIP 通道解码失败（图层 \"" + layer.Name + "\" 通道" + ch.Id + " 按空平面处理）", ex);
                    // The failure is logged and an all-zero plane of the expected size is
                    // substituted, so the import continues.
                    data = new byte[planeSize];
                }
            }
            else if (ch.Compression == 1)               // RLE（当前版本主流）
            {
                // Uses the RowLens table stored at parse time instead of PendingLength. The
                // decoder reads from the raw stream rather than through the reader.
                data = PsdRleDecoder.DecodePlaneFromStream(_lazyStream, ch.RowLens, cw, ch2);
            }
            else
            {
                throw new NotSupportedException("图层通道压缩方式 " + ch.Compression + " 暂不支持");
            }

            // Downsampling runs after a full-resolution decode, so each channel briefly needs cw ×
            // ch2 bytes even when stepped.
            if (layer.PixelStep > 1)
            {
                data = PsdRleDecoder.DownsamplePlane(data, cw, ch2, layer.PixelStep);
                ch.Width = (cw + layer.PixelStep - 1) / layer.PixelStep;
                ch.Height = (ch2 + layer.PixelStep - 1) / layer.PixelStep;
            }
            ch.Data = data;
        }
    }
}
