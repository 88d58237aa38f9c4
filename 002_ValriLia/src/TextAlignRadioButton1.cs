/*
 * Presents nine template ToggleButtons as a 3 by 3 picker for a combined horizontal TextAlignment
 * and VerticalAlignment, behaving like a radio group. Clicking a button writes its column to
 * SelectedAlign and its row to SelectedVAlign. Both properties share one change callback, which
 * maps the pair back to a grid index and checks exactly that button. The toggleButtons list built
 * in OnApplyTemplate holds the buttons in row-major order, which is what makes the index row times
 * 3 plus column valid. Property changes made before the template is applied take effect once
 * OnApplyTemplate calls updatevisual with the current values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
namespace ValriLia
{
	/// <summary>
	/// Declares the nine parts the template must provide; OnApplyTemplate subscribes to each one
	/// without a null check.
	/// </summary>
	[TemplatePart(Name = "LeftTopButton", Type = typeof(ToggleButton))]
	[TemplatePart(Name = "CenterTopButton", Type = typeof(ToggleButton))]
	[TemplatePart(Name = "RightTopButton", Type = typeof(ToggleButton))]
	[TemplatePart(Name = "LeftCenterButton", Type = typeof(ToggleButton))]
	[TemplatePart(Name = "CenterCenterButton", Type = typeof(ToggleButton))]
	[TemplatePart(Name = "RightCenterButton", Type = typeof(ToggleButton))]
	[TemplatePart(Name = "LeftBottomButton", Type = typeof(ToggleButton))]
	[TemplatePart(Name = "CenterBottomButton", Type = typeof(ToggleButton))]
	[TemplatePart(Name = "RightBottomButton", Type = typeof(ToggleButton))]
	public class TextAlignRadioButton1 : Control
    {

        public static readonly DependencyProperty SelectedAlignProperty =
			DependencyProperty.Register("SelectedAlign", typeof(TextAlignment), typeof(TextAlignRadioButton1),
            new PropertyMetadata(SelectedAlignChanged));
		public TextAlignRadioButton1()
		{
			this.DefaultStyleKey = typeof(TextAlignRadioButton1);
		}

		/// <summary>
		/// Buttons in row-major order: indices 0 to 2 are the top row, 3 to 5 the centre row and 6
		/// to 8 the bottom row, each row ordered Left, Center, Right. The list is null until
		/// OnApplyTemplate, and the change callback checks for that.
		/// </summary>
		List<ToggleButton> toggleButtons;
		/// <summary>
		/// Called when [apply template].
		/// </summary>
		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			// A missing or non-ToggleButton part becomes null here, and the Click subscriptions
			// below then throw.
			ToggleButton LeftTopButton = this.GetTemplateChild("LeftTopButton") as ToggleButton;
			ToggleButton CenterTopButton = this.GetTemplateChild("CenterTopButton") as ToggleButton;
			ToggleButton RightTopButton = this.GetTemplateChild("RightTopButton") as ToggleButton;

			ToggleButton LeftCenterButton = this.GetTemplateChild("LeftCenterButton") as ToggleButton;
			ToggleButton CenterCenterButton = this.GetTemplateChild("CenterCenterButton") as ToggleButton;
			ToggleButton RightCenterButton = this.GetTemplateChild("RightCenterButton") as ToggleButton;

			ToggleButton LeftBottomButton = this.GetTemplateChild("LeftBottomButton") as ToggleButton;
			ToggleButton CenterBottomButton = this.GetTemplateChild("CenterBottomButton") as ToggleButton;
			ToggleButton RightBottomButton = this.GetTemplateChild("RightBottomButton") as ToggleButton;




			// The Add order defines the indices updatevisual computes; reordering these lines
			// would light up the wrong cell.
			toggleButtons = new List<ToggleButton>();
			toggleButtons.Add(LeftTopButton);
			toggleButtons.Add(CenterTopButton);
			toggleButtons.Add(RightTopButton);
			toggleButtons.Add(LeftCenterButton);
			toggleButtons.Add(CenterCenterButton);
			toggleButtons.Add(RightCenterButton);
			toggleButtons.Add(LeftBottomButton);
			toggleButtons.Add(CenterBottomButton);
			toggleButtons.Add(RightBottomButton);

            // Syncs checked state to the current property values before any handler is attached,
            // covering values set before the template was applied.
            updatevisual(this);
            
            LeftTopButton.Click += (ss, ee) =>
            {
                // Each property is written only when it differs, so a click raises at most two
                // change callbacks, one per property that actually changes.
                if (SelectedAlign != TextAlignment.Left)
                {
                    SelectedAlign = TextAlignment.Left;
                }
                if (SelectedVAlign != System.Windows.VerticalAlignment.Top)
                {
                    SelectedVAlign = System.Windows.VerticalAlignment.Top;
                }
              
            };
            CenterTopButton.Click += (ss, ee) =>
            {
                if (SelectedAlign != TextAlignment.Center)
                {
                    SelectedAlign = TextAlignment.Center;
                }
                if (SelectedVAlign != System.Windows.VerticalAlignment.Top)
                {
                    SelectedVAlign = System.Windows.VerticalAlignment.Top;
                }
            };
            RightTopButton.Click += (ss, ee) =>
            {
                if (SelectedAlign != TextAlignment.Right)
                {
                    SelectedAlign = TextAlignment.Right;
                }
                if (SelectedVAlign != System.Windows.VerticalAlignment.Top)
                {
                    SelectedVAlign = System.Windows.VerticalAlignment.Top;
                }
            };
            LeftCenterButton.Click += (ss, ee) =>
            {
                if (SelectedAlign != TextAlignment.Left)
                {
                    SelectedAlign = TextAlignment.Left;
                }
                if (SelectedVAlign != System.Windows.VerticalAlignment.Center)
                {
                    SelectedVAlign = System.Windows.VerticalAlignment.Center;
                }
            };
            CenterCenterButton.Click += (ss, ee) =>
            {
                if (SelectedAlign != TextAlignment.Center)
                {
                    SelectedAlign = TextAlignment.Center;
                }
                if (SelectedVAlign != System.Windows.VerticalAlignment.Center)
                {
                    SelectedVAlign = System.Windows.VerticalAlignment.Center;
                }
            };
            RightCenterButton.Click += (ss, ee) =>
            {
                if (SelectedAlign != TextAlignment.Right)
                {
                    SelectedAlign = TextAlignment.Right;
                }
                if (SelectedVAlign != System.Windows.VerticalAlignment.Center)
                {
                    SelectedVAlign = System.Windows.VerticalAlignment.Center;
                }
            };
            LeftBottomButton.Click += (ss, ee) =>
            {
                // Order matters for what is shown in between. From Center and Top, this click
                // first sets SelectedAlign to Left, and the callback briefly checks index 0 (Left,
                // Top). Setting SelectedVAlign to Bottom then moves the check to index 6.
                if (SelectedAlign != TextAlignment.Left)
                {
                    SelectedAlign = TextAlignment.Left;
                }
                if (SelectedVAlign != System.Windows.VerticalAlignment.Bottom)
                {
                    SelectedVAlign = System.Windows.VerticalAlignment.Bottom;
                }
            };
            CenterBottomButton.Click += (ss, ee) =>
            {
                if (SelectedAlign != TextAlignment.Center)
                {
                    SelectedAlign = TextAlignment.Center;
                }
                if (SelectedVAlign != System.Windows.VerticalAlignment.Bottom)
                {
                    SelectedVAlign = System.Windows.VerticalAlignment.Bottom;
                }
            };
            RightBottomButton.Click += (ss, ee) =>
            {
                if (SelectedAlign != TextAlignment.Right)
                {
                    SelectedAlign = TextAlignment.Right;
                }
                if (SelectedVAlign != System.Windows.VerticalAlignment.Bottom)
                {
                    SelectedVAlign = System.Windows.VerticalAlignment.Bottom;
                }
            };
		}

		public TextAlignment SelectedAlign
		{
			get { return (TextAlignment)GetValue(SelectedAlignProperty); }
			set { SetValue(SelectedAlignProperty, value); }
		}
		/// <summary>
		/// 选中值变化的时候
		/// </summary>
		/// <param name="d"></param>
		/// <param name="e"></param>
		static void SelectedAlignChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
            // Serves both SelectedAlignProperty and SelectedVAlignProperty, so a change to either
            // recomputes the whole grid from both values. Changes made before OnApplyTemplate are
            // dropped here and picked up later.
            TextAlignRadioButton1 m = d as TextAlignRadioButton1;
			if (m.toggleButtons == null)
				return;
            updatevisual(m);
        
		}
        /// <summary>
        /// Uses the same callback as SelectedAlign, so horizontal and vertical changes are handled
        /// identically.
        /// </summary>
        public static readonly DependencyProperty SelectedVAlignProperty =
                DependencyProperty.Register("SelectedVAlign", typeof(VerticalAlignment), typeof(TextAlignRadioButton1),
            new PropertyMetadata(SelectedAlignChanged));


        /// <summary>
        /// Computes row times 3 plus column. The row comes from SelectedVAlign (Top 0, Center 1,
        /// any other value 2) and the column from SelectedAlign (Left 0, Center 1, any other value
        /// 2). Example: Center with Right gives 3 + 2 = 5, RightCenterButton. Stretch lands in the
        /// bottom row and Justify in the right column.
        /// </summary>
        private static void updatevisual(TextAlignRadioButton1 p)
        {
            if (p.SelectedVAlign == VerticalAlignment.Top)
            {
                if (p.SelectedAlign == TextAlignment.Left)
                {
                    p.updateVisual(0);
                }
                else
                    if (p.SelectedAlign == TextAlignment.Center)
                    {
                        p.updateVisual(1);
                    }
                    else
                    {
                        p.updateVisual(2);
                    }
            }
            else
                if (p.SelectedVAlign == VerticalAlignment.Center)
                {
                    if (p.SelectedAlign == TextAlignment.Left)
                    {
                        p.updateVisual(3);
                    }
                    else
                        if (p.SelectedAlign == TextAlignment.Center)
                        {
                            p.updateVisual(4);
                        }
                        else
                        {
                            p.updateVisual(5);
                        }
                }
                else
                {
                    if (p.SelectedAlign == TextAlignment.Left)
                    {
                        p.updateVisual(6);
                    }
                    else
                        if (p.SelectedAlign == TextAlignment.Center)
                        {
                            p.updateVisual(7);
                        }
                        else
                        {
                            p.updateVisual(8);
                        }
                }






        }
        public VerticalAlignment SelectedVAlign
        {
            get { return (VerticalAlignment)GetValue(SelectedVAlignProperty); }
            set { SetValue(SelectedVAlignProperty, value); }
        }
       

		/// <summary>
		/// Makes the grid act as a radio group. The button at index is checked and disabled, so
		/// clicking it again cannot uncheck it, and every other button is unchecked and re-enabled.
		/// </summary>
		void updateVisual(int index)
		{
            // updatevisual only passes 0 to 8, so exactly one button ends up checked.
            for (int i = 0; i < this.toggleButtons.Count(); i++)
            {
                if (i != index)
                {
                    toggleButtons[i].IsChecked = false;
                    toggleButtons[i].IsEnabled = true;
                }
                else
                {
                    toggleButtons[i].IsEnabled = false;
                    toggleButtons[i].IsChecked = true;
                }
            }
		}
	}
}
