/*
 * Builds WCF client proxies for a service contract, picking the endpoint and binding from the
 * contract's type name. The report service lives under the configured report URL, and the two
 * upload services live under the upload URL. Every other service is placed under the hosting
 * application's own origin. Each binding pairs binary message encoding with an HTTP transport.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Windows;

namespace Quarafen.ImageEditor
{
    public static class ImageWcfFactory<TServiceClient, TService>
        where TServiceClient : ClientBase<TService>, TService
        where TService : class
    {
        public static TServiceClient CreateServiceClient()
        {
            // Drops the first character of the contract name, so IReportService becomes
            // ReportService, which is matched exactly and used as the .svc file name.
            var serviceName = typeof(TService).Name.Substring(1, typeof(TService).Name.Length - 1);
            if (serviceName == "ReportService")
            {
                var domainURL = Config.ImageEditorConfig.Report_Url;
                string serviceURI = string.Format("{0}/Report/{1}.svc", domainURL, serviceName);
                var remoteAddress = new EndpointAddress(new Uri(serviceURI), new AddressHeader[] { });

                // Generic constraints cannot require a constructor with parameters, so reflection
                // finds a public (Binding, EndpointAddress) constructor; without one, Invoke runs
                // on null and throws.
                var ctor = typeof(TServiceClient).GetConstructor(new[] { typeof(Binding), typeof(EndpointAddress) });
                return (TServiceClient)ctor.Invoke(new object[] { custmoerBinding1(), remoteAddress });
            }




            // Upload endpoints sit directly under Upload_Url with no Report segment, for example
            // {Upload_Url}/UploadOssService.svc.
            if (serviceName == "UploadService" || serviceName == "UploadOssService")
            {
                var domainURL = Config.ImageEditorConfig.Upload_Url;
                string serviceURI = string.Format("{0}/{1}.svc",domainURL, serviceName);
                var remoteAddress = new EndpointAddress(new Uri(serviceURI), new AddressHeader[] { });
                var ctor = typeof(TServiceClient).GetConstructor(new[] { typeof(Binding), typeof(EndpointAddress) });
                return (TServiceClient)ctor.Invoke(new object[] { custmoerBinding1(), remoteAddress });
            }
            else
            {
                string serviceURI = string.Format("/Services/{0}.svc", serviceName);
                // A path starting with a slash replaces the base URI's path, so only the scheme,
                // host and port of Host.Source are kept.
                var remoteAddress = new EndpointAddress(new Uri(Application.Current.Host.Source, serviceURI), new AddressHeader[] { });
                var ctor = typeof(TServiceClient).GetConstructor(new[] { typeof(Binding), typeof(EndpointAddress) });
                return (TServiceClient)ctor.Invoke(new object[] { custmoerBinding(), remoteAddress });
            }
        }

        private static Binding custmoerBinding()
        {
            // The transport element comes last because a custom binding's stack must end in its
            // transport, and both size limits are raised together because a buffered transfer
            // holds the whole message.
            var encoding = new BinaryMessageEncodingBindingElement();
            HttpTransportBindingElement trans = new HttpTransportBindingElement();
            trans.MaxBufferSize = Int32.MaxValue;
            trans.MaxReceivedMessageSize = Int32.MaxValue;
            return new CustomBinding(new BindingElement[] { encoding, trans });    
        }


        private static Binding custmoerBinding3()
        {
            var encoding = new BinaryMessageEncodingBindingElement();
            HttpTransportBindingElement trans = new HttpTransportBindingElement();
            trans.MaxBufferSize = Int32.MaxValue;
            trans.MaxReceivedMessageSize = Int32.MaxValue;
            return new CustomBinding(new BindingElement[] { encoding, trans });
        }

        private static Binding custmoerBinding2()
        {
            var encoding = new BinaryMessageEncodingBindingElement();
            HttpTransportBindingElement trans = new HttpTransportBindingElement();
            // 1024 × 1024 × 100 = 104,857,600 bytes.
            trans.MaxBufferSize = 1024*1024*100;
            trans.MaxReceivedMessageSize = 1024 * 1024 * 100;
            return new CustomBinding(new BindingElement[] { encoding, trans });
        }


        private static Binding custmoerBinding1()
        {
            var encoding = new BinaryMessageEncodingBindingElement();
            HttpTransportBindingElement trans = new HttpTransportBindingElement();
            // 1024 × 1024 × 20 = 20,971,520 bytes, the cap used for report and upload messages.
            trans.MaxBufferSize = 1024 * 1024 * 20 * 1;
            trans.MaxReceivedMessageSize = 1024 * 1024 * 20 * 1;
            return new CustomBinding(new BindingElement[] { encoding, trans });
        }

        private static Binding httpbaseBinding()
        {
            // Plain SOAP over HTTP, with security set explicitly to None.
            return new BasicHttpBinding
            {
                Security =
                {
                    Mode = BasicHttpSecurityMode.None
                }
            };
        }
    }
}
