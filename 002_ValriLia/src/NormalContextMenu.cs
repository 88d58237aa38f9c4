/*
 * Shows a given element as a context menu, placed either at a stored mouse event's position or at
 * an explicit point, and hands that element to the base menu as its content. The stored event is
 * handed back only when the element is an Adornermenu with SelectedOther set.
 */
using System.Windows.Controls.Primitives;
using Quarafen.ImageEditor;
using System.Windows.Input;
using ImageTools;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.ServiceModel.DomainServices.Client;
using System.Windows.Resources;
using ImageTools.IO;
using ImageTools.IO.Gif;
using GeneralInterFace;
using QuarafenGif;

using ZXing;
using ZXing.QrCode;

namespace ValriLia
{
    public class NormalContextMenu:MyContextMenu
    {
        System.Windows.FrameworkElement menuList;
        System.Windows.Input.MouseEventArgs mouseEvent;
        public NormalContextMenu(System.Windows.FrameworkElement menuList,System.Windows.Input.MouseEventArgs mouseEvent)
        {
            this.menuList = menuList;
            this.mouseEvent = mouseEvent;
        }
        public void Show()
        {
          
                // Passing null to GetPosition measures the point against the root rather than
                // against a particular element.
                Show(mouseEvent.GetPosition(null));

        }
        public void ShowAt(Point location)
        {
            Show(location);
        }
        protected override FrameworkElement GetContent()
        {
            return menuList;
        }

        /// <summary>
        /// Returns null for any other menu type, or when SelectedOther is false.
        /// </summary>
        public MouseEventArgs GetMousePoint()
        {
            Adornermenu adornermenu = menuList as Adornermenu;
            if(adornermenu==null)
                return null;
            if (adornermenu.SelectedOther)
                return mouseEvent;
            return null;
        }
    }
}
