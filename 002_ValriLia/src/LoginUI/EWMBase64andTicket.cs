/*
 * Defines the data contract for the JSON reply of the QR-code login request. It carries the code
 * image as a Base64 string and the ticket that is later polled to learn whether the login
 * finished.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.ServiceModel.DomainServices.Client.ApplicationServices;
using System.ServiceModel.DomainServices.Client;
using System.Windows.Browser;
using System.Windows.Interop;
using System.Windows.Threading;
using System.Runtime.Serialization;

namespace ValriLia.LoginUI
{
    [DataContract]
    /// <summary>
    /// 登录票据和二维码 数据结构
    /// </summary>
    public class EWMBase64andTicket
    {
        [DataMember]
        public string EWMBase64 { get; set; }
        [DataMember]
        public string Ticket { get; set; }
    }
}
