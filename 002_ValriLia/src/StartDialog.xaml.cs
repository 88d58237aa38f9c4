/*
 * A start dialog whose buttons and category menus close it with a true DialogResult and record the
 * choice for the caller. itemselected reports the kind of action: 0 for browsing products, 1 for
 * new and 2 for open. It stays -1 on Cancel. Category IDs and tab indices go into static fields of
 * ProductDialog, which the caller can read after the dialog closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using ValriLia.Web.Services;
using System.ServiceModel.DomainServices.Client;

namespace ValriLia
{
    public partial class StartDialog : FloatableWindow
    {
        public int itemselected = -1;
        public StartDialog()
        {
            InitializeComponent();

            ProductDomainContext product = new ProductDomainContext();
            // Each menu drops IDs -1 and 1 from its source and caps it at 10 or 11 items. It then
            // appends one "更多" entry with ID -1, so -1 marks that entry uniquely.
            List<ClientCategory> categoriesB = (ClientClasses.ClientCates()).Where(p => (p.ID != -1) && (p.ID != 1)).Take(10).ToList();

            categoriesB.Add(new ClientCategory() { ID = -1, ProductClassName = "更多" });
            BclassMenu.DataContext = categoriesB;

            List<ClientCategory> categories = (ClientClasses.ClientBCates()).Where(p => (p.ID != -1) && (p.ID != 1)).Take(11).ToList();

            categories.Add(new ClientCategory() { ID = -1, ProductClassName = "更多", icon = "\ue6f3" });
            BusinessBclassMenu.DataContext = categories;
        }

        

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void BusinessBclassMenu_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // AddedItems is empty when the selection is cleared, and in that case the dialog stays
            // open.
            if (null != e.AddedItems)
            {
                if (e.AddedItems.Count() > 0)
                {
                    // Selecting the "更多" entry passes its ID -1 on like any other category.
                    ProductDialog.bussnesbsclassID = (e.AddedItems[0] as ClientCategory).ID;
                    itemselected = 0;
                    this.DialogResult = true;
                }
            }
        }

        private void BclassMenu_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (null != e.AddedItems)
            {
                if (e.AddedItems.Count() > 0)
                {
                    ProductDialog.bclassID = (e.AddedItems[0] as ClientCategory).ID;
                    itemselected = 0;
                    this.DialogResult = true;
                }
            }
        }

        private void button_clicked(object sender, RoutedEventArgs e)
        {
            itemselected = 0;
            this.DialogResult = true;
        }

        private void newbutton_clicked(object sender, RoutedEventArgs e)
        {
            itemselected = 1;
            this.DialogResult = true;
        }

        private void openbutton_clicked(object sender, RoutedEventArgs e)
        {
            itemselected = 2;
            this.DialogResult = true;
        }

        private void allproductbutton_clicked(object sender, RoutedEventArgs e)
        {
            // Each of these buttons picks a ProductDialog tab by index, then closes the dialog the
            // same way as button_clicked.
            ProductDialog.tagIndex = 0;
            itemselected = 0;
            this.DialogResult = true;
        }

        private void myproductbutton_clicked(object sender, RoutedEventArgs e)
        {
            ProductDialog.tagIndex = 1;
            itemselected = 0;
            this.DialogResult = true;
        }

        private void friendsharebutton_clicked(object sender, RoutedEventArgs e)
        {
            ProductDialog.tagIndex = 2;
            itemselected = 0;
            this.DialogResult = true;
        }

        private void favbutton_clicked(object sender, RoutedEventArgs e)
        {
            ProductDialog.tagIndex = 4;
            itemselected = 0;
            this.DialogResult = true;
        }

        private void loadedbutton_clicked(object sender, RoutedEventArgs e)
        {
            ProductDialog.tagIndex = 5;
            itemselected = 0;
            this.DialogResult = true;
        }
    }
}
