/*
 * One dialog button: its label, its click action and a cancel flag.
 */
using System;

namespace ValriLia
{
    /// <summary>单个选项按钮的定义（文本 + 点击回调）</summary>
    public class OptionItem
    {
        public string Text { get; set; }
        public Action Action { get; set; }
        public bool IsCancel { get; set; }
    }
}
