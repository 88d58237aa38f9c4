namespace ValriLia.Web.Services {
    using System;
    using System.Collections.Generic;
    using System.ServiceModel;
    using System.ServiceModel.DomainServices.Client;
    using ValriLia.Web.Models;


    /// <summary>
    /// The domain context corresponding to the &quot;QRCodeDomainService&quot; domain service.
    /// The user's QR code icons.
    /// </summary>
    public sealed class QRCodeDomainContext : DomainContext {

        /// <summary>
        /// Initializes a new instance of the QRCodeDomainContext class.
        /// </summary>
        public QRCodeDomainContext() : 
                this(new WebDomainClient<IQRCodeDomainServiceContract>(new System.Uri("ValriLia-Web-Services-QRCodeDomainService.svc", System.UriKind.Relative))) {
        }

        /// <summary>
        /// Initializes a new instance of the QRCodeDomainContext class.
        /// </summary>
        public QRCodeDomainContext(System.Uri serviceUri) : 
                this(new WebDomainClient<IQRCodeDomainServiceContract>(serviceUri)) {
        }

        /// <summary>
        /// Initializes a new instance of the QRCodeDomainContext class.
        /// </summary>
        public QRCodeDomainContext(DomainClient domainClient) : 
                base(domainClient) {
        }

        /// <summary>
        /// Gets the set of all <see cref="QRICO"/> entities currently loaded in this <see cref="QRCodeDomainContext"/>.
        /// </summary>
        public EntitySet<QRICO> QRICOs {
            get {
                return base.EntityContainer.GetEntitySet<QRICO>();
            }
        }

        /// <summary>
        /// Creates a new <see cref="EntityQuery{QRICO}"/> to query <see cref="QRICO"/> entities.
        /// </summary>
        public EntityQuery<QRICO> GetCurrentQRICOesQuery() {
            this.ValidateMethod("GetCurrentQRICOesQuery", null);
            return base.CreateQuery<QRICO>("GetCurrentQRICOes", null, false, true);
        }

        /// <summary>
        /// Creates a new instance of the entity container for the domain service.
        /// </summary>
        protected override System.ServiceModel.DomainServices.Client.EntityContainer CreateEntityContainer() {
            return new QRCodeDomainContextEntityContainer();
        }

        #region Nested Service Contract

        /// <summary>
        /// Contract interface used by the QRCodeDomainContext class.
        /// </summary>
        [System.ServiceModel.ServiceContractAttribute()]
        public interface IQRCodeDomainServiceContract {
            /// <summary>
            /// Asynchronous operation invoker for the &apos;GetCurrentQRICOes&apos; domain service query.
            /// </summary>
            [System.ServiceModel.FaultContractAttribute(typeof(System.ServiceModel.DomainServices.Client.DomainServiceFault), Action="http://tempuri.org/QRCodeDomainService/GetCurrentQRICOesDomainServiceFault", Name="DomainServiceFault", Namespace="DomainServices")]
            [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/QRCodeDomainService/GetCurrentQRICOes", ReplyAction="http://tempuri.org/QRCodeDomainService/GetCurrentQRICOesResponse")]
            [System.ServiceModel.Web.WebGetAttribute()]
            System.IAsyncResult BeginGetCurrentQRICOes(System.AsyncCallback callback, object asyncState);

            /// <summary>
            /// Gets the result of the Begin&lt;Query&gt; operation.
            /// </summary>
            System.ServiceModel.DomainServices.Client.QueryResult<QRICO> EndGetCurrentQRICOes(System.IAsyncResult result);

            /// <summary>
            /// Asynchronous operation invoker for the &apos;SubmitChanges&apos; domain service operation.
            /// </summary>
            [System.ServiceModel.FaultContractAttribute(typeof(System.ServiceModel.DomainServices.Client.DomainServiceFault), Action="http://tempuri.org/QRCodeDomainService/SubmitChangesDomainServiceFault", Name="DomainServiceFault", Namespace="DomainServices")]
            [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/QRCodeDomainService/SubmitChanges", ReplyAction="http://tempuri.org/QRCodeDomainService/SubmitChangesResponse")]
            System.IAsyncResult BeginSubmitChanges(System.Collections.Generic.IEnumerable<System.ServiceModel.DomainServices.Client.ChangeSetEntry> changeSet, System.AsyncCallback callback, object asyncState);

            /// <summary>
            /// Gets the result of the Begin&lt;Operation&gt; operation.
            /// </summary>
            System.Collections.Generic.IEnumerable<System.ServiceModel.DomainServices.Client.ChangeSetEntry> EndSubmitChanges(System.IAsyncResult result);
        }

        #endregion

        /// <summary>
        /// Entity container that represents the shape of the QRCodeDomainService domain service.
        /// </summary>
        internal sealed class QRCodeDomainContextEntityContainer : EntityContainer {

            public QRCodeDomainContextEntityContainer() {
                this.CreateEntitySet<QRICO>(EntitySetOperations.All);
            }
        }
    }
}
