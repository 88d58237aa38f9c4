using System.Windows;

namespace GeneralInterFace
{
    /// <summary>
    /// Helpers that more than one part calls under GeneralInterFace.
    /// </summary>
    public static class Helps
    {
        /// <summary>
        /// 让子元素正好包着父元素（重叠出来一部分）
        /// </summary>
        /// <param name="childSize"></param>
        /// <param name="parentSize"></param>
        /// <returns></returns>
        public static Size FitTosize(Size childSize, Size parentSize)
        {
            if ((parentSize.Height / childSize.Height) > (parentSize.Width / childSize.Width))
            {
                childSize.Height = childSize.Height * parentSize.Width / childSize.Width;
                childSize.Width = parentSize.Width;
            }
            else
            {
                childSize.Width = childSize.Width * parentSize.Height / childSize.Height;
                childSize.Height = parentSize.Height;
            }
            return childSize;
        }
    }
}
