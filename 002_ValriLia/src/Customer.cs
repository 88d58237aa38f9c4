/*
 * Data-bound customer profile whose strings fill company fields in a design: brand, company names,
 * address, contact details and two image keys. Changing 商标 or 二维码 also raises change events for
 * logo and EWM. Those properties are not stored; they turn the key into a BaseImage through
 * MoldViewModel.GetImage on every read. GetValue fetches any property by name through reflection,
 * and Equals compares the profile field by field.
 */
using GeneralInterFace;
using System.Runtime.Serialization;
namespace ValriLia
{
    [DataContract]
    public class Customer : BaseViewModel
    {
        /// <summary>
        /// Backing fields exist only for the two image keys, because their setters must also notify
        /// the image properties that depend on them.
        /// </summary>
        private string _商标;

        private string _二维码;
        /// <summary>
        /// Every new customer starts filled with sample values, so a fresh or newly deserialized
        /// profile shows placeholder text rather than nulls.
        /// </summary>
        public Customer() {
            this.商标 ="shanbiao";
            this.二维码 = "ewm";
            this.商标名 = "示例牌";
            this.商标英文名 = "SMP";
            this.职务 = "总经理";
            this.公司全称 = "示例网络科技有限公司";
            this.公司英文全称 = "Sample Network Technology Co., Ltd";
            this.公司简称 = "示例科技";
            this.公司英文简称 = "SampleTech";
            this.广告语 = "人人会用的设计软件";
            this.地址 = "示例省示例市示例路1号二楼";
            this.英文地址 = "add:Floor Two Sample Road Sample City";
            this.网址 = "http://www.sample.example";
            this.电话 = "13800000000";
            this.经营范围 = "软件开发，网站建设，广告设计，网店设计";
            this.邮箱 = "contact@sample.example";
            this.传真 = "0000-00000000";
            this.qq = "10000";
        }
        [DataMember]
        public string 商标
        {
            get
            {
                return _商标;
            }
            set
            {
                _商标 = value;
                // logo is computed from this key, so a binding on logo is refreshed only because
                // of this second notification.
                this.RaisePropertyChanged("商标");
                this.RaisePropertyChanged("logo");
            }
        }
        
        [DataMember]
        public string 商标名 { get; set; }
        [DataMember]
        public string 商标英文名 { get; set; }

        [DataMember]
        public string 公司全称 { get; set; }
        [DataMember]
        public string 公司英文全称 { get; set; }

        [DataMember]
        public string 公司简称 { get; set; }
        [DataMember]
        public string 公司英文简称 { get; set; }

        [DataMember]
        public string 职务 { get; set; }

        [DataMember]
        public string 广告语 { get; set; }

        [DataMember]
        public string 地址 { get; set; }
        [DataMember]
        public string 英文地址 { get; set; }

        [DataMember]
        public string 网址 { get; set; }

        [DataMember]
        public string 二维码
        {
            get
            {
                return _二维码;
            }
            set
            {
                _二维码 = value;
                // Same pattern as 商标: EWM is computed from this key and gets its own change
                // notification.
                this.RaisePropertyChanged("二维码");
                this.RaisePropertyChanged("EWM");
                
            }
       
        }

        [DataMember]
        public string 电话 { get; set; }

        [DataMember]
        public string qq { get; set; }

        [DataMember]
        public string 经营范围 { get; set; }

        [DataMember]
        public string 邮箱 { get; set; }

        [DataMember]
        public string 传真 { get; set; }
        /// <summary>
        /// Built again on every read from the 商标 key, with false passed to GetImage. Assignments
        /// are ignored.
        /// </summary>
        public BaseImage logo
        {
            get
            {
                return MoldViewModel.GetImage(this.商标, false);
            }
            set
            {
            }
        }
        /// <summary>
        /// Built again on every read from the 二维码 key, in the same way as logo.
        /// </summary>
        public BaseImage EWM {
            get
            {
                return MoldViewModel.GetImage(this.二维码, false);
            }
            set
            {
            }
        }
        /// <summary>
        /// Looks up a public property by its exact name. With the defaults, GetValue("电话") returns
        /// "13800000000". An unknown name makes GetProperty return null, and the exception that
        /// follows is caught, so an empty string is returned instead.
        /// </summary>
        public object GetValue(string propertyName)
        { 
            try{
            return this.GetType().GetProperty(propertyName).GetValue(this, null);
            }
            catch
            {
                return "";
            }
        }
        /// <summary>
        /// Field-by-field value equality over 16 string members, using ordinal string comparison,
        /// where two nulls count as equal. 商标名 and 商标英文名 are not compared, so two customers that
        /// differ only in those fields are equal. A null argument or one that is not a Customer
        /// gives false.
        /// </summary>
        public override bool Equals(object obj)
        {
            Customer c = obj as Customer;
            if (c == null)
                return false;
            if (this.商标 != c.商标)
                return false;

            if (this.二维码 != c.二维码)
                return false;

            if (this.公司全称 != c.公司全称)
                return false;
            if (this.公司英文全称 != c.公司英文全称)
                return false;

            if (this.公司简称 != c.公司简称)
                return false;
            if (this.职务 != c.职务)
                return false;
            if (this.公司英文简称 != c.公司英文简称)
                return false;

            if (this.广告语 != c.广告语)
                return false;
            if (this.地址 != c.地址)
                return false;
            if (this.英文地址 != c.英文地址)
                return false;
            if (this.网址 != c.网址)
                return false;
            if (this.电话 != c.电话)
                return false;

            if (this.经营范围 != c.经营范围)
                return false;
            if (this.邮箱 != c.邮箱)
                return false;
            if (this.传真 != c.传真)
                return false;

            if (this.qq != c.qq)
                return false;

            return true;
        }
    }
}
