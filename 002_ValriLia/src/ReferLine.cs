/*
 * A guide line that stores Position in unscaled canvas units. RefPosition exposes it scaled by the
 * current zoom, and ChangedPosition converts it to the display unit. All instances share the unit
 * choice dw and the static PropertyChanged1 event.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace ValriLia
{
    [DataContract]
    public class ReferLine:BaseViewModel
    {
        //记录画布的缩放位置
        public static event PropertyChangedEventHandler PropertyChanged1;
        /// <summary>
        /// Raises the static event with a null sender, so handlers cannot tell which line changed.
        /// </summary>
        public static void RaisePropertyChanged1(string name)
        {
            if (PropertyChanged1 != null)
                PropertyChanged1(null, new PropertyChangedEventArgs(name));
        }
        public ReferLine()
        {
            C = true; 
        }
        public ReferLine(double position)
        {
            RefPosition = position;
            C = true; 
        }
        private double position;
        [DataMember]
        public double Position
        {
            get { return position; }
            set
            {
                // Notifies "RefPosition", so bindings to the zoomed value refresh.
                position = value;
                this.RaisePropertyChanged("RefPosition");             
            }
        }
        public static string dw = "cm";
        public string DW
        {
            get
            {
                if (dw == "cm")
                {
                    return "毫米(mm)";
                }
                else
                {
                    return "像素(px)";

                }
            }
        }
        /// <summary>
        /// In "cm" mode this returns millimetres: position times inchtomm divided by DPI, rounded
        /// to one decimal. Otherwise it returns pixels rounded to a whole number. For example, with
        /// DPI 100 a position of 100 gives inchtomm rounded to one place. The setter inverts the
        /// same formula.
        /// </summary>
        public double ChangedPosition
        {
            get
            {
                if (dw == "cm")
                {
                    return Math.Round(position * GlobalConfig.inchtomm/GlobalConfig.DPI,1);
                }
                else
                {
                    return Math.Round(position, 0);
                }

            }
            set
            {
                if (dw == "cm")
                {
                    Position = value * GlobalConfig.DPI / GlobalConfig.inchtomm;
                }
                else
                {
                    Position = value;
                }
             
            }
        }
        public void RaisePropertyChange()
        {
            this.RaisePropertyChanged("RefPosition");            

        }
        /// <summary>
        /// 获取和设置 相对于主页面矩形所在区域 位置
        /// </summary>
        public double RefPosition
        {
            // Example: Position 200 at CurScaleValue 50 reads as 100, and setting 100 at that zoom
            // stores 200 again; the setter divides by CurScaleValue.
            get
            {
                return position * GlobalConfig.CurScaleValue / 100d;
            }
            set
            {
                Position = 100 * value / GlobalConfig.CurScaleValue;
            }
        }
        private bool c;
        [DataMember]
        public bool C
        {
            get{
                return c;
            }
            set
            {
                c=value;            
            }
        }
    }
}
