using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace ValriLia
{
    /// <summary>
    /// Base for popup menus. A transparent canvas the size of the window sits behind the content
    /// that the derived class supplies. Any click that reaches the canvas is outside the menu and
    /// calls OnClickOutside.
    /// </summary>
    public abstract class MyContextMenu
    {
        private Point _location;
        private bool _isShowing;
        private Popup _popup;
        private Grid _grid;
        private Canvas _canvas;
        private FrameworkElement _content;

        public delegate void OnClosed(object sender, EventArgs e);

        /// <summary>
        /// Occurs when the popup is closed.
        /// </summary>
        public event OnClosed Closed;

        /// <summary>
        /// Initiates the popup.
        /// </summary>
        public void Show(Point location)
        {
            // Show cannot be called again until Close has reset _isShowing.
            if (_isShowing)
            {
                throw new InvalidOperationException();
            }
            _isShowing = true;
            _location = location;

            ConstructPopup();
            _popup.IsOpen = true;
            _popup.Closed += new EventHandler(_popup_Closed);
        }

        void _popup_Closed(object sender, EventArgs e)
        {
            _popup.Closed -= new EventHandler(_popup_Closed);
            try
            {
                // Closed is raised without a null check. With no subscriber the resulting
                // exception is swallowed by the empty catch, as is any exception thrown by a
                // handler.
                Closed(this, null);
            }
            catch { }
        }

        /// <summary>
        /// Destroys the popup.
        /// </summary>
        public void Close()
        {
            _popup.Closed -= new EventHandler(_popup_Closed);
            _isShowing = false;
            if (_popup != null)
            {
                _popup.IsOpen = false;
            }
            try
            {
                Closed(this, null);
            }
            catch { }
        }

        /// <summary>
        /// What to do when the user clicks on the canvas which by definition is
        /// anywhere outside the popup.
        /// </summary>
        protected virtual void OnClickOutside()
        {
            Close();
        }

        private void ConstructPopup()
        {
            if (_popup != null)
            {
                // Detach the previous content so it can be placed in the new popup.
                _grid.Children.Clear();
                _popup.Child = null;
            }

            _popup = new Popup();

            _grid = new Grid();
            _popup.Child = _grid;

            _canvas = new Canvas();
            // Can't close unless clicked outside available area.
            _canvas.MouseLeftButtonDown += delegate(object sender, MouseButtonEventArgs args)
            {
                // The click is marked handled so it stops here and does not also act on the
                // element under the pointer.
                args.Handled = true;
                OnClickOutside();
            };

            _canvas.MouseRightButtonDown += delegate(object sender, MouseButtonEventArgs args)
            {
                args.Handled = true;
                OnClickOutside();
            };
            // The canvas gets a transparent brush rather than no background so that its empty area
            // is hit-testable and receives clicks.
            _canvas.Background = new SolidColorBrush(Colors.Transparent);
            _grid.Children.Add(_canvas);

            _content = this.GetContent();
            _content.HorizontalAlignment = HorizontalAlignment.Left;
            _content.VerticalAlignment = VerticalAlignment.Top;
            var windowHeight = App.Current.Host.Content.ActualHeight;
            var mouseHeight = _location.Y;
            // If less than 380 px remain below the pointer, the menu is anchored to the bottom so
            // it opens upward and its bottom edge sits at the pointer. For example, with a window
            // height of 800 and Y of 600, the bottom margin is 200. Math.Max keeps the margin from
            // going negative when Y is past the window edge.
            if (windowHeight - _location.Y < 380)
            {
                _content.VerticalAlignment = VerticalAlignment.Bottom;
                _content.Margin = new Thickness(_location.X, 0, 0, Math.Max(0, windowHeight - _location.Y));
            }
            else
                _content.Margin = new Thickness(_location.X, _location.Y, 0, 0);
            _grid.Children.Add(_content);

            // The size is taken once, when the popup is built.
            UpdateSize();
        }


        /// <summary>
        /// Updates the width and height based on the current visible portion of the screen.
        /// </summary>
        private void UpdateSize()
        {
            _grid.Width = App.Current.Host.Content.ActualWidth;
            _grid.Height = App.Current.Host.Content.ActualHeight/GlobalConfig.SystemScale;

            if (_canvas != null)
            {
                _canvas.Width = _grid.Width;
                _canvas.Height = _grid.Height;
            }
        }

        /// <summary>
        /// The Popup content provided by the derived class.
        /// </summary>
        protected abstract FrameworkElement GetContent();

        #region Constructor

        protected MyContextMenu()
        {
        }

        #endregion

    }
}
