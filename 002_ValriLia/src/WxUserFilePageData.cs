/*
 * Models a selectable file entry and a page wrapper that holds a list of entries. Only IsSelected
 * raises change notification, so only selection updates reach bound views after the initial
 * binding.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace ValriLia
{
    public class WxUserFile : INotifyPropertyChanged
    {
        public int ID { get; set; }
        public string FileName { get; set; }
        public string Title { get; set; }
        public string Image { get; set; }
        public string ImageType { get; set; }
        private bool _isSelected;
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                // The event fires only on a real change, so repeated assignments of the same value
                // stay silent.
                if (_isSelected != value)
                {
                    _isSelected = value;
                    if (PropertyChanged!=null)
                    {
                        PropertyChanged(this, new PropertyChangedEventArgs("IsSelected"));
                    }
                }
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
    }
    public class WxUserFilePageData
    {
        /// <summary>
        /// The lowercase name is kept as it stands, since code may bind to or deserialize into this
        /// exact property name.
        /// </summary>
        public List<WxUserFile> data { get; set; }
    }
}
