/*
 * Builds WCF clients by reflection. The service name is the contract interface name without its
 * first character, e.g. IReportService gives ReportService. ReportService, UploadService and
 * UploadOssService go to fixed absolute addresses using the 20 MB binding. Every other service is
 * resolved against the application's source address with the unlimited binding, plus
 * SiteCookieBehavior so the site's cookies travel with each call. SafeClose ends a client whether
 * or not its channel has faulted.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Windows;

namespace ValriLia
{
    public static class WcfFactory<TServiceClient, TService> where TService : class where TServiceClient : ClientBase<TService>, TService
    {
        public static TServiceClient CreateServiceClient()
        {
            // Little bit of reflection magic here :-)

            string serviceName = typeof(TService).Name.Substring(1, typeof(TService).Name.Length - 1);
            if (serviceName == "ReportService")
            {
                string serviceUrl = "http://reports.example/Report/" + serviceName + ".svc";
                var endpointAddress = new EndpointAddress(new Uri(serviceUrl), new AddressHeader[] { });
                // TServiceClient needs a public (Binding, EndpointAddress) constructor. Without
                // one, GetConstructor returns null and the Invoke call throws
                // NullReferenceException.
                var constructor = typeof(TServiceClient).GetConstructor(new[] { typeof(Binding), typeof(EndpointAddress) });
                return (TServiceClient)constructor.Invoke(new object[] { WcfFactory<TServiceClient, TService>.custmoerBinding1(), endpointAddress });
               

            }
            else
            {
            // Only the last branch uses this path.
            string servicePath = "/Services/" + serviceName + ".svc";

            if (serviceName == "UploadService" || serviceName == "UploadOssService")
            {
                string serviceUrl = "http://export.example/" + serviceName + ".svc";
                var endpointAddress = new EndpointAddress(new Uri(serviceUrl), new AddressHeader[] { });
                var constructor = typeof(TServiceClient).GetConstructor(new[] { typeof(Binding), typeof(EndpointAddress) });
                return (TServiceClient)constructor.Invoke(new object[] { WcfFactory<TServiceClient, TService>.custmoerBinding1(), endpointAddress });
            }
            else
            {
                String host = "";
                try
                {
                    host = Application.Current.Host.Source.Host;
                }
                catch
                {

                }

                // servicePath starts with "/", so it replaces the whole path of the source
                // address. For example, an application loaded from host/ClientBin/App.xap calls
                // host/Services/FooService.svc.
                var endpointAddress = new EndpointAddress(new Uri(Application.Current.Host.Source, servicePath), new AddressHeader[] { });
                var constructor = typeof(TServiceClient).GetConstructor(new[] { typeof(Binding), typeof(EndpointAddress) });
               // Client for same-host services, with no message size limit.
               TServiceClient client = (TServiceClient)constructor.Invoke(new object[] { WcfFactory<TServiceClient, TService>.custmoerBinding(), endpointAddress });
                // The site's sign-in cookie goes with every call, so the services know the signed-in user.
                client.Endpoint.Behaviors.Add(new SiteCookieBehavior());
                return client;
            }
            }
        }

        /// <summary>
        /// Calling Close on a faulted channel throws, so a faulted client is aborted instead. If
        /// Close throws anyway, Abort is tried, and every exception is swallowed. A null client is
        /// ignored.
        /// </summary>
        public static void SafeClose(ICommunicationObject client)
        {
            if (client == null) return;

            try
            {
                if (client.State != CommunicationState.Faulted)
                {
                    client.Close();
                }
                else
                {
                    client.Abort();
                }
            }
            catch
            {
                try
                {
                    client.Abort();
                }
                catch { }
            }
        }

        /// <summary>
        /// Binary message encoding over HTTP, with both size limits at Int32.MaxValue (2147483647
        /// bytes); used for same-host services.
        /// </summary>
        private static Binding custmoerBinding()
        {

            BinaryMessageEncodingBindingElement bindingElement = new BinaryMessageEncodingBindingElement();

            HttpTransportBindingElement httpBindingElement = new HttpTransportBindingElement()
            {
              
                MaxBufferSize = Int32.MaxValue,
                
                MaxReceivedMessageSize = 2147483647
            };

            return new CustomBinding(bindingElement, httpBindingElement);
        }

        /// <summary>
        /// Same settings as custmoerBinding.
        /// </summary>
        private static Binding custmoerBinding3()
        {

            BinaryMessageEncodingBindingElement bindingElement =   new BinaryMessageEncodingBindingElement();
               

            HttpTransportBindingElement httpBindingElement = new HttpTransportBindingElement()
            {
                
                MaxBufferSize = Int32.MaxValue,
                
                MaxReceivedMessageSize = 2147483647
            };
           


            return new CustomBinding(  bindingElement, httpBindingElement);
        }
        /// <summary>
        /// 104857600 bytes is 100 × 1048576, i.e. 100 MiB for both limits.
        /// </summary>
        private static Binding custmoerBinding2()
        {

            BinaryMessageEncodingBindingElement bindingElement = new BinaryMessageEncodingBindingElement();

            HttpTransportBindingElement httpBindingElement = new HttpTransportBindingElement()
            {
                MaxBufferSize = 104857600,//100m
                MaxReceivedMessageSize = 104857600
            };

            return new CustomBinding(  bindingElement, httpBindingElement);
        }
        /// <summary>
        /// 20971520 bytes is 20 × 1048576, i.e. 20 MiB; used for the report and upload endpoints.
        /// </summary>
        private static Binding custmoerBinding1()
        {
            
            BinaryMessageEncodingBindingElement bindingElement = new BinaryMessageEncodingBindingElement();

            HttpTransportBindingElement httpBindingElement = new HttpTransportBindingElement()
            {
                
                MaxBufferSize = 20971520,
               
                MaxReceivedMessageSize = 20971520
            };

            return new CustomBinding( bindingElement, httpBindingElement);
        }

         private static Binding httpbaseBinding()
        {
          // A basic HTTP binding with security mode None, so no transport or message security is
          // applied.
          return new BasicHttpBinding()
            {
                Security =
                {
                    Mode = BasicHttpSecurityMode.None 
                }
            }; 



        }
    }

    /// <summary>Sends the cookies the site set for the service's address (the sign-in among them) with each call.</summary>
    class SiteCookieBehavior : System.ServiceModel.Description.IEndpointBehavior, System.ServiceModel.Dispatcher.IClientMessageInspector
    {
        public void AddBindingParameters(System.ServiceModel.Description.ServiceEndpoint endpoint, BindingParameterCollection bindingParameters) { }
        /// <summary>
        /// Registering itself as a message inspector makes BeforeSendRequest run for each outgoing
        /// message on this client.
        /// </summary>
        public void ApplyClientBehavior(System.ServiceModel.Description.ServiceEndpoint endpoint, System.ServiceModel.Dispatcher.ClientRuntime clientRuntime) { clientRuntime.MessageInspectors.Add(this); }
        public void ApplyDispatchBehavior(System.ServiceModel.Description.ServiceEndpoint endpoint, System.ServiceModel.Dispatcher.EndpointDispatcher endpointDispatcher) { }
        public void Validate(System.ServiceModel.Description.ServiceEndpoint endpoint) { }

        public object BeforeSendRequest(ref Message request, IClientChannel channel)
        {
            // Asks the DomainClient cookie store for the Cookie header that matches the channel's
            // remote address.
            string cookies = System.ServiceModel.DomainServices.Client.DomainClient.Cookies.GetCookieHeader(channel.RemoteAddress.Uri);
            // With no cookies, the message goes out unchanged.
            if (cookies == "")
                return null;
            object value;
            // An HTTP property already on the message is reused so its other headers survive;
            // otherwise a new one is made.
            HttpRequestMessageProperty http = request.Properties.TryGetValue(HttpRequestMessageProperty.Name, out value) ? (HttpRequestMessageProperty)value : new HttpRequestMessageProperty();
            http.Headers[System.Net.HttpRequestHeader.Cookie] = cookies;
            // Writing the property back is needed when it was newly created; returning null passes
            // no correlation state to AfterReceiveReply.
            request.Properties[HttpRequestMessageProperty.Name] = http;
            return null;
        }

        public void AfterReceiveReply(ref Message reply, object correlationState) { }
    }
}
