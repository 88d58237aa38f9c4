/*
 * Background brush panel with a colour brush at index 0 and a restoring eraser at index 1. Both
 * IsAutoCatch and UnloadCatch treat a non-null IsPainted on either tool as a pending edit.
 * SetToDefault clears those flags and the busy state.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace Quarafen.ImageEditor
{
    /// <summary>
    /// 背景画笔
    /// </summary>
    public class PaintProperty : EraserPropertyBase
    {
        public override event System.EventHandler CatchCommandEvent;
        public PaintProperty()
        {
            tools.Add(new ColorBrush() { Title = "画笔", Opacity = 255 });
            tools.Add(new RevertBrush() { Title = "橡皮擦", Opacity = 255 });
        }
        /// <summary>
        /// The base SetToDefault is not called; only the busy flag and the two tools' IsPainted are
        /// reset.
        /// </summary>
        public override void SetToDefault()
        {
            EditorViewModel.isbusy = false;
            tools[0].IsPainted = null;
            tools[1].IsPainted = null;
        }
        public override void UnloadCatch()
        {
            if (tools[0].IsPainted != null || tools[1].IsPainted != null)
            {
                EditorViewModel.isbusy = true;
                // Invoke on the event field, as in the other panels' direct calls.
                CatchCommandEvent.Invoke(this, null);
            }
        }

        public override bool? IsAutoCatch(PropertyBase newproperty)
        {
            // false when neither tool has painted, null as soon as either has.
            if (tools[0].IsPainted == null && tools[1].IsPainted == null)
            {
                return false;
            }
            return null;
        }
    }
}
