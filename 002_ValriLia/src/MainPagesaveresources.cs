/*
 * SaveResource passes istofav unchanged to savetbi and adds no logic of its own.
 */
using System.ComponentModel.DataAnnotations;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using FirstLook.ServiceModel.DomainServices.Client;
using ValriLia;

namespace ValriLia
{
    public partial class MainPage
    {
        public void SaveResource(bool istofav)
        {
            savetbi(istofav);
        }
    }
}
