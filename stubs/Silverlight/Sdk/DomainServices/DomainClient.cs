// Stands in for WCF RIA Services' DomainClient and WebDomainClient (System.ServiceModel.DomainServices.Client; no registry serves it).
//
// The protocol between this client and the local server replacement (stubs/Server):
// Every call is an HTTP POST of a JSON object (UTF-8, Content-Type application/json) to <service uri>/<Operation>.
// <service uri> is the Uri given to WebDomainClient, resolved against Application.Current.Host.Source when relative, as
// Silverlight resolved it: Host.Source http://127.0.0.1:5000/ClientBin/ValriLia.xap with "ValriLia-Web-AuthenticationService.svc"
// gives POST http://127.0.0.1:5000/ClientBin/ValriLia-Web-AuthenticationService.svc/Login. The server goes by the last two path
// segments: the service name (before ".svc") and the operation. The cookies the server sets are kept (one jar for every
// service, as the browser's) and sent with later calls, so a Login's cookie names the user to the later calls.
// JSON values are written as DataContractJsonSerializer writes them: an entity is an object of its [DataMember] properties,
// an enum a number, a DateTime "\/Date(<ms since 1970 UTC>[+-hhmm])\/" (the backslashes may be absent), null null.
//  - Query (operation = the query's name, e.g. "GetUser", "Login", "GetMyResourceDatas"):
//      request {"Parameters":{"userName":"a","password":"b","isPersistent":false,"customData":null}}
//              (names as in the generated query method; {} when it has none)
//      answer  {"Entities":[{...},{...}],"TotalCount":2,"IncludedEntities":[{"EntityType":"<class name, e.g. Product>","Entity":{...}}, ...]}
//              "IncludedEntities" (may be absent) holds the associated entities sent along, e.g. the Products of GetFavarites'
//              Favarites: each goes into the entity set of its type, so the associations (Favarite.Product) find it.
//  - Invoke (operation = the invoke's name, e.g. "CreateUser"): request as a query; answer {"Value":<value>}
//  - Submit (operation "SubmitChanges"):
//      request {"ChangeSet":[{"Id":0,"Operation":"Insert"|"Update"|"Delete","EntityType":"<class name, e.g. Product>",
//                              "Entity":{...},"OriginalEntity":{...}|null}, ...]}
//      answer  {"ChangeSet":[{"Id":0,"Entity":{...}}, ...]}: each entity as the server stored it (with its new key after an
//              Insert); an entry may be left out, the client then keeps what it sent.
//  - Failure: any call may answer {"Error":"message"}, with any status; a status other than 200 without a JSON body is a
//    failure too. The operation then has HasError set and Error a DomainOperationException with that message.
using System.IO;
using System.Net;
using System.Runtime.Serialization;
using System.Text;
using System.Windows;

namespace System.ServiceModel.DomainServices.Client
{
    /// <summary>Carries a domain context's calls to its service: one JSON request, one JSON answer.</summary>
    public abstract class DomainClient
    {
        /// <summary>The cookie jar of every service's calls, as the browser's: the sign-in cookie is here for other clients
        /// (the WCF proxies) to send too.</summary>
        public static readonly CookieContainer Cookies = new CookieContainer();

        /// <summary>Sends the request body for the operation and returns the answer's body.</summary>
        public abstract string Invoke(string operation, string requestJson);
    }

    public class WebDomainClient<TContract> : DomainClient where TContract : class
    {
        ChannelFactory<TContract> channelFactory;

        public WebDomainClient(Uri serviceUri) { ServiceUri = serviceUri; }
        public WebDomainClient(Uri serviceUri, bool usesHttps) : this(serviceUri) { }

        public Uri ServiceUri { get; private set; }

        /// <summary>Made on first use; its binding's SendTimeout is the time a call may take.</summary>
        public ChannelFactory<TContract> ChannelFactory
        {
            get
            {
                if (channelFactory == null)
                    channelFactory = new ChannelFactory<TContract>(new BasicHttpBinding(), new EndpointAddress(AbsoluteUri()));
                return channelFactory;
            }
        }

        Uri AbsoluteUri()
        {
            if (ServiceUri.IsAbsoluteUri) return ServiceUri;
            return new Uri(Application.Current.Host.Source, ServiceUri);
        }

        public override string Invoke(string operation, string requestJson)
        {
            var request = (HttpWebRequest)WebRequest.Create(AbsoluteUri().AbsoluteUri.TrimEnd('/') + "/" + operation);
            request.Method = "POST";
            request.ContentType = "application/json; charset=utf-8";
            request.CookieContainer = Cookies;
            request.Timeout = (int)(channelFactory != null ? channelFactory.Endpoint.Binding.SendTimeout : TimeSpan.FromMinutes(1)).TotalMilliseconds;
            byte[] body = Encoding.UTF8.GetBytes(requestJson);
            using (var s = request.GetRequestStream()) s.Write(body, 0, body.Length);
            HttpWebResponse response;
            try { response = (HttpWebResponse)request.GetResponse(); }
            catch (WebException ex)
            {
                response = ex.Response as HttpWebResponse;
                if (response == null) throw;
            }
            using (response)
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                string text = reader.ReadToEnd();
                if (response.StatusCode != HttpStatusCode.OK && !text.TrimStart().StartsWith("{"))
                    throw new DomainOperationException("The server answered " + (int)response.StatusCode + " " + response.StatusDescription + ".");
                return text;
            }
        }
    }

    public class DomainOperationException : Exception
    {
        public DomainOperationException() { }
        public DomainOperationException(string message) : base(message) { }
        public DomainOperationException(string message, Exception innerException) : base(message, innerException) { }
    }

    /// <summary>The fault a domain service sends (named in the generated contracts).</summary>
    [DataContract(Namespace = "DomainServices")]
    public class DomainServiceFault
    {
        [DataMember] public int ErrorCode { get; set; }
        [DataMember] public string ErrorMessage { get; set; }
        [DataMember] public bool IsDomainException { get; set; }
        [DataMember] public string StackTrace { get; set; }
    }

    /// <summary>A query's answer (named in the generated contracts).</summary>
    [DataContract(Namespace = "DomainServices")]
    public class QueryResult<T>
    {
        [DataMember] public System.Collections.Generic.IEnumerable<T> RootResults { get; set; }
        [DataMember] public int TotalCount { get; set; }
    }

    public enum EntityOperationType { None, Insert, Update, Delete }

    /// <summary>One entry of a submitted change set (named in the generated contracts).</summary>
    [DataContract(Namespace = "DomainServices")]
    public class ChangeSetEntry
    {
        [DataMember] public int Id { get; set; }
        [DataMember] public EntityOperationType Operation { get; set; }
        public Entity Entity { get; set; }
        public Entity OriginalEntity { get; set; }
    }
}
