/*
 * A plain value pair of a float Time and an int Angle, grouped under the stroke-data region.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace Welmenex.Silverlight
{
    #region 笔画数据
    public struct BranchPoint {
        public float Time;
        public int Angle;
        public BranchPoint(float time, int angle) { Time = time; Angle = angle; }
    }
    #endregion
}
