/*
 * Holds one PSD layer record as a mutable set of fields: bounds and blend settings, two mask
 * rectangles, raw tagged blocks with the values interpreted from them, per-channel pixel planes
 * and group children. LayerTags.Interpret fills Name, DividerType, TextInfo and the vector, fill
 * and adjustment fields from TaggedBlocks. LayerTreeBuilder fills Children, and decoding writes
 * PixelStep. TryGetMaskChannel picks the mask channel and rectangle that the pixel combiner
 * applies. ReleasePixels and ReleaseAllData drop heavy buffers, while bounds, flags, names,
 * Children and the channel list itself stay readable.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using ValriLia.PSDImport.Tags;

namespace ValriLia.PSDImport.Core
{
    /// <summary>PSD 图层记录 + 像素数据。</summary>
    internal sealed class PsdLayer
    {
        /// <summary>
        /// Layer bounds in document pixels, with right and bottom exclusive, so W and H are plain
        /// differences; GetMaskValues maps layer pixels to mask pixels through Left and Top.
        /// </summary>
        public int Top, Left, Bottom, Right;
        public byte Clipping;                    // 0 = base, 1 = non-base
        public bool IsBackground;

        public string BlendModeKey = "norm";
        public byte Opacity = 255;               // 0–255
        public byte FillOpacity = 255;           // 来自 iOpa 块
        public bool Visible = true;

        // 图层蒙版
        public bool HasMask;
        /// <summary>
        /// Rectangle of mask channel -2 in document coordinates; GetMaskValues subtracts MaskLeft
        /// and MaskTop from document coordinates to index that channel's data.
        /// </summary>
        public int MaskTop, MaskLeft, MaskBottom, MaskRight;
        /// <summary>
        /// Value used for pixels outside the mask rectangle, before any inversion.
        /// </summary>
        public byte MaskDefaultColor;
        /// <summary>
        /// Bit 0b10 here disables every mask in TryGetMaskChannel, including channel -3; bit 0b100
        /// makes GetMaskValues invert the values.
        /// </summary>
        public byte MaskFlags;

        // 矢量蒙版原始数据 (vmsk / vsms)
        public byte[] VmskData;
        /// <summary>
        /// A vsms block also fills VmskData when no vmsk has been seen, and a vmsk block always
        /// overwrites it, so VmskData holds vmsk when both exist.
        /// </summary>
        public byte[] VsmsData;
        public Lfx2Info VectorStroke;
        public Lfx2Info VectorContentFill;
        public bool HasPathText;
        public List<Point[]> PathTextSegments;   // 路径文字的三次贝塞尔段（已套 Transform）
        /// <summary>
        /// A vscg solid colour is written here only while this is still empty; a SoCo block always
        /// replaces it.
        /// </summary>
        public Color? VectorFillColor;           // SoCo / vscg 纯色矢量填充

        // 渐变填充 (GdFl) / 图案填充 (PtFl)
        public Lfx2Info GradientFill;
        public Lfx2Info PatternFill;

        // Real User Mask
        public bool HasRealMask;
        /// <summary>
        /// Rectangle of mask channel -3; used instead of the -2 rectangle only when
        /// TryGetMaskChannel selects channel -3.
        /// </summary>
        public int RealMaskTop, RealMaskLeft, RealMaskBottom, RealMaskRight;
        public byte RealMaskDefaultColor;
        /// <summary>
        /// Bit 0x10 must be set here, together with HasRealMask, for channel -3 to be chosen.
        /// </summary>
        public byte RealMaskFlags;

        public string PascalName;                // Pascal 字符串，用于分组匹配
        public string Name;                      // luni 优先，空则退化到 PascalName

        /// <summary>Section Divider: 0=普通, 1=打开组, 2=打开组(反向), 3=关闭分隔行。</summary>
        public int DividerType;

        // 文字图层（TySh）
        public TyShInfo TextInfo;

        // 图层样式（lfx2）— 原始数据 + 解析结果
        public byte[] Lfx2Data;
        /// <summary>
        /// An lfx2 block always replaces this; an lfxs block fills it only while it is still null,
        /// so lfx2 wins in either order.
        /// </summary>
        public Lfx2Info Lfx2Info;

        // 调整图层（levl/curv 等）
        public bool IsAdjustmentLayer;
        public string AdjustmentKey;
        public byte[] AdjustmentData;
        public List<PsdLayer> AdjustmentChain; // 前序连续的调整图层，与本层合成

        /// <summary>分组图层的子图层（非分组为 null）。</summary>
        public List<PsdLayer> Children;

        /// <summary>图层所有附加块（luni / TySh / SoCo / ...）。</summary>
        public List<PsdTagBlock> TaggedBlocks = new List<PsdTagBlock>();

        /// <summary>图层的各通道，按出现顺序。</summary>
        public List<PsdChannel> Channels = new List<PsdChannel>();

        /// <summary>
        /// Example: Left=10 and Right=15 give W=5; with PixelStep=2, PixelW rounds up to 3, the
        /// same column count PsdRleDecoder.DownsamplePlane produces.
        /// </summary>
        public int W => Right - Left;
        public int H => Bottom - Top;

        /// <summary>像素下采样步长（1=原始精度）。解码时写入。</summary>
        public int PixelStep = 1;

        /// <summary>下采样后的像素宽度（PixelStep=1 等价 W）。</summary>
        public int PixelW => PixelStep == 1 ? W : (W + PixelStep - 1) / PixelStep;
        /// <summary>下采样后的像素高度（PixelStep=1 等价 H）。</summary>
        public int PixelH => PixelStep == 1 ? H : (H + PixelStep - 1) / PixelStep;

        /// <summary>释放像素缓冲区，保留元数据（投影/对齐/元素数据需要读）。</summary>
        public void ReleasePixels()
        {
            // Only the buffers are cleared; the channel objects and their ids stay, so HasPixels
            // still reports true afterwards because it checks ids, not data.
            foreach (var ch in Channels)
                ch.Data = null;
        }

        /// <summary>释放所有内存密集型数据（像素 + TagBlock + LFX + 向量数据），画布构建后调用。</summary>
        public void ReleaseAllData()
        {
            // Bounds, names, flags, DividerType, Children and the Channels list are kept, so the
            // tree and layout data stay usable once the heavy data is gone.
            ReleasePixels();
            TaggedBlocks.Clear();
            TextInfo = null;
            Lfx2Data = null;
            Lfx2Info = null;
            VmskData = null;
            VsmsData = null;
            VectorStroke = null;
            VectorContentFill = null;
            PathTextSegments = null;
            GradientFill = null;
            PatternFill = null;
            AdjustmentData = null;
            AdjustmentChain = null;
        }

        /// <summary>
        /// 找到用于渲染的蒙版通道，考虑蒙版禁用标志位。
        /// Flag bit 1 = 蒙版禁用；bit 2 = 颜色反转。
        /// 通道 -3 满足条件时优先，否则返回通道 -2。
        /// </summary>
        public bool TryGetMaskChannel(out PsdChannel ch, out int maskLeft, out int maskTop,
                                       out byte defColor, out byte flags)
        {
            // Outputs are reset first, so a false result always comes with a null channel and zero
            // values.
            ch = null; maskLeft = maskTop = 0; defColor = 0; flags = 0;
            // The disable bit is read only from MaskFlags, and it blocks channel -3 as well as -2.
            if ((MaskFlags & 0b10) != 0) return false;

            // 收集通道 -2 和 -3
            PsdChannel chVector = null, chUser = null;
            // If an id appears more than once, the last channel with that id is kept.
            foreach (var c in Channels)
            {
                if (c.Id == -2) chVector = c;
                else if (c.Id == -3) chUser = c;
            }

            // 通道 -3 优先
            if (chUser != null && HasRealMask && (RealMaskFlags & 0b10000) != 0)
            {
                // Channel -3 takes the real-mask rectangle, default and flags, so its inversion
                // bit comes from RealMaskFlags rather than MaskFlags.
                ch = chUser;
                maskLeft    = RealMaskLeft;
                maskTop     = RealMaskTop;
                defColor    = RealMaskDefaultColor;
                flags       = RealMaskFlags;
                return true;
            }

            // Fallback: 通道 -2
            if (chVector != null)
            {
                // The fallback needs only the presence of channel -2; HasMask is not checked.
                ch = chVector;
                maskLeft    = MaskLeft;
                maskTop     = MaskTop;
                defColor    = MaskDefaultColor;
                flags       = MaskFlags;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Divider types 1 and 2 both open a group, and type 3 closes one; LayerTreeBuilder relies
        /// on these three properties.
        /// </summary>
        public bool IsGroup       => DividerType == 1 || DividerType == 2;
        public bool IsClosingDivider => DividerType == 3;
        public bool IsTextLayer   => TextInfo != null;

        /// <summary>带有像素数据的图层:
        /// 颜色通道或透明通道(-1)。仅有图层蒙版不算像素。</summary>
        public bool HasPixels
        {
            get
            {
                // Colour channels have ids 0 and up and -1 is transparency; mask ids -2 and -3 do
                // not count, so a layer with only a mask reports false.
                foreach (var c in Channels)
                    if (c.Id >= 0 || c.Id == -1) return true;
                return false;
            }
        }
    }

    /// <summary>PSD 图层附加块（luni / TySh / SoCo 等）的原始字节。</summary>
    internal sealed class PsdTagBlock
    {
        public string Key;
        public byte[] Data;
        /// <summary>
        /// Position in the file, kept separately from Data, which holds the bytes themselves.
        /// </summary>
        public long DataOffset;     // 块数据在 PSD 文件中的绝对起始偏移
    }
}
