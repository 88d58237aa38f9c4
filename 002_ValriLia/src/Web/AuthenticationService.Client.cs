namespace ValriLia.Web {
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.ServiceModel;
    using System.ServiceModel.DomainServices.Client;
    using System.ServiceModel.DomainServices.Client.ApplicationServices;
    using System.Xml.Serialization;


    /// <summary>
    /// The domain context corresponding to the &quot;AuthenticationService&quot; domain service.
    /// </summary>
    public sealed class AuthenticationContext : AuthenticationDomainContextBase {

        /// <summary>
        /// Initializes a new instance of the AuthenticationContext class.
        /// </summary>
        public AuthenticationContext() : 
                this(new WebDomainClient<IAuthenticationServiceContract>(new System.Uri("ValriLia-Web-AuthenticationService.svc", System.UriKind.Relative))) {
        }

        /// <summary>
        /// Initializes a new instance of the AuthenticationContext class.
        /// </summary>
        public AuthenticationContext(System.Uri serviceUri) : 
                this(new WebDomainClient<IAuthenticationServiceContract>(serviceUri)) {
        }

        /// <summary>
        /// Initializes a new instance of the AuthenticationContext class.
        /// </summary>
        public AuthenticationContext(DomainClient domainClient) : 
                base(domainClient) {
        }

        /// <summary>
        /// Gets the set of all <see cref="User"/> entities currently loaded in this <see cref="AuthenticationContext"/>.
        /// </summary>
        public EntitySet<User> Users {
            get {
                return base.EntityContainer.GetEntitySet<User>();
            }
        }

        /// <summary>
        /// Creates a new <see cref="EntityQuery{User}"/> to query <see cref="User"/> entities.
        /// </summary>
        ///<remarks>
        /// Intended for use in scenarios where LINQ query syntax is unavailable or undesirable.
        /// Developers using Visual Basic or C# typically prefer the compiled query support described at
        /// http://go.microsoft.com/fwlink/?LinkId=236938. The two approaches may be used interchangeably.
        ///</remarks>
        public EntityQuery<User> GetUserQuery() {
            // Validates the call against this context's declared operations before a query is
            // built; a failure throws here rather than later on the server.
            this.ValidateMethod("GetUserQuery", null);
            // The two false flags mark this query as having no side effects and not being
            // composable, so clients cannot add filters or sorting to it.
            return base.CreateQuery<User>("GetUser", null, false, false);
        }

        /// <summary>
        /// Creates a new <see cref="EntityQuery{User}"/> to query <see cref="User"/> entities.
        /// </summary>
        ///<remarks>
        /// Intended for use in scenarios where LINQ query syntax is unavailable or undesirable.
        /// Developers using Visual Basic or C# typically prefer the compiled query support described at
        /// http://go.microsoft.com/fwlink/?LinkId=236938. The two approaches may be used interchangeably.
        ///</remarks>
        public EntityQuery<User> LoginQuery(string userName, string password, bool isPersistent, string customData) {
            // The dictionary keys must match the parameter names of the server's Login operation,
            // because parameters are bound by name.
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("userName", userName);
            parameters.Add("password", password);
            parameters.Add("isPersistent", isPersistent);
            parameters.Add("customData", customData);
            // Validation runs over the parameter values before the query is sent, so a value that
            // fails its declared rules throws on the client.
            this.ValidateMethod("LoginQuery", parameters);
            // Login is flagged as having side effects, so it is sent as a POST and never served
            // from a cached GET.
            return base.CreateQuery<User>("Login", parameters, true, false);
        }

        /// <summary>
        /// Creates a new <see cref="EntityQuery{User}"/> to query <see cref="User"/> entities.
        /// </summary>
        ///<remarks>
        /// Intended for use in scenarios where LINQ query syntax is unavailable or undesirable.
        /// Developers using Visual Basic or C# typically prefer the compiled query support described at
        /// http://go.microsoft.com/fwlink/?LinkId=236938. The two approaches may be used interchangeably.
        ///</remarks>
        public EntityQuery<User> LogoutQuery() {
            // Logout takes no parameters, so null is passed in place of an empty dictionary.
            this.ValidateMethod("LogoutQuery", null);
            // Logout is also flagged as having side effects; it returns a User query so the base
            // class can replace the current user with the one the server sends back.
            return base.CreateQuery<User>("Logout", null, true, false);
        }

        /// <summary>
        /// Creates a new instance of the entity container for the domain service.
        /// </summary>
        protected override System.ServiceModel.DomainServices.Client.EntityContainer CreateEntityContainer() {
            // The base class calls this once to build the container; the sets it creates decide
            // which entity types this context can track.
            return new AuthenticationContextEntityContainer();
        }

        #region Nested Service Contract

        /// <summary>
        /// Contract interface used by the AuthenticationContext class.
        /// </summary>
        [System.ServiceModel.ServiceContractAttribute()]
        public interface IAuthenticationServiceContract {
            /// <summary>
            /// Asynchronous operation invoker for the &apos;GetUser&apos; domain service query.
            /// </summary>
            [System.ServiceModel.FaultContractAttribute(typeof(System.ServiceModel.DomainServices.Client.DomainServiceFault), Action="http://tempuri.org/AuthenticationService/GetUserDomainServiceFault", Name="DomainServiceFault", Namespace="DomainServices")]
            [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/AuthenticationService/GetUser", ReplyAction="http://tempuri.org/AuthenticationService/GetUserResponse")]
            [System.ServiceModel.Web.WebGetAttribute()]
            System.IAsyncResult BeginGetUser(System.AsyncCallback callback, object asyncState);
    
            /// <summary>
            /// Gets the result of the Begin&lt;Query&gt; operation.
            /// </summary>
            System.ServiceModel.DomainServices.Client.QueryResult<User> EndGetUser(System.IAsyncResult result);

            /// <summary>
            /// Asynchronous operation invoker for the &apos;Login&apos; domain service query.
            /// </summary>
            [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/AuthenticationService/Login", ReplyAction="http://tempuri.org/AuthenticationService/LoginResponse")]
            [System.ServiceModel.FaultContractAttribute(typeof(System.ServiceModel.DomainServices.Client.DomainServiceFault), Action="http://tempuri.org/AuthenticationService/LoginDomainServiceFault", Name="DomainServiceFault", Namespace="DomainServices")]
            System.IAsyncResult BeginLogin(string userName, string password, bool isPersistent, string customData, System.AsyncCallback callback, object asyncState);
    
            /// <summary>
            /// Gets the result of the Begin&lt;Query&gt; operation.
            /// </summary>
            System.ServiceModel.DomainServices.Client.QueryResult<User> EndLogin(System.IAsyncResult result);

            /// <summary>
            /// Asynchronous operation invoker for the &apos;Logout&apos; domain service query.
            /// </summary>
            [System.ServiceModel.FaultContractAttribute(typeof(System.ServiceModel.DomainServices.Client.DomainServiceFault), Action="http://tempuri.org/AuthenticationService/LogoutDomainServiceFault", Name="DomainServiceFault", Namespace="DomainServices")]
            [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/AuthenticationService/Logout", ReplyAction="http://tempuri.org/AuthenticationService/LogoutResponse")]
            System.IAsyncResult BeginLogout(System.AsyncCallback callback, object asyncState);
    
            /// <summary>
            /// Gets the result of the Begin&lt;Query&gt; operation.
            /// </summary>
            System.ServiceModel.DomainServices.Client.QueryResult<User> EndLogout(System.IAsyncResult result);

            /// <summary>
            /// Asynchronous operation invoker for the &apos;SubmitChanges&apos; domain service operation.
            /// </summary>
            [System.ServiceModel.FaultContractAttribute(typeof(System.ServiceModel.DomainServices.Client.DomainServiceFault), Action="http://tempuri.org/AuthenticationService/SubmitChangesDomainServiceFault", Name="DomainServiceFault", Namespace="DomainServices")]
            [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/AuthenticationService/SubmitChanges", ReplyAction="http://tempuri.org/AuthenticationService/SubmitChangesResponse")]
            System.IAsyncResult BeginSubmitChanges(System.Collections.Generic.IEnumerable<System.ServiceModel.DomainServices.Client.ChangeSetEntry> changeSet, System.AsyncCallback callback, object asyncState);
    
            /// <summary>
            /// Gets the result of the Begin&lt;Operation&gt; operation.
            /// </summary>
            System.Collections.Generic.IEnumerable<System.ServiceModel.DomainServices.Client.ChangeSetEntry> EndSubmitChanges(System.IAsyncResult result);
        }

        #endregion

        /// <summary>
        /// Entity container that represents the shape of the AuthenticationService domain service.
        /// </summary>
        internal sealed class AuthenticationContextEntityContainer : EntityContainer {

            public AuthenticationContextEntityContainer() {
                // Edit permits updates to loaded users but not inserts or deletes, so saving
                // profile changes works while adding or removing a User fails on submit.
                this.CreateEntitySet<User>(System.ServiceModel.DomainServices.Client.EntitySetOperations.Edit);
            }
        }
    }
}
