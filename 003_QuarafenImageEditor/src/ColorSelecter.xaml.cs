/*
 * Creates a ColorPicker in code and binds its SelectedColor two-way to BrushColor of the inherited
 * DataContext, so picking a colour updates the brush and brush changes update the picker.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Data;

namespace Quarafen.ImageEditor
{
    public partial class ColorSelecter : UserControl
    {
        #region 构造
        public ColorSelecter()
        {
            InitializeComponent();
            Quarafen.CommonControls.ColorPicker c = new Quarafen.CommonControls.ColorPicker();
            Binding b = new Binding();
            // No Source is set, so the path resolves against the DataContext the picker inherits
            // once it is added to ddd.
            b.Path = new PropertyPath("BrushColor");
            b.Mode = BindingMode.TwoWay;

            c.SetBinding(Quarafen.CommonControls.ColorPicker.SelectedColorProperty, b);
            this.ddd.Children.Add(c);
           
        }
        #endregion
    }
}
