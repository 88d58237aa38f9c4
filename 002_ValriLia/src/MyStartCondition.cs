/*
 * Simple title-plus-value items for selection lists: start conditions, a timed choice, speeds,
 * horizontal and vertical alignments, speed styles and frequencies. AnimationSpeed and
 * AnimationFrequency override ToString, so a list without an item template shows the title
 * together with its seconds value.
 */
using System;
using System.Windows;
namespace ValriLia
{
    public class StartConditionItem
    {
        public StartConditionItem(StartConditionEnum startcondition, String title)
        {
            this.StartCondition = startcondition;
            this.Title = title;
        }
        public StartConditionEnum StartCondition { get; set; }
        public String Title { get; set; }
    }

    /// <summary>
    /// Has no constructor; Title and Time are set through property assignments or initializers.
    /// </summary>
    public class DoubleSelectedItem
    {
        public String Title { get; set; }
        public double Time { get; set; }
    }
    public class AnimationSpeed
    {
        public AnimationSpeed(double showtime, String title)
        {
            this.ShowTime = showtime;
            this.Title = title;
        }
        public double ShowTime { get; set; }
        public String Title { get; set; }

        /// <summary>
        /// Shows the title followed by the time in parentheses with a seconds unit. String.Format
        /// uses the current culture, so a time of 0.5 may show a comma as its decimal separator.
        /// </summary>
        public override String ToString()
        {
            return String.Format("{0}({1}秒)", Title, this.ShowTime);
        }
    }
    public class HorizontalItem
    {
        public HorizontalItem(HorizontalAlignment horizontalAlignment, String title)
        {
            HorizontalAlignment = horizontalAlignment;
            Title = title;
        }
        public HorizontalAlignment HorizontalAlignment { get; set; }
        public String Title { get; set; }
    }

    public class VerticalItem
    {
        public VerticalItem(VerticalAlignment verticalAlignment, String title)
        {
            VerticalAlignment = verticalAlignment;
            Title = title;
        }
        public VerticalAlignment VerticalAlignment { get; set; }
        public String Title { get; set; }
    }
    public class AnimationSpeedStyle
    {
        public AnimationSpeedStyle(SpeedStyleEnum _SpeedEnum, String title)
        {
            this.SpeedEnum = _SpeedEnum;
            this.Title = title;
        }
        public SpeedStyleEnum SpeedEnum { get; set; }
        public String Title { get; set; }
    }
    public class AnimationFrequency
    {
        public AnimationFrequency(double showtime, String title)
        {
            this.ShowTime = showtime;
            this.Title = title;
        }
        public double ShowTime { get; set; }
        public String Title { get; set; }

        /// <summary>
        /// Same layout as AnimationSpeed, but the parenthesised text reads as once per that many
        /// seconds.
        /// </summary>
        public override String ToString()
        {
            return String.Format("{0}(每{1}秒一次)", Title, this.ShowTime);
        }
    }
}
