/*
 * Holds a list of brushes and a selected brush for a combined erase-and-paint tool, and tracks
 * whether any brush has painted through each brush's nullable IsPainted value. IsPainted,
 * IsAutoCatch and UnloadCatch all rely on the same test: a brush counts as painted once IsPainted
 * has any value. SetToDefault and SetUnPainted put every brush back to null.
 */
using System.Collections.Generic;
using System.Windows.Controls;

namespace Quarafen.ImageEditor
{
    // 混合工具的工具属性，包含了工具列表，以及当前选中的工具。
    public class EraserPropertyBase : PropertyBase
    {
        public EraserPropertyBase()
        {
        }

        /// <summary>
        /// Assigns the caller's list itself, so later changes to that list show up in Tools.
        /// </summary>
        public EraserPropertyBase(List<NormalBrush> normalBrushs)
        {
            tools = normalBrushs;
        }
        public List<NormalBrush> tools = new List<NormalBrush>();
        public List<NormalBrush> Tools
        {
            get
            {
                // Reading Tools resets the selection to the first brush, and throws on an empty
                // list.
                SelectedTool = tools[0];
                return tools;
            }
        }

        NormalBrush selectedTool;
        /// <summary>
        /// 当前选中的工具
        /// </summary>
        public NormalBrush SelectedTool
        {
            get { return selectedTool; }
            set
            {
                selectedTool = value; RaisePropertyChanged("SelectedTool");
            }
        }

        /// <summary>
        /// The base call clears the editor busy flag before the brushes' painted state is reset.
        /// </summary>
        public override void SetToDefault()
        {
            base.SetToDefault();
            foreach (var item in tools)
            {
                item.IsPainted = null;
            }
        }

        public virtual bool IsPainted()
        {
            bool b = false;
            foreach (var item in tools)
            {
                // HasValue means a brush marked false still counts as painted; only null means
                // untouched.
                b = b || item.IsPainted.HasValue;
            }
            return b;
        }
        public virtual void SetUnPainted()
        {
            foreach (var item in tools)
            {
                item.IsPainted = null;
            }
        }

        /// <summary>
        /// The base call, which sets the editor busy flag, runs only when at least one brush has
        /// painted.
        /// </summary>
        public override void UnloadCatch()
        {
            if (IsPainted())
            {
                base.UnloadCatch();
            }
        }

        public override bool? IsAutoCatch(PropertyBase newproperty)
        {
            bool b = false;
            foreach (var item in tools)
            {
                b = b || item.IsPainted.HasValue;
            }
            // No painted brush gives false; otherwise null, the same value the base class returns.
            if (!b) return false;
            return null;
        }
    }
}
