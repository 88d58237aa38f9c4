/*
 * Brushes with a signed strength: StrenthBrush defaults to 100, the expand and swirl brushes start
 * at 20 and their anti versions at -20, each set through the setter so a change notice is raised.
 */
namespace Quarafen.ImageEditor
{
    public class StrenthBrush : NormalBrush
    {
        private double strenth=100;

        public double Strenth
        {
            get { return strenth; }
            set { strenth = value; RaisePropertyChanged("Strenth"); }
        }
    }


    public class ExpandBrush : StrenthBrush
    {
        public ExpandBrush()
        {
            this.Strenth = 20;
        }
    }

    public class AntiExpandBrush : StrenthBrush
    {
        public AntiExpandBrush()
        {
            this.Strenth = -20;
        }
    }

    public class SwirlBrush : StrenthBrush
    {
        public SwirlBrush()
        {
            this.Strenth = 20;
        }
    }

    public class AntiSwirlBrush : StrenthBrush
    {
        public AntiSwirlBrush()
        {
            this.Strenth = -20;
        }
    }

    public class CloneBrush : StrenthBrush
    {
    }



    public class AntiMSKBrush : NormalBrush
    {
        /// <summary>
        /// Reads as 255 whatever is set, while the inherited setter still stores the value.
        /// </summary>
        public override double Opacity
        {
            get
            {
                return 255;
            }
        }
    }
}
