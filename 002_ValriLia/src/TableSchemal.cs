/*
 * A serializable schema entry holding one length value that reads as at least 0.1 and notifies on
 * change.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

using System.Windows.Media.Animation;
using System.Windows.Media.Effects;

using System.Windows;


using System.Runtime.Serialization;
using ImageTools;
using System.Windows.Resources;
using System.ServiceModel.DomainServices.Client;
using System.Windows.Markup;
using System.Windows.Threading;
using System.ComponentModel.DataAnnotations;
using System.IO.IsolatedStorage;

namespace ValriLia
{
	[DataContract]
    public class TableSchemal : BaseViewModel
    {
		private double length;
		[DataMember]
		public double Length
		{
			// The stored value may be below 0.1; only the getter clamps it, so 0 reads as 0.1.
			get { return Math.Max(0.1, length); }
			set { 
				if (length != value)
				{
					length = value; RaisePropertyChanged("Length");
				}
			}
		}
    }
}
