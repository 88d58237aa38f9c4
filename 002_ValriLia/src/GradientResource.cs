/*
 * Describes a gradient resource made of one or more lists of color stops. A new instance is local,
 * owned by the signed-in user, gets a GUID-based .png ID and starts with one white-to-black stop
 * list. SelectedStops picks which list GradientStops exposes. Each read of GradientStops wraps the
 * selected list in a new GradientStopValues, so SelectedStops must be set before it is read.
 */
using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Media;


using System;
using System.Collections.ObjectModel;


using System.Runtime.InteropServices;
using System.Windows.Threading;

using FirstLook.ServiceModel.DomainServices.Client.Security;
using System.Windows.Resources;
using System.Windows.Controls;

using System.ServiceModel.DomainServices.Client;
using ValriLia.Web.Models;

namespace ValriLia
{
    /// <summary>
    /// The stop lists are serialized with the other DataMember members; the current selection is
    /// not.
    /// </summary>
    [DataContract]
    public class GradientResource : BaseViewModel, IResource
    {
        public GradientResource()
        {
            IsLocal = true;
            UserName = WebContext.Current.User.Name;
            ID = Guid.NewGuid().ToString() + ".png";
            ListMyStops = new ObservableCollection<MyStops>();
            MyStops stops = new MyStops();
            stops.MyStopList.Add(new MyStop { Color = Colors.White, Offset = 0 });
            stops.MyStopList.Add(new MyStop { Color = Colors.Black, Offset = 1 });
            ListMyStops.Add(stops);
        }

        /// <summary>
        /// An empty owner name counts as the signed-in user's own.
        /// </summary>
        public bool IsAuthor
        {
            get
            {
                return (this.UserName == WebContext.Current.User.Name || this.UserName == "");
            }
        }

        public Visibility ShowSet
        {
            get
            {
                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Upload is offered only for local gradients and only to three roles. Unlike path and
        /// vector resources, BaseUploader is not among them.
        /// </summary>
        public Visibility ShowUpload
        {
            get
            {
                if ((WebContext.Current.User.IsInRole("ExtendUploader") || WebContext.Current.User.IsInRole("ResourceManager") || WebContext.Current.User.IsInRole("ResourceReleaser")) && IsLocal)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        [DataMember]
        public bool IsLocal { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string ID { get; set; }

        [DataMember]
        public string UserName { get; set; }

        [DataMember]
        public double Width { get; set; }

        [DataMember]
        public double Height { get; set; }

        [DataMember]
        public ResourceTypeEnum RT { get; set; }

        [DataMember]
        public ObservableCollection<MyStops> ListMyStops { get; set; }

        MyStops selectedStops;

        /// <summary>
        /// Before switching, a change for MyStopList is raised on the previously selected list;
        /// then GradientStops is announced for the new one. SelectedStops itself raises no change.
        /// </summary>
        public MyStops SelectedStops
        {
            get
            {
                return selectedStops;
            }
            set
            {
                if (selectedStops != null)
                {
                    selectedStops.RaisePropertyChanged("MyStopList");
                }
                selectedStops = value;
                RaisePropertyChanged("GradientStops");
            }
        }

        public GradientStopValues GradientStops
        {
            // A null selection makes this getter throw a NullReferenceException.
            get { return new GradientStopValues() { GradientStops = selectedStops.MyStopList }; }
        }

        public override string ToString()
        {
            return RT.ToString();
        }
    }

    /// <summary>
    /// One serializable list of gradient stops, which starts empty.
    /// </summary>
    [DataContract]
    public class MyStops :  BaseViewModel
    {
        [DataMember]
        public ObservableCollection<MyStop> MyStopList { get; set; }

        public MyStops()
        {
            MyStopList = new ObservableCollection<MyStop>();
        }
    }
}
