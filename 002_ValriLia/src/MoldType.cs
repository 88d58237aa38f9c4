/*
 * Describes one paper template: its size, unit, resolution, bleed margin, title and lists of
 * reference-line positions. The constructor defaults to 90×54 毫米 at 300 DPI with no margin.
 * PaperWidth and PaperHeight add the margin on both sides. For 毫米 they convert the result to
 * pixels with GlobalConfig.MMTOPX; for any other unit they return the sum unchanged. GG builds the
 * size label. PaperWidth1 and PaperHeight1 give the raw sums in the template's own unit.
 */
using System.Collections.Generic;
using GeneralInterFace;
using System.Runtime.Serialization;

namespace ValriLia
{
    [DataContract]
    public class MoldType
    {

        public MoldType()
        {
            this.Width = 90;
            this.Height = 54;
            this.DW = "毫米";
            this.DPI = 300;
            this.Margin = 0;
            this.IsResetable = true;
            this.Title = "我的文件";
            // Both reference-line lists start empty rather than null, so callers can add to them
            // at once.
            XReferLines = new List<double>();
            YReferLines = new List<double>();
        }

        [DataMember]
        public double Width { get; set; }

        [DataMember]
        public double Height { get; set; }

        [DataMember]
        public double Margin { get; set; }

        [DataMember]
        public string DW { get; set; }

        [DataMember]
        public int DPI { get; set; }

        [DataMember]
        public bool IsResetable { get; set; }

        [DataMember]
        public string Title { get; set; }

        /// <summary>
        /// The unit test is an exact string match on 毫米. With Width 90, Margin 3 and DPI 300,
        /// MMTOPX receives 96.
        /// </summary>
        public double PaperWidth
        {
            get
            {
                if(DW!="毫米"){
                    return Width + Margin * 2;
                }
                return GlobalConfig.MMTOPX(DPI, Width + Margin * 2);
            }
        }

        public double PaperHeight
        {
            get
            {
                if (DW != "毫米")
                {
                    return Height + Margin * 2;
                }
                return GlobalConfig.MMTOPX(DPI, Height + Margin * 2);
            }
        }

        /// <summary>
        /// Size label. The defaults give "90×54毫米 出血0". Templates in any other unit drop the 出血
        /// part and show only width×height and the unit.
        /// </summary>
        public string GG
        {
            get
            {
                if (DW != "毫米")
                {
                    return string.Format("{0}×{1}{2}", Width, Height, DW);
                }
                return string.Format("{0}×{1}{2} 出血{3}", Width, Height, DW, Margin);
            }
        }
        [DataMember]
        public List<double> XReferLines { get; set; }

        [DataMember]
        public List<double> YReferLines { get; set; }


        /// <summary>
        /// Always the raw sum in the template's own unit, with no pixel conversion, whatever DW
        /// holds.
        /// </summary>
        public double PaperWidth1
        {
            get
            {
                return Width + Margin * 2;

            }
        }

        public double PaperHeight1
        {
            get
            {
                return Height + Margin * 2;
            }
        }
    }
}
