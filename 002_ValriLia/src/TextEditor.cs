/*
 * A modal-style text formatting editor built entirely in code: it deep-copies a text description
 * (from a PathContainer's TextInfo or a TextContainer), binds a font picker, size,
 * bold/italic/underline toggles, alignment, orientation, line height and spacing controls plus a
 * live preview and a text box to that copy, and leaves the caller's object untouched. Edits only
 * reach the caller when one of the ApplyTo overloads is called, which copies the clone's values
 * back. Both constructors funnel into Build, which sets the clone as DataContext so every
 * path-only binding resolves against it.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace ValriLia
{
    /// <summary>
    /// Hosts the editing UI; the field `clone` is the single working copy that every control reads
    /// and writes, so discarding the editor without calling ApplyTo discards all edits.
    /// </summary>
    public class TextEditor : UserControl
    {
        /// <summary>
        /// Item template for the font list, parsed at runtime in Build; each item is shown through
        /// MyTextBlock2 bound to the FontClass item itself and its IsLocal and FontName values.
        /// </summary>
        private const string FontItemTemplateXaml = "<DataTemplate xmlns=\"http://schemas.microsoft.com/client/2007\" xmlns:local=\"clr-namespace:ValriLia;assembly=ValriLia\"><StackPanel Orientation=\"Horizontal\"><local:MyTextBlock2 FontClass=\"{Binding}\" IsShowCustmoer=\"True\" IsLocal=\"{Binding IsLocal}\" FontSize=\"15\" Text=\"{Binding FontName}\"/></StackPanel></DataTemplate>";

        private TextContainer clone;
        private TextBox textBox;
        private MyTextBlock previewBlock;
        private ComboBox fontCombo;
        private TextBlock fontNameOverlay;
        private Button loadFontButton;
        private Button moreFontButton;
        private NumericUpDown fontSizeBox;
        private ToggleButton boldButton;
        private ToggleButton italicButton;
        private ToggleButton underlineButton;
        private TextAlignRadioButton alignButton;
        private TextOrientationRadio orientButton;
        private NumericUpDown lineHeightBox;
        private NumericUpDown charSpacingBox;
        /// <summary>
        /// Set only by the PathContainer constructor, before Build runs; in the TextContainer
        /// constructor it stays false, so only that path adds the label in front of the size box.
        /// </summary>
        private bool isEditHollowText;

        /// <summary>
        /// Editing path for a PathContainer: starts from a deep copy of pc.TextInfo, or a fresh
        /// TextContainer when pc or its TextInfo is null.
        /// </summary>
        public TextEditor(PathContainer pc)
        {
            this.clone = (pc != null && pc.TextInfo != null) ? Helps.DeepClone<TextContainer>(pc.TextInfo) : new TextContainer();
            this.isEditHollowText = true;
            this.Build();
            // The Loaded handler is attached only on this path, so only this mode forces a fixed
            // size and hides the size box.
            this.Loaded += new RoutedEventHandler(this.TextEditor_Loaded);
        }

        /// <summary>
        /// Runs the deferred step once: after a 200 ms delay it writes 400 into the size box, which
        /// the two-way binding pushes into clone.FontSizePT, then collapses the box and detaches
        /// itself so a later reload does not repeat it.
        /// </summary>
        private void TextEditor_Loaded(object sender, RoutedEventArgs e)
        {
            UIHelper.SetTimeout(200, delegate
            {
                this.fontSizeBox.Value = 400.0;
                this.fontSizeBox.Visibility = Visibility.Collapsed;
                // Removing a freshly created delegate works because delegates compare equal by
                // target and method, so this detaches the handler added in the constructor.
                this.Loaded -= new RoutedEventHandler(this.TextEditor_Loaded);
            });
        }

        /// <summary>
        /// Editing path for a plain TextContainer; a null argument yields an empty TextContainer,
        /// and isEditHollowText keeps its default of false.
        /// </summary>
        public TextEditor(TextContainer tc)
        {
            this.clone = ((tc != null) ? Helps.DeepClone<TextContainer>(tc) : new TextContainer());
            this.Build();
        }

        /// <summary>
        /// Builds the whole visual tree top-down: toolbar controls first, then the preview, then
        /// the text box, and finally a three-row grid that stacks preview, toolbar and text box.
        /// </summary>
        private void Build()
        {
            // Must come first: every Binding below that has no Source resolves its path against
            // this clone via the inherited DataContext.
            base.DataContext = this.clone;
            this.fontCombo = new ComboBox();
            this.fontCombo.Width = 110.0;
            this.fontCombo.Height = 24.0;
            // With SelectedValuePath set to ID, SelectedValue (bound two-way to FontFamily below)
            // carries the font's ID, so FontFamily stores an ID rather than the item object.
            this.fontCombo.SelectedValuePath = "ID";
            this.fontCombo.MaxDropDownHeight = 220.0;
            // If the template XAML fails to parse, the exception is swallowed and the combo falls
            // back to its default item display.
            try
            {
                this.fontCombo.ItemTemplate = (DataTemplate)XamlReader.Load(FontItemTemplateXaml);
            }
            catch
            {
            }
            try
            {
                // The font list comes from the shared MainPage.viewModel rather than the
                // DataContext, so all editors show the same ClientFonts collection.
                this.fontCombo.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("ClientFonts")
                {
                    Source = MainPage.viewModel
                });
            }
            catch
            {
            }
            // Every selection change refreshes the name overlay and the visibility of the load
            // button.
            this.fontCombo.SelectionChanged += new SelectionChangedEventHandler((object param0, SelectionChangedEventArgs param1) =>
            {
                this.UpdateFontSelectionUi();
            });
            this.fontCombo.SetBinding(Selector.SelectedValueProperty, new Binding("FontFamily")
            {
                Mode = BindingMode.TwoWay
            });
            this.fontNameOverlay = new TextBlock();
            this.fontNameOverlay.FontSize = 11.0;
            this.fontNameOverlay.Foreground = new SolidColorBrush(Color.FromArgb(byte.MaxValue, 221, 221, 221));
            this.fontNameOverlay.VerticalAlignment = VerticalAlignment.Center;
            this.fontNameOverlay.Margin = new Thickness(4.0, 0.0, 0.0, 0.0);
            // The overlay border is 88 wide on a 110-wide combo, so it covers the selection area
            // but leaves the drop-down arrow visible; IsHitTestVisible false lets clicks fall
            // through to the combo underneath.
            Border border = new Border();
            border.Width = 88.0;
            border.Height = 20.0;
            border.HorizontalAlignment = HorizontalAlignment.Left;
            border.VerticalAlignment = VerticalAlignment.Center;
            border.IsHitTestVisible = false;
            border.Background = new SolidColorBrush(Color.FromArgb(byte.MaxValue, 57, 57, 57));
            border.Child = this.fontNameOverlay;
            Grid grid = new Grid();
            grid.Children.Add(this.fontCombo);
            grid.Children.Add(border);
            this.loadFontButton = new Button();
            this.loadFontButton.Content = "加载";
            this.loadFontButton.Width = 40.0;
            this.loadFontButton.Height = 24.0;
            this.loadFontButton.FontSize = 11.0;
            this.loadFontButton.Background = new SolidColorBrush(Color.FromArgb(byte.MaxValue, 229, 62, 62));
            this.loadFontButton.Foreground = new SolidColorBrush(Colors.White);
            this.loadFontButton.Margin = new Thickness(1.0, 0.0, 1.0, 0.0);
            // Starts collapsed; UpdateFontSelectionUi shows it only when the selected font is not
            // local.
            this.loadFontButton.Visibility = Visibility.Collapsed;
            // Both font buttons run commands owned by the clone, so any font loading or changing
            // acts on the working copy.
            this.loadFontButton.Command = this.clone.LoadCommand;
            this.moreFontButton = new Button();
            this.moreFontButton.Content = "更多.";
            this.moreFontButton.Width = 40.0;
            this.moreFontButton.Height = 24.0;
            this.moreFontButton.FontSize = 11.0;
            this.moreFontButton.Margin = new Thickness(2.0, 0.0, 2.0, 0.0);
            this.moreFontButton.Command = this.clone.ChangeCommand;
            this.fontSizeBox = new NumericUpDown();
            this.fontSizeBox.Width = 60.0;
            this.fontSizeBox.Minimum = 1.0;
            // Size accepts 1 to 9999 with two decimals; values outside that range are limited by
            // the NumericUpDown before reaching FontSizePT.
            this.fontSizeBox.Maximum = 9999.0;
            this.fontSizeBox.DecimalPlaces = 2;
            this.fontSizeBox.Increment = 1.0;
            this.fontSizeBox.SetBinding(UpDownBase<double>.ValueProperty, new Binding("FontSizePT")
            {
                Mode = BindingMode.TwoWay
            });
            this.boldButton = TextEditor.CreateFormatButton("B", "IsBold");
            this.italicButton = TextEditor.CreateFormatButton("I", "IsItalic");
            this.italicButton.FontStyle = FontStyles.Italic;
            // Passing null content guarantees the branch below runs, replacing the content with an
            // underlined "U" so the button itself shows the effect.
            this.underlineButton = TextEditor.CreateFormatButton(null, "IsUnderline");
            if (this.underlineButton.Content == null)
            {
                this.underlineButton.Content = new TextBlock
                {
                    Text = "U",
                    TextDecorations = TextDecorations.Underline,
                    Foreground = new SolidColorBrush(Colors.Black),
                    FontFamily = new FontFamily("Times New Roman"),
                    FontSize = 14.0,
                    FontWeight = FontWeights.ExtraBold
                };
            }
            this.alignButton = new TextAlignRadioButton();
            this.alignButton.VerticalAlignment = VerticalAlignment.Center;
            this.alignButton.SetBinding(TextAlignRadioButton.SelectedAlignProperty, new Binding("TextAlign")
            {
                Mode = BindingMode.TwoWay
            });
            this.orientButton = new TextOrientationRadio();
            this.orientButton.VerticalAlignment = VerticalAlignment.Center;
            this.orientButton.SetBinding(TextOrientationRadio.SelectedAlignProperty, new Binding("TextOrientation")
            {
                Mode = BindingMode.TwoWay
            });
            this.lineHeightBox = new NumericUpDown();
            this.lineHeightBox.Width = 48.0;
            // Line height is limited to 0.8–5.0 in steps of 0.1, e.g. 1.0 steps to 1.1.
            this.lineHeightBox.Minimum = 0.8;
            this.lineHeightBox.Maximum = 5.0;
            this.lineHeightBox.DecimalPlaces = 2;
            this.lineHeightBox.Increment = 0.1;
            this.lineHeightBox.SetBinding(UpDownBase<double>.ValueProperty, new Binding("LineHeightPT")
            {
                Mode = BindingMode.TwoWay
            });
            this.charSpacingBox = new NumericUpDown();
            this.charSpacingBox.Width = 58.0;
            // Spacing is a whole number from -5000 to 5000; ApplyTo passes it on as an int.
            this.charSpacingBox.Minimum = -5000.0;
            this.charSpacingBox.Maximum = 5000.0;
            this.charSpacingBox.DecimalPlaces = 0;
            this.charSpacingBox.Increment = 1.0;
            this.charSpacingBox.SetBinding(UpDownBase<double>.ValueProperty, new Binding("CharacterSpacing")
            {
                Mode = BindingMode.TwoWay
            });
            StackPanel stackPanel = new StackPanel();
            stackPanel.Orientation = Orientation.Horizontal;
            stackPanel.Margin = new Thickness(0.0, 6.0, 0.0, 4.0);
            stackPanel.Children.Add(grid);
            stackPanel.Children.Add(this.loadFontButton);
            stackPanel.Children.Add(this.moreFontButton);
            // False only in TextContainer mode, so the size label appears there and is absent in
            // PathContainer mode, where the size box itself is later hidden.
            if (!this.isEditHollowText)
            {
                stackPanel.Children.Add(TextEditor.MakeLabel("字号:"));
            }
            stackPanel.Children.Add(this.fontSizeBox);
            stackPanel.Children.Add(this.boldButton);
            stackPanel.Children.Add(this.italicButton);
            stackPanel.Children.Add(this.underlineButton);
            stackPanel.Children.Add(this.alignButton);
            stackPanel.Children.Add(TextEditor.MakeLabel("行高:"));
            stackPanel.Children.Add(this.lineHeightBox);
            stackPanel.Children.Add(TextEditor.MakeLabel("字距:"));
            stackPanel.Children.Add(this.charSpacingBox);
            stackPanel.Children.Add(TextEditor.MakeLabel("方向:"));
            stackPanel.Children.Add(this.orientButton);
            // The preview only reads from the clone (all OneWay bindings); it shows FixedText and
            // LineHeightEdit rather than the edited Text and LineHeightPT values.
            this.previewBlock = new MyTextBlock();
            this.previewBlock.SetBinding(MyTextBlock.TextProperty, new Binding("FixedText")
            {
                Mode = BindingMode.OneWay
            });
            this.previewBlock.SetBinding(MyTextBlock.FontClassProperty, new Binding("FontClass")
            {
                Mode = BindingMode.OneWay
            });
            this.previewBlock.SetBinding(MyTextBlock.IsBoldProperty, new Binding("IsBold")
            {
                Mode = BindingMode.OneWay
            });
            this.previewBlock.SetBinding(MyTextBlock.IsItalicProperty, new Binding("IsItalic")
            {
                Mode = BindingMode.OneWay
            });
            this.previewBlock.SetBinding(MyTextBlock.IsUnderLineProperty, new Binding("IsUnderline")
            {
                Mode = BindingMode.OneWay
            });
            this.previewBlock.SetBinding(MyTextBlock.TextAlignProperty, new Binding("TextAlign")
            {
                Mode = BindingMode.OneWay
            });
            this.previewBlock.SetBinding(MyTextBlock.TextOrientationProperty, new Binding("TextOrientation")
            {
                Mode = BindingMode.OneWay
            });
            this.previewBlock.SetBinding(MyTextBlock.LineHeightProperty, new Binding("LineHeightEdit")
            {
                Mode = BindingMode.OneWay
            });
            this.previewBlock.Foreground = new SolidColorBrush(Colors.Black);
            Viewbox viewbox = new Viewbox();
            // The inner Viewbox takes its height from FontSize so the preview's proportions follow
            // the font size; the outer Viewbox then scales that uniformly to fit at most 150 high.
            viewbox.SetBinding(FrameworkElement.HeightProperty, new Binding("FontSize")
            {
                Mode = BindingMode.OneWay
            });
            viewbox.Child = this.previewBlock;
            Viewbox viewbox2 = new Viewbox();
            viewbox2.Stretch = Stretch.Uniform;
            viewbox2.MaxHeight = 150.0;
            viewbox2.Child = viewbox;
            TextBlock textBlock = new TextBlock();
            textBlock.Text = "预览区";
            textBlock.FontSize = 22.0;
            textBlock.FontWeight = FontWeights.Bold;
            textBlock.Foreground = new SolidColorBrush(Colors.Black);
            Canvas.SetLeft(textBlock, 6.0);
            Canvas.SetTop(textBlock, 4.0);
            // Caption layer over the preview; hit testing is off so it never intercepts input.
            Canvas canvas = new Canvas();
            canvas.Children.Add(textBlock);
            canvas.IsHitTestVisible = false;
            Grid grid2 = new Grid();
            grid2.Margin = new Thickness(10.0, 16.0, 4.0, 4.0);
            grid2.Children.Add(viewbox2);
            grid2.Children.Add(canvas);
            Border border2 = new Border();
            border2.Height = 176.0;
            border2.Margin = new Thickness(0.0, 0.0, 0.0, 6.0);
            border2.Padding = new Thickness(2.0);
            border2.BorderThickness = new Thickness(1.0);
            border2.CornerRadius = new CornerRadius(2.0);
            border2.BorderBrush = new SolidColorBrush(Color.FromArgb(byte.MaxValue, 153, 187, 232));
            // A tiled transparency-style image sits behind the preview area.
            ImageBrush background = new ImageBrush
            {
                ImageSource = new BitmapImage(new Uri("/ValriLia;component/Images/transbg.png", UriKind.Relative)),
                Stretch = Stretch.UniformToFill
            };
            border2.Background = background;
            border2.Child = grid2;
            this.textBox = new TextBox();
            this.textBox.FontSize = 16.0;
            this.textBox.CaretBrush = new SolidColorBrush(Colors.White);
            this.textBox.Width = 780.0;
            this.textBox.TextWrapping = TextWrapping.Wrap;
            this.textBox.AcceptsReturn = true;
            this.textBox.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            this.textBox.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            // OneWay only: the box is filled from clone.Text, and changes go back through the
            // TextChanged handler below instead of the binding.
            this.textBox.SetBinding(TextBox.TextProperty, new Binding("Text")
            {
                Mode = BindingMode.OneWay
            });
            // Tabs are expanded to four spaces, e.g. "a\tb" becomes "a    b". When expansion
            // changed the text, it is assigned to clone.Text; otherwise clone.updateText receives
            // the unchanged text.
            this.textBox.TextChanged += new TextChangedEventHandler((object param0, TextChangedEventArgs param1) =>
            {
                string text = this.textBox.Text.Replace("\t", "    ");
                bool flag = text != this.textBox.Text;
                if (flag)
                {
                    this.clone.Text = text;
                }
                else
                {
                    this.clone.updateText(text);
                }
            }
            );
            // Attaches the project's context menu to the text box; null is passed as its second
            // argument.
            CreatMenuForTextBox.creatMenu(this.textBox, null);
            Grid grid4 = new Grid();
            grid4.Margin = new Thickness(8.0, 6.0, 8.0, 8.0);
            grid4.RowDefinitions.Add(new RowDefinition
            {
                Height = GridLength.Auto
            });
            grid4.RowDefinitions.Add(new RowDefinition
            {
                Height = GridLength.Auto
            });
            // Only the third row takes the remaining height, so the text box absorbs any spare
            // space while preview and toolbar keep their natural size.
            grid4.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(1.0, GridUnitType.Star)
            });
            Grid.SetRow(border2, 0);
            Grid.SetRow(stackPanel, 1);
            Grid.SetRow(this.textBox, 2);
            grid4.Children.Add(border2);
            grid4.Children.Add(stackPanel);
            grid4.Children.Add(this.textBox);
            base.Content = grid4;
            base.Background = new SolidColorBrush(Color.FromArgb(byte.MaxValue, 73, 73, 73));
            base.Width = 800.0;
            base.Height = 468.0;
            // Called once here because the two-way SelectedValue binding may already have chosen a
            // font before any SelectionChanged handler ran, so overlay and button start in sync.
            this.UpdateFontSelectionUi();
        }

        /// <summary>
        /// Mirrors the current FontClass selection: the overlay shows its FontName or an empty
        /// string when nothing is selected, and the load button appears only for a selected
        /// non-local font.
        /// </summary>
        private void UpdateFontSelectionUi()
        {
            FontClass fontClass = this.fontCombo.SelectedItem as FontClass;
            this.fontNameOverlay.Text = ((fontClass != null) ? fontClass.FontName : "");
            this.loadFontButton.Visibility = ((fontClass != null && !fontClass.IsLocal) ? Visibility.Visible : Visibility.Collapsed);
        }

        /// <summary>
        /// Shared style for the toolbar captions: light grey 12-point text, vertically centred with
        /// spacing on both sides.
        /// </summary>
        private static TextBlock MakeLabel(string text)
        {
            return new TextBlock
            {
                Text = text,
                FontSize = 12.0,
                Foreground = new SolidColorBrush(Color.FromArgb(byte.MaxValue, 221, 221, 221)),
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(8.0, 0.0, 4.0, 0.0)
            };
        }

        /// <summary>
        /// Makes a formatting toggle whose IsChecked is bound two-way to propertyPath on the
        /// inherited DataContext, i.e. the clone once the button is in the tree.
        /// </summary>
        private static ToggleButton CreateFormatButton(object content, string propertyPath)
        {
            ToggleButton toggleButton = new ToggleButton();
            toggleButton.Content = content;
            toggleButton.MinWidth = 28.0;
            toggleButton.Padding = new Thickness(2.0);
            try
            {
                // The "ibu" style is applied only when the application exists and defines it; any
                // failure is ignored and the default ToggleButton look stays.
                bool flag = Application.Current != null && Application.Current.Resources.Contains("ibu");
                if (flag)
                {
                    toggleButton.Style = (Application.Current.Resources["ibu"] as Style);
                }
            }
            catch
            {
            }
            toggleButton.SetBinding(ToggleButton.IsCheckedProperty, new Binding(propertyPath)
            {
                Mode = BindingMode.TwoWay
            });
            return toggleButton;
        }

        /// <summary>
        /// Commits the clone to a PathContainer through ApplyHollowText, passing every value
        /// wrapped as a nullable; Width and Height are not passed. A null pc is ignored.
        /// </summary>
        public void ApplyTo(PathContainer pc)
        {
            bool flag = pc == null;
            if (!flag)
            {
                // TextOrientation is passed as a TextAlignment? alongside TextAlign, in the order
                // ApplyHollowText expects.
                pc.ApplyHollowText(this.clone.Text, this.clone.FontFamily, new double?(this.clone.FontSizePT), new bool?(this.clone.IsBold), new bool?(this.clone.IsItalic), new bool?(this.clone.IsUnderline), new TextAlignment?(this.clone.TextAlign), new TextAlignment?(this.clone.TextOrientation), new double?(this.clone.LineHeightPT), new int?(this.clone.CharacterSpacing));
            }
        }

        /// <summary>
        /// Commits the clone to a TextContainer field by field, including Width and Height, which
        /// the PathContainer overload leaves out; a null tc is ignored.
        /// </summary>
        public void ApplyTo(TextContainer tc)
        {
            bool flag = tc == null;
            if (!flag)
            {
                tc.Text = this.clone.Text;
                tc.FontFamily = this.clone.FontFamily;
                tc.FontSizePT = this.clone.FontSizePT;
                tc.IsBold = this.clone.IsBold;
                tc.IsItalic = this.clone.IsItalic;
                tc.IsUnderline = this.clone.IsUnderline;
                tc.TextAlign = this.clone.TextAlign;
                tc.TextOrientation = this.clone.TextOrientation;
                tc.LineHeightPT = this.clone.LineHeightPT;
                tc.CharacterSpacing = this.clone.CharacterSpacing;
                tc.Width = this.clone.Width;
                tc.Height = this.clone.Height;
            }
        }
    }
}
