/*
 * Holds a catalogue of special characters grouped into titled categories, with each entry pairing
 * a character with a keyword string, and exposes it for data binding with a keyword search. The
 * constructor fills every category in a fixed order, adds a results category last and selects the
 * first category. SelectedCharResourceClass and SelectedCharResources share one backing field, so
 * a change of selection announces both. The search command gathers entries from every other
 * category whose keywords contain the query into the last category and selects it. That step
 * relies on the results category staying at the end of ListCharResourceClass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace ValriLia {
    /// <summary>
    /// One named group of characters; its list starts empty, is filled by the caller, and its order
    /// is the order in which entries are kept and searched.
    /// </summary>
    public class CharResourceClass {
        public CharResourceClass(string title) {
            Title = title;
            CharResources = new List<CharResource>();
        }

        public string Title { get; set; }

        /// <summary>
        /// Replaceable as a whole; search swaps in a fresh list for the results category, so code
        /// still holding the old reference keeps the cleared one.
        /// </summary>
        public List<CharResource> CharResources { get; set; }
    }

    /// <summary>
    /// One selectable character plus the text it is found by; the constructor's second argument
    /// lands in Keywords, and the same character may appear in several entries or categories with
    /// different keywords.
    /// </summary>
    public class CharResource {
        public CharResource(string charString, string keyword) {
            CharString = charString;
            Keywords = keyword;
        }

        /// <summary>
        /// Search tests this with a plain case-sensitive substring match, so several search terms
        /// are simply run together in one string; an empty value matches only an empty query.
        /// </summary>
        public string Keywords { get; set; }

        public string CharString { get; set; }
    }

    /// <summary>
    /// Owns the whole catalogue and the current selection for binding; its RaisePropertyChanged
    /// calls come from BaseViewModel.
    /// </summary>
    public class CharResourceClasses : BaseViewModel {
        /// <summary>
        /// Backing field for both selection properties, set to a category by the constructor;
        /// SelectedCharResources reads through it and throws NullReferenceException if it is ever
        /// set to null.
        /// </summary>
        private CharResourceClass selectedCharResourceClass;
        /// <summary>
        /// Created on the first read of SearchCommand and reused afterwards.
        /// </summary>
        private ICommand searchCommand;

        /// <summary>
        /// Categories in construction order; search takes the last item as its result target, so
        /// any new category must be added before the results category.
        /// </summary>
        public List<CharResourceClass> ListCharResourceClass { get; set; }

        public CharResourceClass SelectedCharResourceClass {
            get { return selectedCharResourceClass; }
            // Both names are announced because SelectedCharResources has no storage of its own and
            // its value changes with this field.
            set {
                selectedCharResourceClass = value;
                RaisePropertyChanged("SelectedCharResourceClass");
                RaisePropertyChanged("SelectedCharResources");
            }
        }
        /// <summary>
        /// In effect read-only: it returns the current category's own list object, and values
        /// assigned to it are dropped, so the shown list changes only by changing the selection or
        /// that category's list.
        /// </summary>
        public List<CharResource> SelectedCharResources {
            get { return selectedCharResourceClass.CharResources; }
            set { }
        }

        public ICommand SearchCommand {
            get {
                // Lazy creation: the first caller builds the command around search, and every
                // later caller gets that same instance.
                if (searchCommand == null) {
                    searchCommand = new ExcuteParaCommand(search);
                }
                return searchCommand;
            }
        }

        /// <summary>
        /// Runs with the command parameter as the query, which must be a string: a null or
        /// non-string parameter becomes null through the as cast, and string.Contains then throws
        /// ArgumentNullException on the first entry tested.
        /// </summary>
        private void search(object p) {
            // Selecting the results category first announces both properties while its list still
            // holds the previous results; the notification at the end announces the refilled list.
            SelectedCharResourceClass = ListCharResourceClass.Last();
            // The old list object is emptied before being replaced, so anything still holding that
            // object also sees it empty.
            SelectedCharResourceClass.CharResources.Clear();
            // A fresh list replaces it; the loop below adds to this new list through the property.
            SelectedCharResourceClass.CharResources = new List<CharResource>();
            foreach (var charResourceClass in ListCharResourceClass) {
                // The reference comparison skips the results category itself, so earlier results
                // are never copied back in. Matches keep category order, then entry order, and
                // duplicates are not merged: the query "货币符号" yields the ¥ from the first category
                // followed by ¥, $, €, ￡, ￥ from the currency category. Contains compares
                // ordinally, so "beta" finds β through "beta符号" while "Beta" finds nothing, and an
                // empty query copies every entry of every other category.
                if (charResourceClass != SelectedCharResourceClass)
                    SelectedCharResourceClass.CharResources.AddRange(
                        charResourceClass.CharResources.Where(f => f.Keywords.Contains(p as string)));
            }
            // The ® entry is appended after the matches on every search, whatever the query, so
            // the result list is never empty after a search.
            SelectedCharResourceClass.CharResources.Add(new CharResource("®", "商标注册符号r"));
            // Announces only the list again, because it was refilled after the selection
            // notifications from the first step.
            RaisePropertyChanged("SelectedCharResources");
        }

        /// <summary>
        /// Builds eight character categories plus the results category, then selects the first of
        /// them.
        /// </summary>
        public CharResourceClasses() {
            ListCharResourceClass = new List<CharResourceClass>();
            // Entries are added in the order listed; repeats such as ℃ here and ¥ in the currency
            // group are separate entries with their own keywords, and a query matching both
            // returns both.
            var lxfh = new CharResourceClass("常用符号");
            lxfh.CharResources.Add(new CharResource("®", "商标注册符号r"));
            lxfh.CharResources.Add(new CharResource("™", "商标注册符号tm"));
            lxfh.CharResources.Add(new CharResource("¥", "人民币符号货币符号钱"));
            lxfh.CharResources.Add(new CharResource("℃", "度c温度符号"));
            lxfh.CharResources.Add(new CharResource("§", "分节符"));
            lxfh.CharResources.Add(new CharResource("№", "顺序符号号码符号"));
            lxfh.CharResources.Add(new CharResource("★", "黑色五角星黑五角星填充五角星"));
            lxfh.CharResources.Add(new CharResource("☆", "空心星星五角星"));
            lxfh.CharResources.Add(new CharResource("○", "空心圆点"));
            lxfh.CharResources.Add(new CharResource("●", "实心圆点"));
            lxfh.CharResources.Add(new CharResource("◎", "空心圆双环圆点"));
            lxfh.CharResources.Add(new CharResource("◇", "空心菱形空心四边形"));
            lxfh.CharResources.Add(new CharResource("◆", "实心菱形实心四边形"));
            lxfh.CharResources.Add(new CharResource("□", "空心方形空心正方形空心四边形"));
            lxfh.CharResources.Add(new CharResource("℃", "摄氏度"));
            lxfh.CharResources.Add(new CharResource("‰", "千分号千份号"));
            lxfh.CharResources.Add(new CharResource("■", "实心方形实心正方形实心四边形"));
            lxfh.CharResources.Add(new CharResource("△", "空心三角形空心三边形"));
            lxfh.CharResources.Add(new CharResource("▲", "实心三角形实心三边形"));
            // An empty keyword string keeps the character listed but out of reach of any non-empty
            // query.
            lxfh.CharResources.Add(new CharResource("※", ""));
            lxfh.CharResources.Add(new CharResource("↑", "向上箭头朝上"));
            lxfh.CharResources.Add(new CharResource("↓", "向下箭头朝下"));
            lxfh.CharResources.Add(new CharResource("←", "左箭头符号朝左方向箭头向右"));
            lxfh.CharResources.Add(new CharResource("→", "右箭头符号朝右方向箭头向左"));
            lxfh.CharResources.Add(new CharResource("〓", "等于号双杆"));
            lxfh.CharResources.Add(new CharResource("¤", ""));
            lxfh.CharResources.Add(new CharResource("°", "句号"));
            lxfh.CharResources.Add(new CharResource("＃", "井字符号栋符号"));
            lxfh.CharResources.Add(new CharResource("＆", "与和连接符号"));
            lxfh.CharResources.Add(new CharResource("＠", "小老鼠电子邮箱a"));
            lxfh.CharResources.Add(new CharResource("＼", "斜杠"));
            lxfh.CharResources.Add(new CharResource("︿", ""));
            lxfh.CharResources.Add(new CharResource("＿", "下横杆下横线"));
            lxfh.CharResources.Add(new CharResource("￣", "上横杆上横线"));
            lxfh.CharResources.Add(new CharResource("―", "居中横杆居中横线"));
            lxfh.CharResources.Add(new CharResource("♂", "男神符号火星符号男性别男孩男人男厕所"));
            lxfh.CharResources.Add(new CharResource("♀", "女神符号女性别女孩女人女厕所"));
            // Each category is added to ListCharResourceClass right after it is filled, so the
            // order of these Add calls fixes each category's index.
            ListCharResourceClass.Add(lxfh);

            var hbfh = new CharResourceClass("货币符号");
            hbfh.CharResources.Add(new CharResource("¥", "人民币符号日元符号货币符号钱标志钱符号货币标志"));
            hbfh.CharResources.Add(new CharResource("$", "美元符号货币符号钱标志钱符号货币标志"));
            hbfh.CharResources.Add(new CharResource("€", "欧元符号货币符号钱标志钱符号货币标志"));
            hbfh.CharResources.Add(new CharResource("￡", "英镑符号货币符号钱标志钱符号货币标志"));
            hbfh.CharResources.Add(new CharResource("￥", "人民币符号日元符号货币符号钱标志钱符号货币标志"));
            ListCharResourceClass.Add(hbfh);
            var xlzm = new CharResourceClass("希腊字母");
            xlzm.CharResources.Add(new CharResource("α", "变量阿尔法符号阿拉法符号Alpha符号"));
            xlzm.CharResources.Add(new CharResource("β", "变量白塔符号变量贝塔符号毕塔符号beta符号"));
            xlzm.CharResources.Add(new CharResource("γ", "变量伽马值Gamma符号"));
            xlzm.CharResources.Add(new CharResource("δ", "Delta符号德尔塔符号"));
            xlzm.CharResources.Add(new CharResource("ε", "艾普西隆Epsilon能量值符号"));
            xlzm.CharResources.Add(new CharResource("ζ", "Zeta符号黎曼函数"));
            xlzm.CharResources.Add(new CharResource("η", "艾塔符号伊塔符号"));
            xlzm.CharResources.Add(new CharResource("θ", "Theta"));
            xlzm.CharResources.Add(new CharResource("ι", "约塔Iota"));
            xlzm.CharResources.Add(new CharResource("κ", "k13扭转系数"));
            xlzm.CharResources.Add(new CharResource("λ", "Lambda兰布达失意无奈孤独低调"));
            xlzm.CharResources.Add(new CharResource("μ", "微谬"));
            xlzm.CharResources.Add(new CharResource("ν", "纽化学符号氮Nu"));
            xlzm.CharResources.Add(new CharResource("ξ", "克西"));
            xlzm.CharResources.Add(new CharResource("ο", "omicron奥密克戎"));
            xlzm.CharResources.Add(new CharResource("π", "派圆周率"));
            xlzm.CharResources.Add(new CharResource("ρ", "肉电阻系数密度符号"));
            xlzm.CharResources.Add(new CharResource("σ", "sigma西格马"));
            xlzm.CharResources.Add(new CharResource("τ", "tau套"));
            xlzm.CharResources.Add(new CharResource("υ", "upsilon伊普西龙位移系数"));
            xlzm.CharResources.Add(new CharResource("φ", "fai佛爱磁通角符号"));
            xlzm.CharResources.Add(new CharResource("χ", "chiphai西"));
            xlzm.CharResources.Add(new CharResource("ψ", "psipsai普西"));
            xlzm.CharResources.Add(new CharResource("ω", "omega欧米伽欧姆系数角速符号电阻符号"));
            ListCharResourceClass.Add(xlzm);

            // Every vowel variant shares the keyword of its base letter, so a query such as "u拼音"
            // returns all nine u entries in listed order, followed by the appended ® entry.
            var pyzm = new CharResourceClass("拼音字母");
            pyzm.CharResources.Add(new CharResource("ā", "a拼音字母声母"));
            pyzm.CharResources.Add(new CharResource("á", "a拼音字母声母"));
            pyzm.CharResources.Add(new CharResource("ǎ", "a拼音字母声母"));
            pyzm.CharResources.Add(new CharResource("à", "a拼音字母声母"));
            pyzm.CharResources.Add(new CharResource("ō", "o拼音字母声母"));
            pyzm.CharResources.Add(new CharResource("ó", "o拼音字母声母"));
            pyzm.CharResources.Add(new CharResource("ǒ", "o拼音字母声母"));
            pyzm.CharResources.Add(new CharResource("ò", "o拼音字母声母"));
            pyzm.CharResources.Add(new CharResource("ê", "e拼音字母声母"));
            pyzm.CharResources.Add(new CharResource("ē", "e拼音字母声母"));
            pyzm.CharResources.Add(new CharResource("é", "e拼音字母声母"));
            pyzm.CharResources.Add(new CharResource("ě", "e拼音字母声母"));
            pyzm.CharResources.Add(new CharResource("è", "e拼音字母声母"));
            pyzm.CharResources.Add(new CharResource("ī", "i拼音字母声母"));
            pyzm.CharResources.Add(new CharResource("í", "i拼音字母声母"));
            pyzm.CharResources.Add(new CharResource("ǐ", "i拼音字母声母"));
            pyzm.CharResources.Add(new CharResource("ì", "i拼音字母声母"));
            pyzm.CharResources.Add(new CharResource("ū", "u拼音字母声母"));
            pyzm.CharResources.Add(new CharResource("ú", "u拼音字母声母"));
            pyzm.CharResources.Add(new CharResource("ǔ", "u拼音字母声母"));
            pyzm.CharResources.Add(new CharResource("ù", "u拼音字母声母"));
            pyzm.CharResources.Add(new CharResource("ǖ", "u拼音字母声母"));
            pyzm.CharResources.Add(new CharResource("ǘ", "u拼音字母声母"));
            pyzm.CharResources.Add(new CharResource("ǚ", "u拼音字母声母"));
            pyzm.CharResources.Add(new CharResource("ǜ", "u拼音字母声母"));
            pyzm.CharResources.Add(new CharResource("ü", "u拼音字母声母"));
            ListCharResourceClass.Add(pyzm);

            var bdfh = new CharResourceClass("标点符号");
            bdfh.CharResources.Add(new CharResource("。", "句号空心圆"));
            bdfh.CharResources.Add(new CharResource("，", "逗号"));
            bdfh.CharResources.Add(new CharResource("、", "顿号"));
            bdfh.CharResources.Add(new CharResource("；", "分号"));
            bdfh.CharResources.Add(new CharResource("：", "冒号"));
            bdfh.CharResources.Add(new CharResource("？", "问号"));
            bdfh.CharResources.Add(new CharResource("！", "感叹号"));
            bdfh.CharResources.Add(new CharResource("…", "中文省略号"));
            bdfh.CharResources.Add(new CharResource("—", "一横横杆破折号"));
            bdfh.CharResources.Add(new CharResource("·", "圆点实心圆英文句号小写句号"));
            bdfh.CharResources.Add(new CharResource("ˉ", "一横横杆破折号"));
            bdfh.CharResources.Add(new CharResource("¨", "英文省略号"));
            bdfh.CharResources.Add(new CharResource("‘", "小写引号英文引号"));
            bdfh.CharResources.Add(new CharResource("’", "小写引号英文引号"));
            bdfh.CharResources.Add(new CharResource("“", "中文双引号"));
            bdfh.CharResources.Add(new CharResource("”", "中文双引号"));
            bdfh.CharResources.Add(new CharResource("～", "波浪号"));
            bdfh.CharResources.Add(new CharResource("‖", "双竖线逻辑或"));
            bdfh.CharResources.Add(new CharResource("∶", "英文冒号"));
            bdfh.CharResources.Add(new CharResource("＂", "英文双引号"));
            bdfh.CharResources.Add(new CharResource("｀", "英文顿号"));
            bdfh.CharResources.Add(new CharResource("｜", "单竖线逻辑或"));
            bdfh.CharResources.Add(new CharResource("〃", "英文双引号"));
            bdfh.CharResources.Add(new CharResource("〔", "小括号"));
            bdfh.CharResources.Add(new CharResource("〕", "小括号"));
            bdfh.CharResources.Add(new CharResource("〈", "小括号"));
            bdfh.CharResources.Add(new CharResource("〉", "小括号"));
            bdfh.CharResources.Add(new CharResource("《", "书名号"));
            bdfh.CharResources.Add(new CharResource("》", "书名号"));
            bdfh.CharResources.Add(new CharResource("「", "括号"));
            bdfh.CharResources.Add(new CharResource("」", "括号"));
            bdfh.CharResources.Add(new CharResource("『", "括号"));
            bdfh.CharResources.Add(new CharResource("』", "括号"));
            bdfh.CharResources.Add(new CharResource("．", "括号"));
            bdfh.CharResources.Add(new CharResource("〖", "括号"));
            bdfh.CharResources.Add(new CharResource("〗", "括号"));
            bdfh.CharResources.Add(new CharResource("【", "分隔部首"));
            bdfh.CharResources.Add(new CharResource("】", "分隔部首"));
            bdfh.CharResources.Add(new CharResource("（", "括号"));
            bdfh.CharResources.Add(new CharResource("）", "括号"));
            bdfh.CharResources.Add(new CharResource("［", "中括号"));
            bdfh.CharResources.Add(new CharResource("］", "中括号"));
            bdfh.CharResources.Add(new CharResource("｛", "大括号"));
            bdfh.CharResources.Add(new CharResource("｝", "大括号"));
            ListCharResourceClass.Add(bdfh);

            // Every keyword in this group ends with the same text, so a query on that text returns
            // the whole group; only the leading text on some lines tells entries apart in search.
            var gdzy = new CharResourceClass("古代注音");
            gdzy.CharResources.Add(new CharResource("ㄅ", "台湾拼音古代注音古代拼音"));
            gdzy.CharResources.Add(new CharResource("ㄉ", "台湾拼音古代注音古代拼音"));
            gdzy.CharResources.Add(new CharResource("ˇ", "台湾拼音古代注音古代拼音"));
            gdzy.CharResources.Add(new CharResource("ˋ", "台湾拼音古代注音古代拼音"));
            gdzy.CharResources.Add(new CharResource("ㄓ", "zhī之台湾拼音古代注音古代拼音"));
            gdzy.CharResources.Add(new CharResource("ˊ", "台湾拼音古代注音古代拼音"));
            gdzy.CharResources.Add(new CharResource("˙", "台湾拼音古代注音古代拼音"));
            gdzy.CharResources.Add(new CharResource("ㄚ", "台湾拼音古代注音古代拼音"));
            gdzy.CharResources.Add(new CharResource("ㄞ", "ai哎台湾拼音古代注音古代拼音"));
            gdzy.CharResources.Add(new CharResource("ㄢ", "an台湾拼音古代注音古代拼音"));
            gdzy.CharResources.Add(new CharResource("ㄦ", "儿er台湾拼音古代注音古代拼音"));
            gdzy.CharResources.Add(new CharResource("ㄆ", "pa台湾拼音古代注音古代拼音"));
            gdzy.CharResources.Add(new CharResource("ㄊ", "tu突凸台湾拼音古代注音古代拼音"));
            gdzy.CharResources.Add(new CharResource("ㄍ", "台湾拼音古代注音古代拼音"));
            gdzy.CharResources.Add(new CharResource("ㄐ", "jiu纠台湾拼音古代注音古代拼音"));
            gdzy.CharResources.Add(new CharResource("ㄔ", "双人旁台湾拼音古代注音古代拼音"));
            gdzy.CharResources.Add(new CharResource("ㄗ", "台湾拼音古代注音古代拼音"));
            gdzy.CharResources.Add(new CharResource("ㄧ", "一横横杆减号破折号台湾拼音古代注音古代拼音"));
            gdzy.CharResources.Add(new CharResource("ㄛ", "o窝台湾拼音古代注音古代拼音"));
            gdzy.CharResources.Add(new CharResource("ㄟ", "ei台湾拼音古代注音古代拼音"));
            gdzy.CharResources.Add(new CharResource("ㄣ", "隐yin台湾拼音古代注音古代拼音"));
            gdzy.CharResources.Add(new CharResource("ㄇ", "ming幂台湾拼音古代注音古代拼音"));
            gdzy.CharResources.Add(new CharResource("ㄋ", "nai乃台湾拼音古代注音古代拼音"));
            gdzy.CharResources.Add(new CharResource("ㄎ", "台湾拼音古代注音古代拼音"));
            gdzy.CharResources.Add(new CharResource("ㄑ", "笔画角台湾拼音古代注音古代拼音"));
            gdzy.CharResources.Add(new CharResource("ㄕ", "尸台湾拼音古代注音古代拼音"));
            gdzy.CharResources.Add(new CharResource("ㄘ", "台湾拼音古代注音古代拼音"));
            gdzy.CharResources.Add(new CharResource("ㄨ", "台湾拼音古代注音古代拼音"));
            gdzy.CharResources.Add(new CharResource("ㄜ", "台湾拼音古代注音古代拼音"));
            gdzy.CharResources.Add(new CharResource("ㄠ", "幺台湾拼音古代注音古代拼音"));
            gdzy.CharResources.Add(new CharResource("ㄤ", "尣尩台湾拼音古代注音古代拼音"));
            gdzy.CharResources.Add(new CharResource("ㄈ", "f台湾拼音古代注音古代拼音"));
            gdzy.CharResources.Add(new CharResource("ㄌ", "l台湾拼音古代注音古代拼音"));
            gdzy.CharResources.Add(new CharResource("ㄏ", "厂台湾拼音古代注音古代拼音"));
            gdzy.CharResources.Add(new CharResource("ㄒ", "xiX台湾拼音古代注音古代拼音"));
            gdzy.CharResources.Add(new CharResource("ㄖ", "台湾拼音古代注音古代拼音"));
            gdzy.CharResources.Add(new CharResource("ㄙ", "台湾拼音古代注音古代拼音"));
            gdzy.CharResources.Add(new CharResource("ㄩ", "台湾拼音古代注音古代拼音"));
            gdzy.CharResources.Add(new CharResource("ㄝ", "台湾拼音古代注音古代拼音"));
            gdzy.CharResources.Add(new CharResource("ㄡ", "台湾拼音古代注音古代拼音"));
            gdzy.CharResources.Add(new CharResource("ㄥ", "台湾拼音古代注音古代拼音"));
            ListCharResourceClass.Add(gdzy);

            // Keywords carry the number in ASCII digits, and substring matching means "1" also
            // hits 10, 11 and 12: querying "罗马数字1" returns Ⅰ, Ⅹ, Ⅺ and Ⅻ, then ®.
            var shxh = new CharResourceClass("数字序号");
            shxh.CharResources.Add(new CharResource("Ⅰ", "罗马数字1排序数字1"));
            shxh.CharResources.Add(new CharResource("Ⅱ", "罗马数字2排序数字2"));
            shxh.CharResources.Add(new CharResource("Ⅲ", "罗马数字3排序数字3"));
            shxh.CharResources.Add(new CharResource("Ⅳ", "罗马数字4排序数字4"));
            shxh.CharResources.Add(new CharResource("Ⅴ", "罗马数字5排序数字5"));
            shxh.CharResources.Add(new CharResource("Ⅵ", "罗马数字5排序数字6"));
            shxh.CharResources.Add(new CharResource("Ⅶ", "罗马数字7排序数字7"));
            shxh.CharResources.Add(new CharResource("Ⅷ", "罗马数字8排序数字8"));
            shxh.CharResources.Add(new CharResource("Ⅸ", "罗马数字9排序数字9"));
            shxh.CharResources.Add(new CharResource("Ⅹ", "罗马数字10排序数字10"));
            shxh.CharResources.Add(new CharResource("Ⅺ", "罗马数字11排序数字11"));
            shxh.CharResources.Add(new CharResource("Ⅻ", "罗马数字12排序数字12"));
            shxh.CharResources.Add(new CharResource("⒈", "排序数字1阿拉伯数字1"));
            shxh.CharResources.Add(new CharResource("⒉", "排序数字2阿拉伯数字2"));
            shxh.CharResources.Add(new CharResource("⒊", "排序数字3阿拉伯数字3"));
            shxh.CharResources.Add(new CharResource("⒋", "排序数字4阿拉伯数字4"));
            shxh.CharResources.Add(new CharResource("⒌", "排序数字5阿拉伯数字5"));
            shxh.CharResources.Add(new CharResource("⒍", "排序数字6阿拉伯数字6"));
            shxh.CharResources.Add(new CharResource("⒎", "排序数字7阿拉伯数字7"));
            shxh.CharResources.Add(new CharResource("⒏", "排序数字8阿拉伯数字8"));
            shxh.CharResources.Add(new CharResource("⒐", "排序数字9阿拉伯数字9"));
            shxh.CharResources.Add(new CharResource("⒑", "排序数字10阿拉伯数字10"));
            shxh.CharResources.Add(new CharResource("㈠", "1排序大写一"));
            shxh.CharResources.Add(new CharResource("㈡", "2排序大写二"));
            shxh.CharResources.Add(new CharResource("㈢", "3排序大写三"));
            shxh.CharResources.Add(new CharResource("㈣", "4排序大写四"));
            shxh.CharResources.Add(new CharResource("㈤", "5排序大写五"));
            shxh.CharResources.Add(new CharResource("㈥", "6排序大写六"));
            shxh.CharResources.Add(new CharResource("㈦", "7排序大写七"));
            shxh.CharResources.Add(new CharResource("㈧", "8排序大写八"));
            shxh.CharResources.Add(new CharResource("㈨", "9排序大写九"));
            shxh.CharResources.Add(new CharResource("㈩", "10排序大写十"));
            shxh.CharResources.Add(new CharResource("⑴", "排序数字1阿拉伯数字1"));
            shxh.CharResources.Add(new CharResource("⑵", "排序数字2阿拉伯数字2"));
            shxh.CharResources.Add(new CharResource("⑶", "排序数字3阿拉伯数字3"));
            shxh.CharResources.Add(new CharResource("⑷", "排序数字4阿拉伯数字4"));
            shxh.CharResources.Add(new CharResource("⑸", "排序数字5阿拉伯数字5"));
            shxh.CharResources.Add(new CharResource("⑹", "排序数字6阿拉伯数字6"));
            shxh.CharResources.Add(new CharResource("⑺", "排序数字7阿拉伯数字7"));
            shxh.CharResources.Add(new CharResource("⑻", "排序数字8阿拉伯数字8"));
            shxh.CharResources.Add(new CharResource("⑼", "排序数字9阿拉伯数字9"));
            shxh.CharResources.Add(new CharResource("⑽", "排序数字10阿拉伯数字10"));
            ListCharResourceClass.Add(shxh);

            var sxfh = new CharResourceClass("数学符号");
            sxfh.CharResources.Add(new CharResource("≈", "约等于号"));
            sxfh.CharResources.Add(new CharResource("≡", "恒等号全等号"));
            sxfh.CharResources.Add(new CharResource("≠", "不等于号"));
            sxfh.CharResources.Add(new CharResource("＝", "等于号"));
            sxfh.CharResources.Add(new CharResource("≤", "小于等于号"));
            sxfh.CharResources.Add(new CharResource("≥", "大于等于号"));
            sxfh.CharResources.Add(new CharResource("＜", "小于号"));
            sxfh.CharResources.Add(new CharResource("＞", "大于号"));
            sxfh.CharResources.Add(new CharResource("≮", "不小于号"));
            sxfh.CharResources.Add(new CharResource("≯", "不大于号"));
            sxfh.CharResources.Add(new CharResource("∷", "四点"));
            sxfh.CharResources.Add(new CharResource("±", "正负号加减号"));
            sxfh.CharResources.Add(new CharResource("＋", "加号"));
            sxfh.CharResources.Add(new CharResource("－", "减号"));
            sxfh.CharResources.Add(new CharResource("×", "乘号相乘打叉"));
            sxfh.CharResources.Add(new CharResource("÷", "除号相除"));
            sxfh.CharResources.Add(new CharResource("／", "斜杠除号"));
            sxfh.CharResources.Add(new CharResource("∫", "sum"));
            sxfh.CharResources.Add(new CharResource("∮", ""));
            sxfh.CharResources.Add(new CharResource("∝", "无穷小符号"));
            sxfh.CharResources.Add(new CharResource("∞", "无穷大符号"));
            sxfh.CharResources.Add(new CharResource("∧", "小于号"));
            sxfh.CharResources.Add(new CharResource("∨", "大于号"));
            sxfh.CharResources.Add(new CharResource("∑", "Sigma西格玛"));
            sxfh.CharResources.Add(new CharResource("∏", "派圆周率"));
            sxfh.CharResources.Add(new CharResource("∪", "集合符号"));
            sxfh.CharResources.Add(new CharResource("∩", "交集符号"));
            sxfh.CharResources.Add(new CharResource("∈", "属于"));
            sxfh.CharResources.Add(new CharResource("∵", "倒三点因为"));
            sxfh.CharResources.Add(new CharResource("∴", "正三点所以"));
            sxfh.CharResources.Add(new CharResource("⊥", "垂直"));
            sxfh.CharResources.Add(new CharResource("∥", "共线向量"));
            sxfh.CharResources.Add(new CharResource("∠", "角度斜度"));
            sxfh.CharResources.Add(new CharResource("⌒", "圆弧优弧劣弧"));
            sxfh.CharResources.Add(new CharResource("⊙", "奇点"));
            sxfh.CharResources.Add(new CharResource("≌", "全等符号"));
            sxfh.CharResources.Add(new CharResource("∽", ""));
            sxfh.CharResources.Add(new CharResource("√", "打勾正确对勾对号"));
            // × is a second entry here with different keywords from the one above, so a query such
            // as "打叉" returns × twice.
            sxfh.CharResources.Add(new CharResource("×", "打叉错误判断题对号"));
            ListCharResourceClass.Add(sxfh);
            // Must stay the last category added: search finds it with Last() and overwrites its
            // list, and the single ® entry here is only its content until the first search.
            var sousuo = new CharResourceClass("搜索结果");
            sousuo.CharResources.Add(new CharResource("®", "商标注册符号r"));
            ListCharResourceClass.Add(sousuo);
            // Set last, once every category exists; assigning through the property announces both
            // selection properties and makes SelectedCharResources readable.
            SelectedCharResourceClass = lxfh;
        }
    }
}
