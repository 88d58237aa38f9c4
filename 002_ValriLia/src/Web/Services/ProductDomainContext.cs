namespace ValriLia.Web.Services {
    using System;
    using System.Collections.Generic;
    using System.ServiceModel;
    using System.ServiceModel.DomainServices.Client;
    using ValriLia.Web.Models;


    /// <summary>
    /// The domain context corresponding to the &quot;ProductDomainService&quot; domain service.
    /// The designs (Product): the shop's, the user's and friends' ones, favourites and uploaded PSDs.
    /// </summary>
    public sealed class ProductDomainContext : DomainContext {

        /// <summary>
        /// Initializes a new instance of the ProductDomainContext class.
        /// </summary>
        public ProductDomainContext() : 
                this(new WebDomainClient<IProductDomainServiceContract>(new System.Uri("ValriLia-Web-Services-ProductDomainService.svc", System.UriKind.Relative))) {
        }

        /// <summary>
        /// Initializes a new instance of the ProductDomainContext class.
        /// </summary>
        public ProductDomainContext(System.Uri serviceUri) : 
                this(new WebDomainClient<IProductDomainServiceContract>(serviceUri)) {
        }

        /// <summary>
        /// Initializes a new instance of the ProductDomainContext class.
        /// </summary>
        public ProductDomainContext(DomainClient domainClient) : 
                base(domainClient) {
        }

        /// <summary>
        /// Gets the set of all <see cref="Product"/> entities currently loaded in this <see cref="ProductDomainContext"/>.
        /// </summary>
        public EntitySet<Product> Products {
            get {
                return base.EntityContainer.GetEntitySet<Product>();
            }
        }

        /// <summary>
        /// Gets the set of all <see cref="FileData"/> entities (a product's design file and cover) currently loaded in this <see cref="ProductDomainContext"/>.
        /// </summary>
        public EntitySet<FileData> FileDatas {
            get {
                return base.EntityContainer.GetEntitySet<FileData>();
            }
        }

        /// <summary>
        /// Gets the set of all <see cref="Favarite"/> entities currently loaded in this <see cref="ProductDomainContext"/>.
        /// </summary>
        public EntitySet<Favarite> Favarites {
            get {
                return base.EntityContainer.GetEntitySet<Favarite>();
            }
        }

        /// <summary>
        /// Gets the set of all <see cref="View_UsersResourceShare"/> entities currently loaded in this <see cref="ProductDomainContext"/>.
        /// </summary>
        public EntitySet<View_UsersResourceShare> View_UsersResourceShares {
            get {
                return base.EntityContainer.GetEntitySet<View_UsersResourceShare>();
            }
        }

        /// <summary>
        /// Gets the set of all <see cref="UploadPSD"/> entities currently loaded in this <see cref="ProductDomainContext"/>.
        /// </summary>
        public EntitySet<UploadPSD> UploadPSDs {
            get {
                return base.EntityContainer.GetEntitySet<UploadPSD>();
            }
        }

        /// <summary>
        /// Creates a new <see cref="EntityQuery{Product}"/> to query <see cref="Product"/> entities.
        /// </summary>
        public EntityQuery<Product> GetProductsQuery(string keyword, int bclassid, int sclassid, int businessid, int color, int ord) {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("keyword", keyword);
            parameters.Add("bclassid", bclassid);
            parameters.Add("sclassid", sclassid);
            parameters.Add("businessid", businessid);
            parameters.Add("color", color);
            parameters.Add("ord", ord);
            this.ValidateMethod("GetProductsQuery", parameters);
            return base.CreateQuery<Product>("GetProducts", parameters, false, true);
        }

        /// <summary>
        /// Creates a new <see cref="EntityQuery{Product}"/> to query <see cref="Product"/> entities.
        /// </summary>
        public EntityQuery<Product> GetMyProductsQuery(string keyword) {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("keyword", keyword);
            this.ValidateMethod("GetMyProductsQuery", parameters);
            return base.CreateQuery<Product>("GetMyProducts", parameters, false, true);
        }

        /// <summary>
        /// Creates a new <see cref="EntityQuery{Product}"/> to query <see cref="Product"/> entities.
        /// </summary>
        public EntityQuery<Product> GetFriendProductsQuery(string keyword, string friend, int bclassid, int sclassid, int businessid, int color) {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("keyword", keyword);
            parameters.Add("friend", friend);
            parameters.Add("bclassid", bclassid);
            parameters.Add("sclassid", sclassid);
            parameters.Add("businessid", businessid);
            parameters.Add("color", color);
            this.ValidateMethod("GetFriendProductsQuery", parameters);
            return base.CreateQuery<Product>("GetFriendProducts", parameters, false, true);
        }

        /// <summary>
        /// Creates a new <see cref="EntityQuery{View_UsersResourceShare}"/> to query <see cref="View_UsersResourceShare"/> entities.
        /// </summary>
        public EntityQuery<View_UsersResourceShare> GetUsersResourceSharesQuery() {
            this.ValidateMethod("GetUsersResourceSharesQuery", null);
            return base.CreateQuery<View_UsersResourceShare>("GetUsersResourceShares", null, false, true);
        }

        /// <summary>
        /// Creates a new <see cref="EntityQuery{Favarite}"/> to query <see cref="Favarite"/> entities.
        /// </summary>
        public EntityQuery<Favarite> GetFavaritesQuery() {
            this.ValidateMethod("GetFavaritesQuery", null);
            return base.CreateQuery<Favarite>("GetFavarites", null, false, true);
        }

        /// <summary>
        /// Creates a new <see cref="EntityQuery{UploadPSD}"/> to query <see cref="UploadPSD"/> entities.
        /// </summary>
        public EntityQuery<UploadPSD> GetPsdsQuery() {
            this.ValidateMethod("GetPsdsQuery", null);
            return base.CreateQuery<UploadPSD>("GetPsds", null, false, true);
        }

        /// <summary>
        /// Creates a new <see cref="EntityQuery{Product}"/> to query <see cref="Product"/> entities.
        /// </summary>
        public EntityQuery<Product> GetProductOnyByIDQuery(int id) {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("id", id);
            this.ValidateMethod("GetProductOnyByIDQuery", parameters);
            return base.CreateQuery<Product>("GetProductOnyByID", parameters, false, false);
        }

        /// <summary>
        /// Creates a new <see cref="EntityQuery{Favarite}"/> to query <see cref="Favarite"/> entities.
        /// </summary>
        public EntityQuery<Favarite> GetFavariteByIDQuery(int id) {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("id", id);
            this.ValidateMethod("GetFavariteByIDQuery", parameters);
            return base.CreateQuery<Favarite>("GetFavariteByID", parameters, false, false);
        }

        /// <summary>
        /// Creates a new <see cref="EntityQuery{Product}"/> to query <see cref="Product"/> entities.
        /// </summary>
        public EntityQuery<Product> GetProductByFileIDQuery(Guid fileId) {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("fileId", fileId);
            this.ValidateMethod("GetProductByFileIDQuery", parameters);
            return base.CreateQuery<Product>("GetProductByFileID", parameters, false, false);
        }

        /// <summary>
        /// Creates a new instance of the entity container for the domain service.
        /// </summary>
        protected override System.ServiceModel.DomainServices.Client.EntityContainer CreateEntityContainer() {
            return new ProductDomainContextEntityContainer();
        }

        #region Nested Service Contract

        /// <summary>
        /// Contract interface used by the ProductDomainContext class.
        /// </summary>
        [System.ServiceModel.ServiceContractAttribute()]
        public interface IProductDomainServiceContract {
            /// <summary>
            /// Asynchronous operation invoker for the &apos;GetProducts&apos; domain service query.
            /// </summary>
            [System.ServiceModel.FaultContractAttribute(typeof(System.ServiceModel.DomainServices.Client.DomainServiceFault), Action="http://tempuri.org/ProductDomainService/GetProductsDomainServiceFault", Name="DomainServiceFault", Namespace="DomainServices")]
            [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ProductDomainService/GetProducts", ReplyAction="http://tempuri.org/ProductDomainService/GetProductsResponse")]
            [System.ServiceModel.Web.WebGetAttribute()]
            System.IAsyncResult BeginGetProducts(string keyword, int bclassid, int sclassid, int businessid, int color, int ord, System.AsyncCallback callback, object asyncState);

            /// <summary>
            /// Gets the result of the Begin&lt;Query&gt; operation.
            /// </summary>
            System.ServiceModel.DomainServices.Client.QueryResult<Product> EndGetProducts(System.IAsyncResult result);

            /// <summary>
            /// Asynchronous operation invoker for the &apos;GetMyProducts&apos; domain service query.
            /// </summary>
            [System.ServiceModel.FaultContractAttribute(typeof(System.ServiceModel.DomainServices.Client.DomainServiceFault), Action="http://tempuri.org/ProductDomainService/GetMyProductsDomainServiceFault", Name="DomainServiceFault", Namespace="DomainServices")]
            [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ProductDomainService/GetMyProducts", ReplyAction="http://tempuri.org/ProductDomainService/GetMyProductsResponse")]
            [System.ServiceModel.Web.WebGetAttribute()]
            System.IAsyncResult BeginGetMyProducts(string keyword, System.AsyncCallback callback, object asyncState);

            /// <summary>
            /// Gets the result of the Begin&lt;Query&gt; operation.
            /// </summary>
            System.ServiceModel.DomainServices.Client.QueryResult<Product> EndGetMyProducts(System.IAsyncResult result);

            /// <summary>
            /// Asynchronous operation invoker for the &apos;GetFriendProducts&apos; domain service query.
            /// </summary>
            [System.ServiceModel.FaultContractAttribute(typeof(System.ServiceModel.DomainServices.Client.DomainServiceFault), Action="http://tempuri.org/ProductDomainService/GetFriendProductsDomainServiceFault", Name="DomainServiceFault", Namespace="DomainServices")]
            [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ProductDomainService/GetFriendProducts", ReplyAction="http://tempuri.org/ProductDomainService/GetFriendProductsResponse")]
            [System.ServiceModel.Web.WebGetAttribute()]
            System.IAsyncResult BeginGetFriendProducts(string keyword, string friend, int bclassid, int sclassid, int businessid, int color, System.AsyncCallback callback, object asyncState);

            /// <summary>
            /// Gets the result of the Begin&lt;Query&gt; operation.
            /// </summary>
            System.ServiceModel.DomainServices.Client.QueryResult<Product> EndGetFriendProducts(System.IAsyncResult result);

            /// <summary>
            /// Asynchronous operation invoker for the &apos;GetUsersResourceShares&apos; domain service query.
            /// </summary>
            [System.ServiceModel.FaultContractAttribute(typeof(System.ServiceModel.DomainServices.Client.DomainServiceFault), Action="http://tempuri.org/ProductDomainService/GetUsersResourceSharesDomainServiceFault", Name="DomainServiceFault", Namespace="DomainServices")]
            [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ProductDomainService/GetUsersResourceShares", ReplyAction="http://tempuri.org/ProductDomainService/GetUsersResourceSharesResponse")]
            [System.ServiceModel.Web.WebGetAttribute()]
            System.IAsyncResult BeginGetUsersResourceShares(System.AsyncCallback callback, object asyncState);

            /// <summary>
            /// Gets the result of the Begin&lt;Query&gt; operation.
            /// </summary>
            System.ServiceModel.DomainServices.Client.QueryResult<View_UsersResourceShare> EndGetUsersResourceShares(System.IAsyncResult result);

            /// <summary>
            /// Asynchronous operation invoker for the &apos;GetFavarites&apos; domain service query.
            /// </summary>
            [System.ServiceModel.FaultContractAttribute(typeof(System.ServiceModel.DomainServices.Client.DomainServiceFault), Action="http://tempuri.org/ProductDomainService/GetFavaritesDomainServiceFault", Name="DomainServiceFault", Namespace="DomainServices")]
            [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ProductDomainService/GetFavarites", ReplyAction="http://tempuri.org/ProductDomainService/GetFavaritesResponse")]
            [System.ServiceModel.Web.WebGetAttribute()]
            System.IAsyncResult BeginGetFavarites(System.AsyncCallback callback, object asyncState);

            /// <summary>
            /// Gets the result of the Begin&lt;Query&gt; operation.
            /// </summary>
            System.ServiceModel.DomainServices.Client.QueryResult<Favarite> EndGetFavarites(System.IAsyncResult result);

            /// <summary>
            /// Asynchronous operation invoker for the &apos;GetPsds&apos; domain service query.
            /// </summary>
            [System.ServiceModel.FaultContractAttribute(typeof(System.ServiceModel.DomainServices.Client.DomainServiceFault), Action="http://tempuri.org/ProductDomainService/GetPsdsDomainServiceFault", Name="DomainServiceFault", Namespace="DomainServices")]
            [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ProductDomainService/GetPsds", ReplyAction="http://tempuri.org/ProductDomainService/GetPsdsResponse")]
            [System.ServiceModel.Web.WebGetAttribute()]
            System.IAsyncResult BeginGetPsds(System.AsyncCallback callback, object asyncState);

            /// <summary>
            /// Gets the result of the Begin&lt;Query&gt; operation.
            /// </summary>
            System.ServiceModel.DomainServices.Client.QueryResult<UploadPSD> EndGetPsds(System.IAsyncResult result);

            /// <summary>
            /// Asynchronous operation invoker for the &apos;GetProductOnyByID&apos; domain service query.
            /// </summary>
            [System.ServiceModel.FaultContractAttribute(typeof(System.ServiceModel.DomainServices.Client.DomainServiceFault), Action="http://tempuri.org/ProductDomainService/GetProductOnyByIDDomainServiceFault", Name="DomainServiceFault", Namespace="DomainServices")]
            [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ProductDomainService/GetProductOnyByID", ReplyAction="http://tempuri.org/ProductDomainService/GetProductOnyByIDResponse")]
            [System.ServiceModel.Web.WebGetAttribute()]
            System.IAsyncResult BeginGetProductOnyByID(int id, System.AsyncCallback callback, object asyncState);

            /// <summary>
            /// Gets the result of the Begin&lt;Query&gt; operation.
            /// </summary>
            System.ServiceModel.DomainServices.Client.QueryResult<Product> EndGetProductOnyByID(System.IAsyncResult result);

            /// <summary>
            /// Asynchronous operation invoker for the &apos;GetFavariteByID&apos; domain service query.
            /// </summary>
            [System.ServiceModel.FaultContractAttribute(typeof(System.ServiceModel.DomainServices.Client.DomainServiceFault), Action="http://tempuri.org/ProductDomainService/GetFavariteByIDDomainServiceFault", Name="DomainServiceFault", Namespace="DomainServices")]
            [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ProductDomainService/GetFavariteByID", ReplyAction="http://tempuri.org/ProductDomainService/GetFavariteByIDResponse")]
            [System.ServiceModel.Web.WebGetAttribute()]
            System.IAsyncResult BeginGetFavariteByID(int id, System.AsyncCallback callback, object asyncState);

            /// <summary>
            /// Gets the result of the Begin&lt;Query&gt; operation.
            /// </summary>
            System.ServiceModel.DomainServices.Client.QueryResult<Favarite> EndGetFavariteByID(System.IAsyncResult result);

            /// <summary>
            /// Asynchronous operation invoker for the &apos;GetProductByFileID&apos; domain service query.
            /// </summary>
            [System.ServiceModel.FaultContractAttribute(typeof(System.ServiceModel.DomainServices.Client.DomainServiceFault), Action="http://tempuri.org/ProductDomainService/GetProductByFileIDDomainServiceFault", Name="DomainServiceFault", Namespace="DomainServices")]
            [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ProductDomainService/GetProductByFileID", ReplyAction="http://tempuri.org/ProductDomainService/GetProductByFileIDResponse")]
            [System.ServiceModel.Web.WebGetAttribute()]
            System.IAsyncResult BeginGetProductByFileID(Guid fileId, System.AsyncCallback callback, object asyncState);

            /// <summary>
            /// Gets the result of the Begin&lt;Query&gt; operation.
            /// </summary>
            System.ServiceModel.DomainServices.Client.QueryResult<Product> EndGetProductByFileID(System.IAsyncResult result);

            /// <summary>
            /// Asynchronous operation invoker for the &apos;SubmitChanges&apos; domain service operation.
            /// </summary>
            [System.ServiceModel.FaultContractAttribute(typeof(System.ServiceModel.DomainServices.Client.DomainServiceFault), Action="http://tempuri.org/ProductDomainService/SubmitChangesDomainServiceFault", Name="DomainServiceFault", Namespace="DomainServices")]
            [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ProductDomainService/SubmitChanges", ReplyAction="http://tempuri.org/ProductDomainService/SubmitChangesResponse")]
            System.IAsyncResult BeginSubmitChanges(System.Collections.Generic.IEnumerable<System.ServiceModel.DomainServices.Client.ChangeSetEntry> changeSet, System.AsyncCallback callback, object asyncState);

            /// <summary>
            /// Gets the result of the Begin&lt;Operation&gt; operation.
            /// </summary>
            System.Collections.Generic.IEnumerable<System.ServiceModel.DomainServices.Client.ChangeSetEntry> EndSubmitChanges(System.IAsyncResult result);
        }

        #endregion

        /// <summary>
        /// Entity container that represents the shape of the ProductDomainService domain service.
        /// </summary>
        internal sealed class ProductDomainContextEntityContainer : EntityContainer {

            public ProductDomainContextEntityContainer() {
                this.CreateEntitySet<Product>(EntitySetOperations.All);
                this.CreateEntitySet<Favarite>(EntitySetOperations.All);
                this.CreateEntitySet<FileData>(EntitySetOperations.All);
                this.CreateEntitySet<View_UsersResourceShare>(EntitySetOperations.None);
                this.CreateEntitySet<UploadPSD>(EntitySetOperations.None);
            }
        }
    }
}
