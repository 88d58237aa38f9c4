namespace ValriLia.Web.Services {
    using System;
    using System.Collections.Generic;
    using System.ServiceModel;
    using System.ServiceModel.DomainServices.Client;
    using ValriLia.Web.Models;


    /// <summary>
    /// The domain context corresponding to the &quot;PayHistoryDomainService&quot; domain service.
    /// The user's payments and account (expiry and points); read only.
    /// </summary>
    public sealed class PayHistoryDomainContext : DomainContext {

        /// <summary>
        /// Initializes a new instance of the PayHistoryDomainContext class.
        /// </summary>
        public PayHistoryDomainContext() : 
                this(new WebDomainClient<IPayHistoryDomainServiceContract>(new System.Uri("ValriLia-Web-Services-PayHistoryDomainService.svc", System.UriKind.Relative))) {
        }

        /// <summary>
        /// Initializes a new instance of the PayHistoryDomainContext class.
        /// </summary>
        public PayHistoryDomainContext(System.Uri serviceUri) : 
                this(new WebDomainClient<IPayHistoryDomainServiceContract>(serviceUri)) {
        }

        /// <summary>
        /// Initializes a new instance of the PayHistoryDomainContext class.
        /// </summary>
        public PayHistoryDomainContext(DomainClient domainClient) : 
                base(domainClient) {
        }

        /// <summary>
        /// Gets the set of all <see cref="MoneyOrderTemp"/> entities currently loaded in this <see cref="PayHistoryDomainContext"/>.
        /// </summary>
        public EntitySet<MoneyOrderTemp> MoneyOrderTemps {
            get {
                return base.EntityContainer.GetEntitySet<MoneyOrderTemp>();
            }
        }

        /// <summary>
        /// Gets the set of all <see cref="UserEXT"/> entities currently loaded in this <see cref="PayHistoryDomainContext"/>.
        /// </summary>
        public EntitySet<UserEXT> UserEXTs {
            get {
                return base.EntityContainer.GetEntitySet<UserEXT>();
            }
        }

        /// <summary>
        /// Creates a new <see cref="EntityQuery{MoneyOrderTemp}"/> to query <see cref="MoneyOrderTemp"/> entities.
        /// </summary>
        public EntityQuery<MoneyOrderTemp> GetPayHistoryQuery() {
            this.ValidateMethod("GetPayHistoryQuery", null);
            return base.CreateQuery<MoneyOrderTemp>("GetPayHistory", null, false, true);
        }

        /// <summary>
        /// Creates a new <see cref="EntityQuery{UserEXT}"/> to query <see cref="UserEXT"/> entities.
        /// </summary>
        public EntityQuery<UserEXT> GetUserEXTQuery() {
            this.ValidateMethod("GetUserEXTQuery", null);
            return base.CreateQuery<UserEXT>("GetUserEXT", null, false, false);
        }

        /// <summary>
        /// Creates a new instance of the entity container for the domain service.
        /// </summary>
        protected override System.ServiceModel.DomainServices.Client.EntityContainer CreateEntityContainer() {
            return new PayHistoryDomainContextEntityContainer();
        }

        #region Nested Service Contract

        /// <summary>
        /// Contract interface used by the PayHistoryDomainContext class.
        /// </summary>
        [System.ServiceModel.ServiceContractAttribute()]
        public interface IPayHistoryDomainServiceContract {
            /// <summary>
            /// Asynchronous operation invoker for the &apos;GetPayHistory&apos; domain service query.
            /// </summary>
            [System.ServiceModel.FaultContractAttribute(typeof(System.ServiceModel.DomainServices.Client.DomainServiceFault), Action="http://tempuri.org/PayHistoryDomainService/GetPayHistoryDomainServiceFault", Name="DomainServiceFault", Namespace="DomainServices")]
            [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/PayHistoryDomainService/GetPayHistory", ReplyAction="http://tempuri.org/PayHistoryDomainService/GetPayHistoryResponse")]
            [System.ServiceModel.Web.WebGetAttribute()]
            System.IAsyncResult BeginGetPayHistory(System.AsyncCallback callback, object asyncState);

            /// <summary>
            /// Gets the result of the Begin&lt;Query&gt; operation.
            /// </summary>
            System.ServiceModel.DomainServices.Client.QueryResult<MoneyOrderTemp> EndGetPayHistory(System.IAsyncResult result);

            /// <summary>
            /// Asynchronous operation invoker for the &apos;GetUserEXT&apos; domain service query.
            /// </summary>
            [System.ServiceModel.FaultContractAttribute(typeof(System.ServiceModel.DomainServices.Client.DomainServiceFault), Action="http://tempuri.org/PayHistoryDomainService/GetUserEXTDomainServiceFault", Name="DomainServiceFault", Namespace="DomainServices")]
            [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/PayHistoryDomainService/GetUserEXT", ReplyAction="http://tempuri.org/PayHistoryDomainService/GetUserEXTResponse")]
            [System.ServiceModel.Web.WebGetAttribute()]
            System.IAsyncResult BeginGetUserEXT(System.AsyncCallback callback, object asyncState);

            /// <summary>
            /// Gets the result of the Begin&lt;Query&gt; operation.
            /// </summary>
            System.ServiceModel.DomainServices.Client.QueryResult<UserEXT> EndGetUserEXT(System.IAsyncResult result);
        }

        #endregion

        /// <summary>
        /// Entity container that represents the shape of the PayHistoryDomainService domain service.
        /// </summary>
        internal sealed class PayHistoryDomainContextEntityContainer : EntityContainer {

            public PayHistoryDomainContextEntityContainer() {
                this.CreateEntitySet<MoneyOrderTemp>(EntitySetOperations.None);
                this.CreateEntitySet<UserEXT>(EntitySetOperations.None);
            }
        }
    }
}
