/*
 * A property panel whose DataContext is the currently selected container object and which shows or
 * hides its sub-panels to match that object's type. The constructor binds each panel's Visibility
 * to the control's own DataContext through ObjectToVisibleStatusConverter, with a comma-separated
 * list of container names as the parameter, so every panel re-evaluates whenever the selection
 * changes. DataContextChanged then resets the stroke brush, the tab selection and the zoom
 * buttons. Rotation, size and exit-time inputs are clamped or corrected before they are pushed to
 * the container and to the shared MainPage.adorner.
 */
namespace ValriLia
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Ink;
    using System.Windows.Input;
    using System.Windows.Media.Animation;
    using System.Windows.Shapes;
    using System.Windows.Data;
    using System.Windows.Threading;


     public partial class ObjectPropertyPanel : UserControl
    {
        public ObjectPropertyPanel()
        {
            InitializeComponent();

            // The path is "DataContext" with Source set to this, so the binding watches the
            // panel's own DataContext. Built here but only attached to childanimationset near the
            // end of the constructor.
            Binding inBinding = new Binding();
            inBinding.Path = new PropertyPath("DataContext");
            inBinding.Converter = new ObjectToVisibleStatusConverter();
            inBinding.ConverterParameter = "FolderContainer";
            inBinding.Source = this;

            // Each binding is a separate instance because a Binding cannot be shared between
            // targets; the parameter is the only thing that differs between them.
            Binding SizeBinding1 = new Binding();
            SizeBinding1.Path = new PropertyPath("DataContext");
            SizeBinding1.Converter = new ObjectToVisibleStatusConverter();
            // A single parameter can list several names, so textstroke is governed by three
            // container kinds at once.
            SizeBinding1.ConverterParameter = "TextContainer,SpecialCharContainer,SizeMarkContainer";
            SizeBinding1.Source = this;
            this.textstroke.SetBinding(UIElement.VisibilityProperty, SizeBinding1);
            Binding SizeBinding2 = new Binding();
            SizeBinding2.Path = new PropertyPath("DataContext");
            SizeBinding2.Converter = new ObjectToVisibleStatusConverter();
            SizeBinding2.ConverterParameter = "GroupContainer";
           
            SizeBinding2.Source = this;
            this.GroupPanel.SetBinding(UIElement.VisibilityProperty, SizeBinding2);
            Binding SizeBinding3 = new Binding();
            SizeBinding3.Path = new PropertyPath("DataContext");
            SizeBinding3.Converter = new ObjectToVisibleStatusConverter();
            SizeBinding3.ConverterParameter = "PathContainer,PathTextContainer,RectangleContainer";
            SizeBinding3.Source = this;
            this.StrokePanel.SetBinding(UIElement.VisibilityProperty, SizeBinding3);
            Binding SizeBinding4 = new Binding();
            SizeBinding4.Path = new PropertyPath("DataContext");
            SizeBinding4.Converter = new ObjectToVisibleStatusConverter();
            SizeBinding4.ConverterParameter = "PathContainer";
            SizeBinding4.Source = this;
            this.StrokeAlignPanel.SetBinding(UIElement.VisibilityProperty, SizeBinding4);
            Binding SizeBinding5 = new Binding();
            SizeBinding5.Path = new PropertyPath("DataContext");
            SizeBinding5.Converter = new ObjectToVisibleStatusConverter();
            SizeBinding5.ConverterParameter = "SizeMarkContainer";
            SizeBinding5.Source = this;
            this.StrokePanel1.SetBinding(UIElement.VisibilityProperty, SizeBinding5);
            Binding SizeBinding6 = new Binding();
            SizeBinding6.Path = new PropertyPath("DataContext");
            SizeBinding6.Converter = new ObjectToVisibleStatusConverter();
            SizeBinding6.ConverterParameter = "PathTextContainer";
            SizeBinding6.Source = this;
            this.PathFilPanel.SetBinding(UIElement.VisibilityProperty, SizeBinding6);
            Binding SizeBinding7 = new Binding();
            SizeBinding7.Path = new PropertyPath("DataContext");
            SizeBinding7.Converter = new ObjectToVisibleStatusConverter();
            // reflecteff, shadoueff and groweff use the same set of names, listed in slightly
            // different orders; MediaContainer is not among them.
            SizeBinding7.ConverterParameter = "ImageContainer,TextContainer,FolderContainer,PathContainer,VectorContainer,TableContainer,ImageTableContainer,GridTextContainer,Paper,SpecialCharContainer,LineContainer,PathTextContainer,RectangleContainer,SizeMarkContainer,QRCodeIDContainer,QRCodeNumContainer,QRCodeTextContainer";
            SizeBinding7.Source=this;
            this.reflecteff.SetBinding(UIElement.VisibilityProperty, SizeBinding7);
            Binding SizeBinding8 = new Binding();
            SizeBinding8.Path = new PropertyPath("DataContext");
            SizeBinding8.Converter = new ObjectToVisibleStatusConverter();
            SizeBinding8.ConverterParameter = "ImageContainer,TextContainer,FolderContainer,PathContainer,VectorContainer,TableContainer,ImageTableContainer,GridTextContainer,Paper,SpecialCharContainer,LineContainer,PathTextContainer,SizeMarkContainer,RectangleContainer,QRCodeIDContainer,QRCodeNumContainer,QRCodeTextContainer";
            SizeBinding8.Source = this;
            this.shadoueff.SetBinding(UIElement.VisibilityProperty, SizeBinding8);
            Binding SizeBinding9 = new Binding();
            SizeBinding9.Path = new PropertyPath("DataContext");
            SizeBinding9.Converter = new ObjectToVisibleStatusConverter();
            SizeBinding9.ConverterParameter = "ImageContainer,TextContainer,FolderContainer,PathContainer,VectorContainer,TableContainer,ImageTableContainer,GridTextContainer,Paper,SpecialCharContainer,LineContainer,PathTextContainer,SizeMarkContainer,RectangleContainer,QRCodeIDContainer,QRCodeNumContainer,QRCodeTextContainer";
            SizeBinding9.Source = this;
            this.groweff.SetBinding(UIElement.VisibilityProperty, SizeBinding9);
            Binding SizeBinding10 = new Binding();
            SizeBinding10.Path = new PropertyPath("DataContext");
            SizeBinding10.Converter = new ObjectToVisibleStatusConverter();
            // blackeff and setptseff are the reverse case, governed only by MediaContainer.
            SizeBinding10.ConverterParameter = "MediaContainer";
            SizeBinding10.Source = this;
            this.blackeff.SetBinding(UIElement.VisibilityProperty, SizeBinding10);
            Binding SizeBinding11 = new Binding();
            SizeBinding11.Path = new PropertyPath("DataContext");
            SizeBinding11.Converter = new ObjectToVisibleStatusConverter();
            SizeBinding11.ConverterParameter = "MediaContainer";
            SizeBinding11.Source = this;
            this.setptseff.SetBinding(UIElement.VisibilityProperty, SizeBinding11);
            // Style lists are filled once at construction and are not refreshed when the
            // DataContext changes.
            this.stlist.ItemsSource = Helps.GetTextStyleList();
            this.imgtlist.ItemsSource = Helps.GetStyleList(500,500);
           

            this.childanimationset.SetBinding(UIElement.VisibilityProperty, inBinding);


            // Subscribed after the bindings so that the handler's reset work runs alongside the
            // binding updates on each selection change.
            DataContextChanged += new DependencyPropertyChangedEventHandler(ObjectPropertyPanel_DataContextChanged);

            this.Loaded += new RoutedEventHandler(ObjectPropertyPanel_Loaded);

        }
        /// <summary>
        /// Runs once: the handler removes itself, so reloading the control does not attach the
        /// width and height handlers a second time.
        /// </summary>
        void ObjectPropertyPanel_Loaded(object sender, RoutedEventArgs e)
        {
            cwidth.ValueChanged+=new RoutedPropertyChangedEventHandler<double>(WNumericUpDown_ValueChanged);
            cheight.ValueChanged += new RoutedPropertyChangedEventHandler<double>( HNumericUpDown_ValueChanged);

            this.Loaded -= ObjectPropertyPanel_Loaded;
        }

      

        /// <summary>
        /// Acts only when the DataContext is a PathContainer with IsHollowText set; the hollow path
        /// is rebuilt from the container's current text.
        /// </summary>
        private void hollowApplyButton_Click(object sender, RoutedEventArgs e)
        {
            PathContainer c = this.DataContext as PathContainer;
            if (c != null)
            {
                if (c.IsHollowText)
                {
                    c.RebuildHollowPath(c.TextInfo.Text);
                }
            }
        }

        /// <summary>
        /// Null means nothing is selected; strokeb still receives a fresh CustomerBrush as its
        /// DataContext. Otherwise the new value is treated as a ContainerBase and its BorderBrush
        /// becomes strokeb's DataContext.
        /// </summary>
        void ObjectPropertyPanel_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue == null)
            {
                this.strokeb.DataContext = new CustomerBrush(true, Visibility.Collapsed, false);
            }
            else
            {
                
               
                ContainerBase t = e.NewValue as ContainerBase;
                this.strokeb.DataContext = t.BorderBrush;
                if (this.Objectp != null)
                {
                    // Returns the tab control to its first tab for every new selection.
                    this.Objectp.SelectedIndex = 0;
                }
                if (this.FixPanel != null)
                {
                    // FixPanel's visibility is copied from the view model's folder-editing state
                    // at the moment of selection, not bound.
                    this.FixPanel.Visibility = MainPage.viewModel.IseditingFolder;
                }
                // The exact type is compared, so subclasses of MediaContainer or FolderContainer
                // do not disable zoom.
                if (e.NewValue.GetType() == typeof(MediaContainer) || e.NewValue.GetType() == typeof(FolderContainer))
                {
                    zoomin.IsEnabled = false;
                    zoomout.IsEnabled = false;
                }
                else
                {
                    zoomin.IsEnabled = true;
                    zoomout.IsEnabled = true;
                }

                // When isresetui is set, the tabs are stepped through by a timer instead of being
                // set once.
                if (t.isresetui)
                {
                    System.Windows.Threading.DispatcherTimer timer = new System.Windows.Threading.DispatcherTimer();
                    // id counts down once per 100 ms tick: ticks select tabs 4, 3, then skip 2,
                    // then 1 and 0, so five ticks in about half a second. At 0 the timer detaches
                    // its handler, stops, and releaseButton.open() runs.
                    int id = 4;

                    timer.Interval = TimeSpan.FromMilliseconds(100);
                    // Declared as null first so the lambda can refer to itself when unsubscribing
                    // from the timer.
                    EventHandler windowcloseevent2 = null;
                    windowcloseevent2 = delegate(object ticksender, EventArgs tickargs)
                    {
                        if (id != 2)
                        {
                            this.Objectp.SelectedIndex = id;
                        }
                        if (id == 0)
                        {

                            timer.Tick -= windowcloseevent2;
                            timer.Stop();
                            this.releaseButton.open();

                        }
                        id--;

                    };
                    timer.Tick += windowcloseevent2;
                    timer.Start();


                }
                t = null;
            }
        }

        /// <summary>
        /// cwidth and cheight mirror their values onto the static adorner. The adorner can be null
        /// when no selection handle exists, so the value then only stays in the control.
        /// </summary>
        void WNumericUpDown_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {

            if (MainPage.adorner != null)
            {
                MainPage.adorner.Width = e.NewValue;
            }
        }

        void HNumericUpDown_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (MainPage.adorner != null)
            {
                MainPage.adorner.Height = e.NewValue;
            }
        }


        /// <summary>
        /// The TextChanged handler is attached only while the box has focus and removed in
        /// TextBox_LostFocus. Text set from elsewhere while unfocused therefore does not write back
        /// to RotateAngle.
        /// </summary>
        void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            (sender as TextBox).TextChanged += new TextChangedEventHandler(ObjectPropertyPanel_TextChanged);
        }

        /// <summary>
        /// Out-of-range text is replaced rather than applied, which raises TextChanged again with
        /// the clamped text. For example, typing 400 sets the text to "360", and the re-entry
        /// parses 360 and applies it. Unparseable text is replaced by the current angle, which
        /// re-enters and reapplies the same value.
        /// </summary>
        void ObjectPropertyPanel_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox t = (sender as TextBox);
            double v;
            if (double.TryParse(t.Text, out v))
            {
                if (v > 360.0)
                {
                    t.Text = "360";
                }
                else if (v < 0)
                {
                    t.Text = "0";
                }
                else
                {
                    (this.DataContext as ContainerBase).RotateAngle= v;

                    if (MainPage.adorner != null)
                    {
                        MainPage.adorner.SetAngleValue(v);
                    }
                }
            }
            else
            {
                // Assumes a ContainerBase DataContext while the box is focused.
                t.Text = (this.DataContext as ContainerBase).RotateAngle.ToString();
            }

        }

        /// <summary>
        /// A new delegate built from the same method compares equal, so this removes the handler
        /// added on focus.
        /// </summary>
        void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            (sender as TextBox).TextChanged -= new TextChangedEventHandler(ObjectPropertyPanel_TextChanged);
        }

        /// <summary>
        /// Steps the angle by one degree, clamped to the range 0 to 360. The adorner is updated
        /// from the value read back from the container rather than from v.
        /// </summary>
        private void Spinner_Spin(object sender, SpinEventArgs e)
        {
            double v;
            if (e.Direction == SpinDirection.Increase)
            {
                v = (this.DataContext as ContainerBase).RotateAngle + 1;
                if (v > 360.0)
                {
                    v =360.0;
                }
                (this.DataContext as ContainerBase).RotateAngle = v;

            }
            else
            {
                v = (this.DataContext as ContainerBase).RotateAngle - 1;

                if (v < 0)
                {
                    v = 0;
                }
            }
            (this.DataContext as ContainerBase).RotateAngle = v;
            if (MainPage.adorner != null)
            {
                MainPage.adorner.SetAngleValue((this.DataContext as ContainerBase).RotateAngle);
            }
        }

        /// <summary>
        /// Clearing the selection lets the same entry be chosen again. Any exception from that
        /// reset is ignored.
        /// </summary>
        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                (sender as ListBox).SelectedIndex = -1;
            }
            catch { }
        }

        /// <summary>
        /// Hides the gra and transitem parts of the BrushControl the first time it loads, then
        /// unsubscribes so later loads leave them alone.
        /// </summary>
        private void BrushControl_Loaded(object sender, RoutedEventArgs e)
        {
            (sender as BrushControl).gra.Visibility = System.Windows.Visibility.Collapsed;
            (sender as BrushControl).transitem.Visibility = System.Windows.Visibility.Collapsed;
            (sender as BrushControl).Loaded -= BrushControl_Loaded;
        }

        private void ChangeFree(object sender, RoutedEventArgs e)
        {
            // The root visual is expected to be a BusyIndicator whose Content is the MainPage.
            BusyIndicator rootVisual = Application.Current.RootVisual as BusyIndicator;

            MainPage main = rootVisual.Content as MainPage;

            main.FreeChanging();
        }

        private void playstartnum_ValueChanging(object sender, RoutedPropertyChangingEventArgs<double> e)
        {
            
        }

        private void playendnum_ValueChanging(object sender, RoutedPropertyChangingEventArgs<double> e)
        {
            
        }

        /// <summary>
        /// The RemovedItems check skips selections with no previous item, such as the first one set
        /// at load. When index 2 is chosen and the computed duration reaches the end value, the end
        /// is moved past it. For example, a duration of 3.46 with the end at 3 gives
        /// Math.Round(3.46, 1) + 1 = 4.5.
        /// </summary>
        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.leavemodecbx == null || this.playstartnum == null|| this.playendnum == null || e.RemovedItems == null || e.RemovedItems.Count == 0 || this.DataContext as ContainerBase == null)
            {
                return;
            }
            if (this.leavemodecbx.SelectedIndex == 2)
            {
                ContainerBase c = this.DataContext as ContainerBase;
                var start = c.GetCalCuteDurationWithoutend();
                if (start >= playendnum.Value)
                {
                    playendnum.Value = Math.Round(start, 1) + 1;
                }
            }

        }

        /// <summary>
        /// Same end-time check as in ComboBox_SelectionChanged, but it also shows a message saying
        /// the exit time must be greater than the preceding animation time.
        /// </summary>
        private void playstartnum_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (this.leavemodecbx == null || this.playstartnum == null || this.playendnum == null || this.DataContext as ContainerBase == null)
            {
                return;
            }
                if (this.leavemodecbx.SelectedIndex == 2)
                {
                    ContainerBase c = this.DataContext as ContainerBase;
                    var start = c.GetCalCuteDurationWithoutend();
                    if (start >= playendnum.Value)
                    {
                        MessageBox.Show("离场时间必须大于前面动画时间");
                        // playendnum_ValueChanged is detached while the value is corrected, so the
                        // correction does not run the same check again and show a second message.
                        playendnum.ValueChanged -= new RoutedPropertyChangedEventHandler<double>(playendnum_ValueChanged);
                        playendnum.Value = Math.Round(start, 1) + 1;
                        playendnum.ValueChanged += new RoutedPropertyChangedEventHandler<double>(playendnum_ValueChanged);
                    }
                }
        }

        /// <summary>
        /// Runs when the end value itself is edited. An end value at or below the computed duration
        /// is pushed to the rounded duration plus one, with the handler detached during the
        /// assignment to avoid recursion.
        /// </summary>
        private void playendnum_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (this.leavemodecbx == null || this.playstartnum == null || this.playendnum == null || this.DataContext as ContainerBase == null)
            {
                return;
            }
                if (this.leavemodecbx.SelectedIndex == 2)
                {
                    ContainerBase c = this.DataContext as ContainerBase;
                    var start = c.GetCalCuteDurationWithoutend();
                    if (start >= playendnum.Value)
                    {
                        MessageBox.Show("离场时间必须大于前面动画时间");
                        playendnum.ValueChanged -= new RoutedPropertyChangedEventHandler<double>(playendnum_ValueChanged);
                        playendnum.Value = Math.Round(start, 1) + 1;
                        playendnum.ValueChanged += new RoutedPropertyChangedEventHandler<double>(playendnum_ValueChanged);
                    }
                }
        }

        /// <summary>
        /// A chosen style is applied to the entrance animation when the sender is stylestartaLBX,
        /// and to the exit animation otherwise. The boolean passed to UseStyle distinguishes the
        /// two.
        /// </summary>
        private void StartAnimationStyleSelctionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems != null && e.AddedItems.Count>0)
            {
                ListBox ltb = (sender as ListBox);
                MyAnimationStyle s = e.AddedItems[0] as MyAnimationStyle;

                if (s != null)
                {
                    if ((sender as ListBox) == stylestartaLBX)
                    {
                        ValriLia.Model.Animation.LayerStartAndEndAnimation se = (this.startanimationgrid as FrameworkElement).DataContext as ValriLia.Model.Animation.LayerStartAndEndAnimation;
                        if (se != null)
                        {
                            se.UseStyle(s.Animationvalue as ValriLia.Model.Animation.LayerStartAndEndAnimation, true);
                        }
                    }
                    else
                    {
                        ValriLia.Model.Animation.LayerStartAndEndAnimation se = (this.stopanimationgrid as FrameworkElement).DataContext as ValriLia.Model.Animation.LayerStartAndEndAnimation;
                        if (se != null)
                        {
                            se.UseStyle(s.Animationvalue as ValriLia.Model.Animation.LayerStartAndEndAnimation, false);
                        }
                    }
                    

                }
                // Resetting the selection raises this handler again with no added items, which the
                // first check ignores.
                ltb.SelectedIndex = -1;
            }
        }

        /// <summary>
        /// Selecting Customer in the direction box, here and in setoutcustomer, is done in code so
        /// that the combo shows that choice.
        /// </summary>
        private void setincustomer(object sender, RoutedEventArgs e)
        {
            this.indirection.SelectedValue = DirectionEnum.Customer;
        }

        private void setoutcustomer(object sender, RoutedEventArgs e)
        {
            this.outdirection.SelectedValue = DirectionEnum.Customer;
        }

        /// <summary>
        /// Deletion runs only after the user confirms with OK. The button's DataContext is read as
        /// a MoveAnimation and passed to RemoveAnimation on the selected container.
        /// </summary>
        private void Remove(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("确实要删除吗？", "删除页面", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                ValriLia.Model.Animation.AnimationBase animation = (sender as Button).DataContext as ValriLia.Model.Animation.MoveAnimation;
                (this.DataContext as ContainerBase).RemoveAnimation(animation);
            }
        }
        /// <summary>
        /// Every toggle using this handler starts checked when it loads.
        /// </summary>
        private void arraytoggleloaded(object sender, RoutedEventArgs e)
        {
            (sender as ToggleButton).IsChecked = true;
        }

        /// <summary>
        /// The animation is taken from the element's Tag. positionpickup and positionpickup1 differ
        /// only in the boolean passed to MovePositionGeter.
        /// </summary>
        private void positionpickup(object sender, MouseButtonEventArgs e)
        {

            FrameworkElement grid = sender as FrameworkElement;
            ValriLia.Model.Animation.AnimationBase animation = grid.Tag as ValriLia.Model.Animation.AnimationBase;
            MovePositionGeter move = new MovePositionGeter(animation,false);
            move.Show();
        } 
        private void positionpickup1(object sender, MouseButtonEventArgs e)
        {

            FrameworkElement grid = sender as FrameworkElement;
            ValriLia.Model.Animation.AnimationBase animation = grid.Tag as ValriLia.Model.Animation.AnimationBase;
            MovePositionGeter move = new MovePositionGeter(animation,true);
            move.Show();
        }



        /// <summary>
        /// UndoManager.IsIniting stays true for as long as the dialog is open and is cleared in
        /// sw_Closed. The dialog receives the DataContext's runtime type.
        /// </summary>
        private void openstyledialog(object sender, RoutedEventArgs e)
        {
            UndoManager.IsIniting = true;
            StyleDialog s = new StyleDialog((DataContext).GetType());
            s.Closed += new EventHandler(sw_Closed);
            s.ShowDialog();

        }

        /// <summary>
        /// The Closed handler detaches itself so the dialog instance is not referenced by this
        /// panel afterwards.
        /// </summary>
        void sw_Closed(object sender, EventArgs e)
        {
            UndoManager.IsIniting = false;
            StyleDialog s = sender as StyleDialog;
            s.Closed -= sw_Closed;
            // The chosen style is applied only when the dialog was accepted. The menu's selection
            // and source are cleared in either case.
            if (s.DialogResult == true)
            {
                (this.DataContext as ContainerBase).SetStyle(s.UsedDataMenu.SelectedItem as ContainerBase, false, false);
            }
            s.UsedDataMenu.SelectedItem = null;
            s.UsedDataMenu.ItemsSource = null;
            s = null;

           
            // Called after every close, whether or not a style was applied.
            MainPage.viewModel.clear1();
        }

 


    }
}
