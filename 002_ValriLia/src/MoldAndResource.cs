/*
 * Data-contract types for a design template. MoldAndResource pairs a Mold with its MoldResources,
 * and a Mold holds a MoldInfo, an optional cover Paper and a PapersTemplate. Every constructor
 * creates a fresh MoldInfo and builds the template from one of four sources: a default 1080 by
 * 1920 size at the current global DPI, a MoldType, explicit dimensions, or a Paper. The two
 * internal methods pass their work on to the template.
 */
using System;
using System.Runtime.Serialization;
using GeneralInterFace;

namespace ValriLia
{
	[DataContract]
	public class MoldAndResource
	{
		[DataMember]
		public Mold Mold { set; get; }
		[DataMember]
		public MoldResources MoldResources { set; get; }
	}

    [DataContract]
    public class Mold
    {
        public Mold()
        {
            MoldInfo = new MoldInfo();
            PapersTemplate =  new PapersTemplate(1080,1920, GlobalConfig.DPI);
        }

        public Mold(MoldType mt)
        {
            MoldInfo = new MoldInfo();
            MoldInfo.Title = mt.Title;
            PapersTemplate = new PapersTemplate(mt);
        }

        public Mold(string title, double width, double height, double dpi)
        {
            MoldInfo = new MoldInfo();
            // A blank or whitespace title leaves the MoldInfo title at its default.
            if (title.Trim() != "")
            {
                MoldInfo.Title = title;
            }
            PapersTemplate = new PapersTemplate(width, height, dpi);
        }

        public Mold(string title, Paper paper, double dpi)
        {
            MoldInfo = new MoldInfo();
            if (title.Trim() != "")
            {
                MoldInfo.Title = title;
            }
            PapersTemplate = new PapersTemplate(paper, dpi);
        }

       

        /// <summary>
        /// 基本信息
        /// </summary>
        [DataMemberAttribute]
        public MoldInfo MoldInfo { set; get; }
        /// <summary>
        /// 书的封面
        /// </summary>
        [DataMember]
        public Paper IndexPaper { get; set; }
        /// <summary>
        /// 模板页
        /// </summary>
        [DataMember]
        public PapersTemplate PapersTemplate { get; set; }

        /// <summary>
        /// Requires PapersTemplate to be non-null.
        /// </summary>
        internal void ReplaceR2N()
        {
            this.PapersTemplate.ReplaceR2N();
        }
        internal void RenameImageReferences(System.Func<string, string> rename)
        {
            // DataContractSerializer does not run constructors, so a deserialized Mold may have no
            // template; in that case this guard makes renaming do nothing.
            if (this.PapersTemplate!=null)
            {
                this.PapersTemplate.RenameImageReferences(rename);
            }
        }
    }
}
