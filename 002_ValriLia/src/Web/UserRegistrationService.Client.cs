namespace ValriLia.Web {
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.ServiceModel;
    using System.ServiceModel.DomainServices.Client;
    using System.Xml.Serialization;
    using ValriLia.Web.Resources;


    /// <summary>
    /// The domain context corresponding to the &quot;UserRegistrationService&quot; domain service.
    /// </summary>
    public sealed class UserRegistrationContext : DomainContext {

        /// <summary>
        /// Initializes a new instance of the UserRegistrationContext class.
        /// </summary>
        public UserRegistrationContext() : 
                this(new WebDomainClient<IUserRegistrationServiceContract>(new System.Uri("ValriLia-Web-UserRegistrationService.svc", System.UriKind.Relative))) {
        }

        /// <summary>
        /// Initializes a new instance of the UserRegistrationContext class.
        /// </summary>
        public UserRegistrationContext(System.Uri serviceUri) : 
                this(new WebDomainClient<IUserRegistrationServiceContract>(serviceUri)) {
        }

        /// <summary>
        /// Initializes a new instance of the UserRegistrationContext class.
        /// </summary>
        public UserRegistrationContext(DomainClient domainClient) : 
                base(domainClient) {
        }

        /// <summary>
        /// Gets the set of all <see cref="RegistrationData"/> entities currently loaded in this <see cref="UserRegistrationContext"/>.
        /// </summary>
        public EntitySet<RegistrationData> RegistrationDatas {
            get {
                // This set only holds what has been loaded; it stays empty until GetUsersQuery has
                // been run through Load.
                return base.EntityContainer.GetEntitySet<RegistrationData>();
            }
        }

        /// <summary>
        /// Creates a new <see cref="EntityQuery{RegistrationData}"/> to query <see cref="RegistrationData"/> entities.
        /// </summary>
        ///<remarks>
        /// Intended for use in scenarios where LINQ query syntax is unavailable or undesirable.
        /// Developers using Visual Basic or C# typically prefer the compiled query support described at
        /// http://go.microsoft.com/fwlink/?LinkId=236938. The two approaches may be used interchangeably.
        ///</remarks>
        public EntityQuery<RegistrationData> GetUsersQuery() {
            // No parameters are passed, so null stands in for the dictionary.
            this.ValidateMethod("GetUsersQuery", null);
            // Unlike the authentication queries, this one is composable (last flag true), so the
            // caller may add filtering, paging or sorting that the server applies.
            return base.CreateQuery<RegistrationData>("GetUsers", null, false, true);
        }

        /// <summary>
        /// Invokes the 'CreateUser' operation.
        /// </summary>
        /// <param name="user">
        /// The 'user' parameter.
        /// </param>
        /// <param name="password">
        /// The 'password' parameter.
        /// </param>
        /// <param name="callback">
        /// Optional user-supplied action to execute when the invoke operation completes. The
        /// action receives an <see cref="InvokeOperation{T}"/> instance as a parameter, from which
        /// results, as well as information about errors and status, can be obtained.
        /// </param>
        /// <param name="userState">An optional user-supplied state object that will be passed along to the invoke completion action.</param>
        public InvokeOperation<CreateUserStatus> CreateUser(RegistrationData user, [StringLength(50, MinimumLength=6, ErrorMessageResourceName="ValidationErrorBadPasswordLength", ErrorMessageResourceType=typeof(ValidationErrorResources))] [Required(ErrorMessageResourceName="ValidationErrorRequiredField", ErrorMessageResourceType=typeof(ValidationErrorResources))] string password, Action<InvokeOperation<CreateUserStatus>> callback, object userState) {
            // Parameter names must match the server's CreateUser signature exactly.
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("user", user);
            parameters.Add("password", password);
            // This checks the StringLength and Required attributes on the password parameter, so a
            // missing password or one outside 6 to 50 characters throws before any call is made.
            this.ValidateMethod("CreateUser", parameters);
            // hasSideEffects is true, so the invocation is sent as a POST; the callback and
            // userState are passed through unchanged.
            return this.InvokeOperation<CreateUserStatus>("CreateUser", typeof(CreateUserStatus), parameters, /*hasSideEffects*/true, callback, userState);
        }

        /// <summary>
        /// Invokes the 'CreateUser' operation.
        /// </summary>
        /// <param name="user">
        /// The 'user' parameter.
        /// </param>
        /// <param name="password">
        /// The 'password' parameter.
        /// </param>
        public InvokeOperation<CreateUserStatus> CreateUser(RegistrationData user, [StringLength(50, MinimumLength=6, ErrorMessageResourceName="ValidationErrorBadPasswordLength", ErrorMessageResourceType=typeof(ValidationErrorResources))] [Required(ErrorMessageResourceName="ValidationErrorRequiredField", ErrorMessageResourceType=typeof(ValidationErrorResources))] string password) {
            // This overload has no callback; completion and errors are observed through the
            // returned operation.
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("user", user);
            parameters.Add("password", password);
            this.ValidateMethod("CreateUser", parameters);
            // The non-generic InvokeOperation returns the base type, so the result is cast; the
            // typeof argument makes the runtime type match the cast.
            return ((InvokeOperation<CreateUserStatus>)(this.InvokeOperation("CreateUser", typeof(CreateUserStatus), parameters, /*hasSideEffects*/true, null, null)));
        }

        /// <summary>
        /// Creates a new instance of the entity container for the domain service.
        /// </summary>
        protected override System.ServiceModel.DomainServices.Client.EntityContainer CreateEntityContainer() {
            // The base class calls this once to build the container that backs RegistrationDatas.
            return new UserRegistrationContextEntityContainer();
        }

        #region Nested Service Contract

        /// <summary>
        /// Contract interface used by the UserRegistrationContext class.
        /// </summary>
        [System.ServiceModel.ServiceContractAttribute()]
        public interface IUserRegistrationServiceContract {
            /// <summary>
            /// Asynchronous operation invoker for the &apos;CreateUser&apos; domain service operation.
            /// </summary>
            [System.ServiceModel.FaultContractAttribute(typeof(System.ServiceModel.DomainServices.Client.DomainServiceFault), Action="http://tempuri.org/UserRegistrationService/CreateUserDomainServiceFault", Name="DomainServiceFault", Namespace="DomainServices")]
            [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/UserRegistrationService/CreateUser", ReplyAction="http://tempuri.org/UserRegistrationService/CreateUserResponse")]
            System.IAsyncResult BeginCreateUser(ValriLia.Web.RegistrationData user, string password, System.AsyncCallback callback, object asyncState);
    
            /// <summary>
            /// Gets the result of the Begin&lt;Operation&gt; operation.
            /// </summary>
            ValriLia.Web.CreateUserStatus EndCreateUser(System.IAsyncResult result);

            /// <summary>
            /// Asynchronous operation invoker for the &apos;GetUsers&apos; domain service query.
            /// </summary>
            [System.ServiceModel.FaultContractAttribute(typeof(System.ServiceModel.DomainServices.Client.DomainServiceFault), Action="http://tempuri.org/UserRegistrationService/GetUsersDomainServiceFault", Name="DomainServiceFault", Namespace="DomainServices")]
            [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/UserRegistrationService/GetUsers", ReplyAction="http://tempuri.org/UserRegistrationService/GetUsersResponse")]
            [System.ServiceModel.Web.WebGetAttribute()]
            System.IAsyncResult BeginGetUsers(System.AsyncCallback callback, object asyncState);
    
            /// <summary>
            /// Gets the result of the Begin&lt;Query&gt; operation.
            /// </summary>
            System.ServiceModel.DomainServices.Client.QueryResult<ValriLia.Web.RegistrationData> EndGetUsers(System.IAsyncResult result);
        }

        #endregion

        /// <summary>
        /// Entity container that represents the shape of the UserRegistrationService domain service.
        /// </summary>
        internal sealed class UserRegistrationContextEntityContainer : EntityContainer {

            public UserRegistrationContextEntityContainer() {
                // None makes this set read-only on the client: registration data can be loaded but
                // never inserted, edited or deleted through submit, so accounts are created only
                // through CreateUser.
                this.CreateEntitySet<RegistrationData>(System.ServiceModel.DomainServices.Client.EntitySetOperations.None);
            }
        }
    }
}
