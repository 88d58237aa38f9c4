using System;
using System.Windows;


namespace GeneralInterFace
{
    public interface IContainerObject
    {
        Nullable<bool> DialogResult { get; set; }
        /// <summary>
        /// Reinit defaults to false, so two-argument calls keep that behaviour.
        /// </summary>
        void EndEdit(object returnResult, Rect rect, bool reinit = false);
    }
}
