/*
 * Edits a ResourceData's title, description, keywords, subclass and shared status inside a
 * ResourceDomainContext supplied by the caller. The constructor picks a category list by data type
 * and either restores the category that holds the resource's SclassID or selects the first one. A
 * category change fills SclassIDLBX through BclassIDLBX_SelectionChanged. OK writes the edits into
 * the resource and sets DialogResult true, while Cancel rejects all pending changes in the
 * context.
 */
using System.Windows;
using System.Windows.Controls;
using ValriLia.Web.Models;
using ValriLia.Web.Services;
using System.Linq;

namespace ValriLia.Views
{
    public partial class ResourceEditWindow : FloatableWindow
    {
        private ResourceDomainContext _context;
        private ResourceData _resource;

        public ResourceEditWindow()
        {
            InitializeComponent();

            Rank.Visibility = Visibility.Collapsed;
        }

        public ResourceEditWindow(ResourceDomainContext context,ResourceData resource)
        {
            InitializeComponent();

            _context = context;

            Rank.Visibility = Visibility.Collapsed;

            _resource = resource;
            // Data types 8, 5, 3 and 11 share the category list of type 9; any other type uses its
            // own value (a type with no list of its own, such as Image, takes type 9's), and a null
            // DataType throws here.
            var typid = resource.DataType == 8 || resource.DataType == 5 || resource.DataType == 3 || resource.DataType == 11 ? 9 : resource.DataType.Value;
            // If no list exists for that type, the ImageandVector list is used.
            var intcates = ClientClasses.GetResourceCategory((ValriLia.Web.Models.ResourceTypeEnum)typid) ?? ClientClasses.GetResourceCategory(ValriLia.Web.Models.ResourceTypeEnum.ImageandVector);

    

            BclassIDLBX.ItemsSource = intcates.Where(g => g.ID != -1);

            // Only a SclassID above 20 is searched for; for example, 15 takes the else branch,
            // which selects the first category instead.
            if (resource.SclassID > 20)
            {
                foreach (var c in intcates)
                {
                    var p = c.ProductClasses.FirstOrDefault(gg => gg.ID == resource.SclassID);
                    if (p != null)
                    {
                        BclassIDLBX.SelectedItem = c;
                        SclassIDLBX.ItemsSource = c.ProductClasses.Where(g => g.ID != -1);
                        SclassIDLBX.SelectedValue = resource.SclassID;
                        break;
                    }
                }

                // Attached after restoring, so the restore keeps the resource's own subclass. In
                // the else branch it is attached first, so selecting index 0 fires it and loads
                // that category's first subclass.
                BclassIDLBX.SelectionChanged += BclassIDLBX_SelectionChanged;
            }
            else
            {
                BclassIDLBX.SelectionChanged += BclassIDLBX_SelectionChanged;
                BclassIDLBX.SelectedIndex = 0;
            }

            
            LayoutRoot.DataContext = resource;
            // Status 5 or 8 disables both share buttons, so the user cannot change SharedStatus
            // here.
            if (resource.SharedStatus==5 || resource.SharedStatus==8)
            {
                SetToShared.IsEnabled = false;
                SetToUnShared.IsEnabled = false;
            }
            
        }

        private void rd_Checked(object sender,RoutedEventArgs e)
        {
            // sta is shown only for a radio button whose content ends with (通知), and collapsed for
            // any other.
            if ((sender as RadioButton).Content.ToString().EndsWith("(通知)"))
            {
                sta.Visibility = Visibility.Visible;
                return;
            }
            sta.Visibility = Visibility.Collapsed;
        }

        private void BclassIDLBX_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ClientCategory c = e.AddedItems[0] as ClientCategory;
            SclassIDLBX.ItemsSource = c.ProductClasses.Where(g => g.ID != -1);
            if (SclassIDLBX.Items.Count>0)
            {
                SclassIDLBX.SelectedIndex = 0;
            }
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            // A null or empty title is replaced with 未命名的资源; a title made only of spaces is kept.
            if (_resource.Title == null | _resource.Title == "")
            {
                _resource.Title = "未命名的资源";
            }
            if (_resource.Description == null)
            {
                _resource.Description = "";
            }
            if (_resource.KeyWords == null)
            {
                _resource.KeyWords = "";
            }
            else
            {

                // Same keyword cleanup as for products: "x、y，z" becomes "xy,z".
                _resource.KeyWords = _resource.KeyWords.Trim().Replace("，", ",");
                _resource.KeyWords = _resource.KeyWords.Replace("、", "");
                _resource.KeyWords = _resource.KeyWords.Replace(" ", "");
                _resource.KeyWords = _resource.KeyWords.Replace(" ", "");
            }
            _resource.SclassID = (int)SclassIDLBX.SelectedValue;

            // Shared sets status 1 and unshared sets 0; with neither checked, SharedStatus keeps
            // its value.
            if (SetToShared.IsChecked == true)
            {
                _resource.SharedStatus = 1;
            }
            if (SetToUnShared.IsChecked == true)
            {
                _resource.SharedStatus = 0;
            }

            this.DialogResult = true;
        }


        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            _context.RejectChanges();
            this.DialogResult = false;

        }

        private void storeDomainDataSource_LoadedData(object sender, LoadedDataEventArgs e)
        {
            // A load error is marked handled instead of being raised, and the busy indicator is
            // cleared whether or not loading failed.
            if (e.HasError)
            {
                e.MarkErrorAsHandled();
            }
            updatingbusy.IsBusy = false;
        }

    }
}
