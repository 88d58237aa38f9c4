namespace ValriLia.Web.Services {
    using System;
    using System.Collections.Generic;
    using System.ServiceModel;
    using System.ServiceModel.DomainServices.Client;
    using ValriLia.Web.Models;


    /// <summary>
    /// The domain context corresponding to the &quot;ResourceDomainService&quot; domain service.
    /// The user's resources, the shared ones, friends' ones, favourites and shares; the font table
    /// (FontDuizhao) is read only.
    /// </summary>
    public sealed class ResourceDomainContext : DomainContext {

        /// <summary>
        /// Initializes a new instance of the ResourceDomainContext class.
        /// </summary>
        public ResourceDomainContext() : 
                this(new WebDomainClient<IResourceDomainServiceContract>(new System.Uri("ValriLia-Web-Services-ResourceDomainService.svc", System.UriKind.Relative))) {
        }

        /// <summary>
        /// Initializes a new instance of the ResourceDomainContext class.
        /// </summary>
        public ResourceDomainContext(System.Uri serviceUri) : 
                this(new WebDomainClient<IResourceDomainServiceContract>(serviceUri)) {
        }

        /// <summary>
        /// Initializes a new instance of the ResourceDomainContext class.
        /// </summary>
        public ResourceDomainContext(DomainClient domainClient) : 
                base(domainClient) {
        }

        /// <summary>
        /// Gets the set of all <see cref="ResourceData"/> entities currently loaded in this <see cref="ResourceDomainContext"/>.
        /// </summary>
        public EntitySet<ResourceData> ResourceDatas {
            get {
                return base.EntityContainer.GetEntitySet<ResourceData>();
            }
        }

        /// <summary>
        /// Gets the set of all <see cref="ResourceObject"/> entities currently loaded in this <see cref="ResourceDomainContext"/>.
        /// </summary>
        public EntitySet<ResourceObject> ResourceObjects {
            get {
                return base.EntityContainer.GetEntitySet<ResourceObject>();
            }
        }

        /// <summary>
        /// Gets the set of all <see cref="UserFavarite"/> entities currently loaded in this <see cref="ResourceDomainContext"/>.
        /// </summary>
        public EntitySet<UserFavarite> UserFavarites {
            get {
                return base.EntityContainer.GetEntitySet<UserFavarite>();
            }
        }

        /// <summary>
        /// Gets the set of all <see cref="UsersResourceShare"/> entities currently loaded in this <see cref="ResourceDomainContext"/>.
        /// </summary>
        public EntitySet<UsersResourceShare> UsersResourceShares {
            get {
                return base.EntityContainer.GetEntitySet<UsersResourceShare>();
            }
        }

        /// <summary>
        /// Gets the set of all <see cref="FontDuizhao"/> entities currently loaded in this <see cref="ResourceDomainContext"/>.
        /// </summary>
        public EntitySet<FontDuizhao> FontDuizhaos {
            get {
                return base.EntityContainer.GetEntitySet<FontDuizhao>();
            }
        }

        /// <summary>
        /// Creates a new <see cref="EntityQuery{FontDuizhao}"/> to query <see cref="FontDuizhao"/> entities.
        /// </summary>
        public EntityQuery<FontDuizhao> GetFontDuizhaosQuery() {
            this.ValidateMethod("GetFontDuizhaosQuery", null);
            return base.CreateQuery<FontDuizhao>("GetFontDuizhaos", null, false, false);
        }

        /// <summary>
        /// Creates a new <see cref="EntityQuery{ResourceData}"/> to query <see cref="ResourceData"/> entities.
        /// </summary>
        public EntityQuery<ResourceData> GetMyResourceDatasQuery(string keyword, ResourceTypeEnum type) {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("keyword", keyword);
            parameters.Add("type", type);
            this.ValidateMethod("GetMyResourceDatasQuery", parameters);
            return base.CreateQuery<ResourceData>("GetMyResourceDatas", parameters, false, true);
        }

        /// <summary>
        /// Creates a new <see cref="EntityQuery{ResourceData}"/> to query <see cref="ResourceData"/> entities.
        /// </summary>
        public EntityQuery<ResourceData> GetSharedResourceDatasQuery(string keyword, ResourceTypeEnum type) {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("keyword", keyword);
            parameters.Add("type", type);
            this.ValidateMethod("GetSharedResourceDatasQuery", parameters);
            return base.CreateQuery<ResourceData>("GetSharedResourceDatas", parameters, false, true);
        }

        /// <summary>
        /// Creates a new <see cref="EntityQuery{ResourceData}"/> to query <see cref="ResourceData"/> entities.
        /// </summary>
        public EntityQuery<ResourceData> GetFriendResourceDatasQuery(string keyword, string friend, ResourceTypeEnum type) {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("keyword", keyword);
            parameters.Add("friend", friend);
            parameters.Add("type", type);
            this.ValidateMethod("GetFriendResourceDatasQuery", parameters);
            return base.CreateQuery<ResourceData>("GetFriendResourceDatas", parameters, false, true);
        }

        /// <summary>
        /// Creates a new <see cref="EntityQuery{UsersResourceShare}"/> to query <see cref="UsersResourceShare"/> entities.
        /// </summary>
        public EntityQuery<UsersResourceShare> GetUsersResourceSharesQuery() {
            this.ValidateMethod("GetUsersResourceSharesQuery", null);
            return base.CreateQuery<UsersResourceShare>("GetUsersResourceShares", null, false, true);
        }

        /// <summary>
        /// Creates a new <see cref="EntityQuery{UsersResourceShare}"/> to query <see cref="UsersResourceShare"/> entities.
        /// </summary>
        public EntityQuery<UsersResourceShare> GetUsersResourceSharesToMeQuery() {
            this.ValidateMethod("GetUsersResourceSharesToMeQuery", null);
            return base.CreateQuery<UsersResourceShare>("GetUsersResourceSharesToMe", null, false, true);
        }

        /// <summary>
        /// Creates a new <see cref="EntityQuery{UserFavarite}"/> to query <see cref="UserFavarite"/> entities.
        /// </summary>
        public EntityQuery<UserFavarite> GetUserFavaritesQuery(ResourceTypeEnum type) {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("type", type);
            this.ValidateMethod("GetUserFavaritesQuery", parameters);
            return base.CreateQuery<UserFavarite>("GetUserFavarites", parameters, false, true);
        }

        /// <summary>
        /// Creates a new <see cref="EntityQuery{UserFavarite}"/> to query <see cref="UserFavarite"/> entities.
        /// </summary>
        public EntityQuery<UserFavarite> GetUserFavarityByIDQuery(string id) {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("id", id);
            this.ValidateMethod("GetUserFavarityByIDQuery", parameters);
            return base.CreateQuery<UserFavarite>("GetUserFavarityByID", parameters, false, false);
        }

        /// <summary>
        /// Creates a new instance of the entity container for the domain service.
        /// </summary>
        protected override System.ServiceModel.DomainServices.Client.EntityContainer CreateEntityContainer() {
            return new ResourceDomainContextEntityContainer();
        }

        #region Nested Service Contract

        /// <summary>
        /// Contract interface used by the ResourceDomainContext class.
        /// </summary>
        [System.ServiceModel.ServiceContractAttribute()]
        public interface IResourceDomainServiceContract {
            /// <summary>
            /// Asynchronous operation invoker for the &apos;GetFontDuizhaos&apos; domain service query.
            /// </summary>
            [System.ServiceModel.FaultContractAttribute(typeof(System.ServiceModel.DomainServices.Client.DomainServiceFault), Action="http://tempuri.org/ResourceDomainService/GetFontDuizhaosDomainServiceFault", Name="DomainServiceFault", Namespace="DomainServices")]
            [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ResourceDomainService/GetFontDuizhaos", ReplyAction="http://tempuri.org/ResourceDomainService/GetFontDuizhaosResponse")]
            [System.ServiceModel.Web.WebGetAttribute()]
            System.IAsyncResult BeginGetFontDuizhaos(System.AsyncCallback callback, object asyncState);

            /// <summary>
            /// Gets the result of the Begin&lt;Query&gt; operation.
            /// </summary>
            System.ServiceModel.DomainServices.Client.QueryResult<FontDuizhao> EndGetFontDuizhaos(System.IAsyncResult result);

            /// <summary>
            /// Asynchronous operation invoker for the &apos;GetMyResourceDatas&apos; domain service query.
            /// </summary>
            [System.ServiceModel.FaultContractAttribute(typeof(System.ServiceModel.DomainServices.Client.DomainServiceFault), Action="http://tempuri.org/ResourceDomainService/GetMyResourceDatasDomainServiceFault", Name="DomainServiceFault", Namespace="DomainServices")]
            [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ResourceDomainService/GetMyResourceDatas", ReplyAction="http://tempuri.org/ResourceDomainService/GetMyResourceDatasResponse")]
            [System.ServiceModel.Web.WebGetAttribute()]
            System.IAsyncResult BeginGetMyResourceDatas(string keyword, ResourceTypeEnum type, System.AsyncCallback callback, object asyncState);

            /// <summary>
            /// Gets the result of the Begin&lt;Query&gt; operation.
            /// </summary>
            System.ServiceModel.DomainServices.Client.QueryResult<ResourceData> EndGetMyResourceDatas(System.IAsyncResult result);

            /// <summary>
            /// Asynchronous operation invoker for the &apos;GetSharedResourceDatas&apos; domain service query.
            /// </summary>
            [System.ServiceModel.FaultContractAttribute(typeof(System.ServiceModel.DomainServices.Client.DomainServiceFault), Action="http://tempuri.org/ResourceDomainService/GetSharedResourceDatasDomainServiceFault", Name="DomainServiceFault", Namespace="DomainServices")]
            [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ResourceDomainService/GetSharedResourceDatas", ReplyAction="http://tempuri.org/ResourceDomainService/GetSharedResourceDatasResponse")]
            [System.ServiceModel.Web.WebGetAttribute()]
            System.IAsyncResult BeginGetSharedResourceDatas(string keyword, ResourceTypeEnum type, System.AsyncCallback callback, object asyncState);

            /// <summary>
            /// Gets the result of the Begin&lt;Query&gt; operation.
            /// </summary>
            System.ServiceModel.DomainServices.Client.QueryResult<ResourceData> EndGetSharedResourceDatas(System.IAsyncResult result);

            /// <summary>
            /// Asynchronous operation invoker for the &apos;GetFriendResourceDatas&apos; domain service query.
            /// </summary>
            [System.ServiceModel.FaultContractAttribute(typeof(System.ServiceModel.DomainServices.Client.DomainServiceFault), Action="http://tempuri.org/ResourceDomainService/GetFriendResourceDatasDomainServiceFault", Name="DomainServiceFault", Namespace="DomainServices")]
            [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ResourceDomainService/GetFriendResourceDatas", ReplyAction="http://tempuri.org/ResourceDomainService/GetFriendResourceDatasResponse")]
            [System.ServiceModel.Web.WebGetAttribute()]
            System.IAsyncResult BeginGetFriendResourceDatas(string keyword, string friend, ResourceTypeEnum type, System.AsyncCallback callback, object asyncState);

            /// <summary>
            /// Gets the result of the Begin&lt;Query&gt; operation.
            /// </summary>
            System.ServiceModel.DomainServices.Client.QueryResult<ResourceData> EndGetFriendResourceDatas(System.IAsyncResult result);

            /// <summary>
            /// Asynchronous operation invoker for the &apos;GetUsersResourceShares&apos; domain service query.
            /// </summary>
            [System.ServiceModel.FaultContractAttribute(typeof(System.ServiceModel.DomainServices.Client.DomainServiceFault), Action="http://tempuri.org/ResourceDomainService/GetUsersResourceSharesDomainServiceFault", Name="DomainServiceFault", Namespace="DomainServices")]
            [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ResourceDomainService/GetUsersResourceShares", ReplyAction="http://tempuri.org/ResourceDomainService/GetUsersResourceSharesResponse")]
            [System.ServiceModel.Web.WebGetAttribute()]
            System.IAsyncResult BeginGetUsersResourceShares(System.AsyncCallback callback, object asyncState);

            /// <summary>
            /// Gets the result of the Begin&lt;Query&gt; operation.
            /// </summary>
            System.ServiceModel.DomainServices.Client.QueryResult<UsersResourceShare> EndGetUsersResourceShares(System.IAsyncResult result);

            /// <summary>
            /// Asynchronous operation invoker for the &apos;GetUsersResourceSharesToMe&apos; domain service query.
            /// </summary>
            [System.ServiceModel.FaultContractAttribute(typeof(System.ServiceModel.DomainServices.Client.DomainServiceFault), Action="http://tempuri.org/ResourceDomainService/GetUsersResourceSharesToMeDomainServiceFault", Name="DomainServiceFault", Namespace="DomainServices")]
            [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ResourceDomainService/GetUsersResourceSharesToMe", ReplyAction="http://tempuri.org/ResourceDomainService/GetUsersResourceSharesToMeResponse")]
            [System.ServiceModel.Web.WebGetAttribute()]
            System.IAsyncResult BeginGetUsersResourceSharesToMe(System.AsyncCallback callback, object asyncState);

            /// <summary>
            /// Gets the result of the Begin&lt;Query&gt; operation.
            /// </summary>
            System.ServiceModel.DomainServices.Client.QueryResult<UsersResourceShare> EndGetUsersResourceSharesToMe(System.IAsyncResult result);

            /// <summary>
            /// Asynchronous operation invoker for the &apos;GetUserFavarites&apos; domain service query.
            /// </summary>
            [System.ServiceModel.FaultContractAttribute(typeof(System.ServiceModel.DomainServices.Client.DomainServiceFault), Action="http://tempuri.org/ResourceDomainService/GetUserFavaritesDomainServiceFault", Name="DomainServiceFault", Namespace="DomainServices")]
            [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ResourceDomainService/GetUserFavarites", ReplyAction="http://tempuri.org/ResourceDomainService/GetUserFavaritesResponse")]
            [System.ServiceModel.Web.WebGetAttribute()]
            System.IAsyncResult BeginGetUserFavarites(ResourceTypeEnum type, System.AsyncCallback callback, object asyncState);

            /// <summary>
            /// Gets the result of the Begin&lt;Query&gt; operation.
            /// </summary>
            System.ServiceModel.DomainServices.Client.QueryResult<UserFavarite> EndGetUserFavarites(System.IAsyncResult result);

            /// <summary>
            /// Asynchronous operation invoker for the &apos;GetUserFavarityByID&apos; domain service query.
            /// </summary>
            [System.ServiceModel.FaultContractAttribute(typeof(System.ServiceModel.DomainServices.Client.DomainServiceFault), Action="http://tempuri.org/ResourceDomainService/GetUserFavarityByIDDomainServiceFault", Name="DomainServiceFault", Namespace="DomainServices")]
            [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ResourceDomainService/GetUserFavarityByID", ReplyAction="http://tempuri.org/ResourceDomainService/GetUserFavarityByIDResponse")]
            [System.ServiceModel.Web.WebGetAttribute()]
            System.IAsyncResult BeginGetUserFavarityByID(string id, System.AsyncCallback callback, object asyncState);

            /// <summary>
            /// Gets the result of the Begin&lt;Query&gt; operation.
            /// </summary>
            System.ServiceModel.DomainServices.Client.QueryResult<UserFavarite> EndGetUserFavarityByID(System.IAsyncResult result);

            /// <summary>
            /// Asynchronous operation invoker for the &apos;SubmitChanges&apos; domain service operation.
            /// </summary>
            [System.ServiceModel.FaultContractAttribute(typeof(System.ServiceModel.DomainServices.Client.DomainServiceFault), Action="http://tempuri.org/ResourceDomainService/SubmitChangesDomainServiceFault", Name="DomainServiceFault", Namespace="DomainServices")]
            [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ResourceDomainService/SubmitChanges", ReplyAction="http://tempuri.org/ResourceDomainService/SubmitChangesResponse")]
            System.IAsyncResult BeginSubmitChanges(System.Collections.Generic.IEnumerable<System.ServiceModel.DomainServices.Client.ChangeSetEntry> changeSet, System.AsyncCallback callback, object asyncState);

            /// <summary>
            /// Gets the result of the Begin&lt;Operation&gt; operation.
            /// </summary>
            System.Collections.Generic.IEnumerable<System.ServiceModel.DomainServices.Client.ChangeSetEntry> EndSubmitChanges(System.IAsyncResult result);
        }

        #endregion

        /// <summary>
        /// Entity container that represents the shape of the ResourceDomainService domain service.
        /// </summary>
        internal sealed class ResourceDomainContextEntityContainer : EntityContainer {

            public ResourceDomainContextEntityContainer() {
                this.CreateEntitySet<ResourceData>(EntitySetOperations.All);
                this.CreateEntitySet<ResourceObject>(EntitySetOperations.All);
                this.CreateEntitySet<UserFavarite>(EntitySetOperations.All);
                this.CreateEntitySet<UsersResourceShare>(EntitySetOperations.All);
                this.CreateEntitySet<FontDuizhao>(EntitySetOperations.None);
            }
        }
    }
}
