#pragma warning disable 1591

namespace ValriLia.OrderServiceReference {
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class CheckOrderServiceClient : System.ServiceModel.ClientBase<ICheckOrderService>, ICheckOrderService {
        
        private System.ServiceModel.ClientBase<ICheckOrderService>.BeginOperationDelegate onBeginCheckOrderStatusDelegate;
        
        private System.ServiceModel.ClientBase<ICheckOrderService>.EndOperationDelegate onEndCheckOrderStatusDelegate;
        
        private System.Threading.SendOrPostCallback onCheckOrderStatusCompletedDelegate;
        
        private System.ServiceModel.ClientBase<ICheckOrderService>.BeginOperationDelegate onBeginCheckJFOrderDelegate;
        
        private System.ServiceModel.ClientBase<ICheckOrderService>.EndOperationDelegate onEndCheckJFOrderDelegate;
        
        private System.Threading.SendOrPostCallback onCheckJFOrderCompletedDelegate;
        
        private System.ServiceModel.ClientBase<ICheckOrderService>.BeginOperationDelegate onBeginCheckJFOrderAIDelegate;
        
        private System.ServiceModel.ClientBase<ICheckOrderService>.EndOperationDelegate onEndCheckJFOrderAIDelegate;
        
        private System.Threading.SendOrPostCallback onCheckJFOrderAICompletedDelegate;
        
        private System.ServiceModel.ClientBase<ICheckOrderService>.BeginOperationDelegate onBeginCheckOrderDelegate;
        
        private System.ServiceModel.ClientBase<ICheckOrderService>.EndOperationDelegate onEndCheckOrderDelegate;
        
        private System.Threading.SendOrPostCallback onCheckOrderCompletedDelegate;
        
        private System.ServiceModel.ClientBase<ICheckOrderService>.BeginOperationDelegate onBeginCheckOutDelegate;
        
        private System.ServiceModel.ClientBase<ICheckOrderService>.EndOperationDelegate onEndCheckOutDelegate;
        
        private System.Threading.SendOrPostCallback onCheckOutCompletedDelegate;
        
        private System.ServiceModel.ClientBase<ICheckOrderService>.BeginOperationDelegate onBeginCheckOrderResourceDelegate;
        
        private System.ServiceModel.ClientBase<ICheckOrderService>.EndOperationDelegate onEndCheckOrderResourceDelegate;
        
        private System.Threading.SendOrPostCallback onCheckOrderResourceCompletedDelegate;
        
        private System.ServiceModel.ClientBase<ICheckOrderService>.BeginOperationDelegate onBeginCheckOutResourceDelegate;
        
        private System.ServiceModel.ClientBase<ICheckOrderService>.EndOperationDelegate onEndCheckOutResourceDelegate;
        
        private System.Threading.SendOrPostCallback onCheckOutResourceCompletedDelegate;
        
        private System.ServiceModel.ClientBase<ICheckOrderService>.BeginOperationDelegate onBeginCheckSaveResourceDelegate;
        
        private System.ServiceModel.ClientBase<ICheckOrderService>.EndOperationDelegate onEndCheckSaveResourceDelegate;
        
        private System.Threading.SendOrPostCallback onCheckSaveResourceCompletedDelegate;
        
        private System.ServiceModel.ClientBase<ICheckOrderService>.BeginOperationDelegate onBeginCheckPSDUploadAuthDelegate;
        
        private System.ServiceModel.ClientBase<ICheckOrderService>.EndOperationDelegate onEndCheckPSDUploadAuthDelegate;
        
        private System.Threading.SendOrPostCallback onCheckPSDUploadAuthCompletedDelegate;
        
        private System.ServiceModel.ClientBase<ICheckOrderService>.BeginOperationDelegate onBeginOpenDelegate;
        
        private System.ServiceModel.ClientBase<ICheckOrderService>.EndOperationDelegate onEndOpenDelegate;
        
        private System.Threading.SendOrPostCallback onOpenCompletedDelegate;
        
        private System.ServiceModel.ClientBase<ICheckOrderService>.BeginOperationDelegate onBeginCloseDelegate;
        
        private System.ServiceModel.ClientBase<ICheckOrderService>.EndOperationDelegate onEndCloseDelegate;
        
        private System.Threading.SendOrPostCallback onCloseCompletedDelegate;
        
        /// <remarks/>
        public event System.EventHandler<CheckOrderStatusCompletedEventArgs> CheckOrderStatusCompleted;
        
        /// <remarks/>
        public event System.EventHandler<CheckJFOrderCompletedEventArgs> CheckJFOrderCompleted;
        
        /// <remarks/>
        public event System.EventHandler<CheckJFOrderAICompletedEventArgs> CheckJFOrderAICompleted;
        
        /// <remarks/>
        public event System.EventHandler<CheckOrderCompletedEventArgs> CheckOrderCompleted;
        
        /// <remarks/>
        public event System.EventHandler<CheckOutCompletedEventArgs> CheckOutCompleted;
        
        /// <remarks/>
        public event System.EventHandler<CheckOrderResourceCompletedEventArgs> CheckOrderResourceCompleted;
        
        /// <remarks/>
        public event System.EventHandler<CheckOutResourceCompletedEventArgs> CheckOutResourceCompleted;
        
        /// <remarks/>
        public event System.EventHandler<CheckSaveResourceCompletedEventArgs> CheckSaveResourceCompleted;
        
        /// <remarks/>
        public event System.EventHandler<CheckPSDUploadAuthCompletedEventArgs> CheckPSDUploadAuthCompleted;
        
        /// <remarks/>
        public event System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs> OpenCompleted;
        
        /// <remarks/>
        public event System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs> CloseCompleted;
        
        /// <remarks/>
        public CheckOrderServiceClient() {
        }
        
        /// <remarks/>
        public CheckOrderServiceClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        /// <remarks/>
        public CheckOrderServiceClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        /// <remarks/>
        public CheckOrderServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        /// <remarks/>
        public CheckOrderServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }

        /// <remarks/>
        public System.Net.CookieContainer CookieContainer {
            get {
                System.ServiceModel.Channels.IHttpCookieContainerManager httpCookieContainerManager = this.InnerChannel.GetProperty<System.ServiceModel.Channels.IHttpCookieContainerManager>();
                if ((httpCookieContainerManager != null)) {
                    return httpCookieContainerManager.CookieContainer;
                }
                else {
                    return null;
                }
            }
            set {
                System.ServiceModel.Channels.IHttpCookieContainerManager httpCookieContainerManager = this.InnerChannel.GetProperty<System.ServiceModel.Channels.IHttpCookieContainerManager>();
                if ((httpCookieContainerManager != null)) {
                    httpCookieContainerManager.CookieContainer = value;
                }
                else {
                    throw new System.InvalidOperationException("无法设置 CookieContainer。请确保绑定包含 HttpCookieContainerBindingElement。" +
                            "");
                }
            }
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult ICheckOrderService.BeginCheckOrderStatus(System.Guid id, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginCheckOrderStatus(id, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Quarafen.ImageEditor.CheckOrderServiceReference.OrderStatus ICheckOrderService.EndCheckOrderStatus(System.IAsyncResult result) {
            return base.Channel.EndCheckOrderStatus(result);
        }
        
        private System.IAsyncResult OnBeginCheckOrderStatus(object[] inValues, System.AsyncCallback callback, object asyncState) {
            System.Guid id = ((System.Guid)(inValues[0]));
            return ((ICheckOrderService)(this)).BeginCheckOrderStatus(id, callback, asyncState);
        }
        
        private object[] OnEndCheckOrderStatus(System.IAsyncResult result) {
            Quarafen.ImageEditor.CheckOrderServiceReference.OrderStatus retVal = ((ICheckOrderService)(this)).EndCheckOrderStatus(result);
            return new object[] {
                    retVal};
        }
        
        private void OnCheckOrderStatusCompleted(object state) {
            if ((this.CheckOrderStatusCompleted != null)) {
                System.ServiceModel.ClientBase<ICheckOrderService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<ICheckOrderService>.InvokeAsyncCompletedEventArgs)(state));
                this.CheckOrderStatusCompleted(this, new CheckOrderStatusCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <remarks/>
        public void CheckOrderStatusAsync(System.Guid id) {
            this.CheckOrderStatusAsync(id, null);
        }
        
        /// <remarks/>
        public void CheckOrderStatusAsync(System.Guid id, object userState) {
            if ((this.onBeginCheckOrderStatusDelegate == null)) {
                this.onBeginCheckOrderStatusDelegate = new System.ServiceModel.ClientBase<ICheckOrderService>.BeginOperationDelegate(this.OnBeginCheckOrderStatus);
            }
            if ((this.onEndCheckOrderStatusDelegate == null)) {
                this.onEndCheckOrderStatusDelegate = new System.ServiceModel.ClientBase<ICheckOrderService>.EndOperationDelegate(this.OnEndCheckOrderStatus);
            }
            if ((this.onCheckOrderStatusCompletedDelegate == null)) {
                this.onCheckOrderStatusCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnCheckOrderStatusCompleted);
            }
            base.InvokeAsync(this.onBeginCheckOrderStatusDelegate, new object[] {
                        id}, this.onEndCheckOrderStatusDelegate, this.onCheckOrderStatusCompletedDelegate, userState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult ICheckOrderService.BeginCheckJFOrder(string orderlist, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginCheckJFOrder(orderlist, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        string ICheckOrderService.EndCheckJFOrder(System.IAsyncResult result) {
            return base.Channel.EndCheckJFOrder(result);
        }
        
        private System.IAsyncResult OnBeginCheckJFOrder(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string orderlist = ((string)(inValues[0]));
            return ((ICheckOrderService)(this)).BeginCheckJFOrder(orderlist, callback, asyncState);
        }
        
        private object[] OnEndCheckJFOrder(System.IAsyncResult result) {
            string retVal = ((ICheckOrderService)(this)).EndCheckJFOrder(result);
            return new object[] {
                    retVal};
        }
        
        private void OnCheckJFOrderCompleted(object state) {
            if ((this.CheckJFOrderCompleted != null)) {
                System.ServiceModel.ClientBase<ICheckOrderService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<ICheckOrderService>.InvokeAsyncCompletedEventArgs)(state));
                this.CheckJFOrderCompleted(this, new CheckJFOrderCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <remarks/>
        public void CheckJFOrderAsync(string orderlist) {
            this.CheckJFOrderAsync(orderlist, null);
        }
        
        /// <remarks/>
        public void CheckJFOrderAsync(string orderlist, object userState) {
            if ((this.onBeginCheckJFOrderDelegate == null)) {
                this.onBeginCheckJFOrderDelegate = new System.ServiceModel.ClientBase<ICheckOrderService>.BeginOperationDelegate(this.OnBeginCheckJFOrder);
            }
            if ((this.onEndCheckJFOrderDelegate == null)) {
                this.onEndCheckJFOrderDelegate = new System.ServiceModel.ClientBase<ICheckOrderService>.EndOperationDelegate(this.OnEndCheckJFOrder);
            }
            if ((this.onCheckJFOrderCompletedDelegate == null)) {
                this.onCheckJFOrderCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnCheckJFOrderCompleted);
            }
            base.InvokeAsync(this.onBeginCheckJFOrderDelegate, new object[] {
                        orderlist}, this.onEndCheckJFOrderDelegate, this.onCheckJFOrderCompletedDelegate, userState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult ICheckOrderService.BeginCheckJFOrderAI(string orderlist, string AIType, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginCheckJFOrderAI(orderlist, AIType, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        string ICheckOrderService.EndCheckJFOrderAI(System.IAsyncResult result) {
            return base.Channel.EndCheckJFOrderAI(result);
        }
        
        private System.IAsyncResult OnBeginCheckJFOrderAI(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string orderlist = ((string)(inValues[0]));
            string AIType = ((string)(inValues[1]));
            return ((ICheckOrderService)(this)).BeginCheckJFOrderAI(orderlist, AIType, callback, asyncState);
        }
        
        private object[] OnEndCheckJFOrderAI(System.IAsyncResult result) {
            string retVal = ((ICheckOrderService)(this)).EndCheckJFOrderAI(result);
            return new object[] {
                    retVal};
        }
        
        private void OnCheckJFOrderAICompleted(object state) {
            if ((this.CheckJFOrderAICompleted != null)) {
                System.ServiceModel.ClientBase<ICheckOrderService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<ICheckOrderService>.InvokeAsyncCompletedEventArgs)(state));
                this.CheckJFOrderAICompleted(this, new CheckJFOrderAICompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <remarks/>
        public void CheckJFOrderAIAsync(string orderlist, string AIType) {
            this.CheckJFOrderAIAsync(orderlist, AIType, null);
        }
        
        /// <remarks/>
        public void CheckJFOrderAIAsync(string orderlist, string AIType, object userState) {
            if ((this.onBeginCheckJFOrderAIDelegate == null)) {
                this.onBeginCheckJFOrderAIDelegate = new System.ServiceModel.ClientBase<ICheckOrderService>.BeginOperationDelegate(this.OnBeginCheckJFOrderAI);
            }
            if ((this.onEndCheckJFOrderAIDelegate == null)) {
                this.onEndCheckJFOrderAIDelegate = new System.ServiceModel.ClientBase<ICheckOrderService>.EndOperationDelegate(this.OnEndCheckJFOrderAI);
            }
            if ((this.onCheckJFOrderAICompletedDelegate == null)) {
                this.onCheckJFOrderAICompletedDelegate = new System.Threading.SendOrPostCallback(this.OnCheckJFOrderAICompleted);
            }
            base.InvokeAsync(this.onBeginCheckJFOrderAIDelegate, new object[] {
                        orderlist,
                        AIType}, this.onEndCheckJFOrderAIDelegate, this.onCheckJFOrderAICompletedDelegate, userState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult ICheckOrderService.BeginCheckOrder(string orderlist, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginCheckOrder(orderlist, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        string ICheckOrderService.EndCheckOrder(System.IAsyncResult result) {
            return base.Channel.EndCheckOrder(result);
        }
        
        private System.IAsyncResult OnBeginCheckOrder(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string orderlist = ((string)(inValues[0]));
            return ((ICheckOrderService)(this)).BeginCheckOrder(orderlist, callback, asyncState);
        }
        
        private object[] OnEndCheckOrder(System.IAsyncResult result) {
            string retVal = ((ICheckOrderService)(this)).EndCheckOrder(result);
            return new object[] {
                    retVal};
        }
        
        private void OnCheckOrderCompleted(object state) {
            if ((this.CheckOrderCompleted != null)) {
                System.ServiceModel.ClientBase<ICheckOrderService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<ICheckOrderService>.InvokeAsyncCompletedEventArgs)(state));
                this.CheckOrderCompleted(this, new CheckOrderCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <remarks/>
        public void CheckOrderAsync(string orderlist) {
            this.CheckOrderAsync(orderlist, null);
        }
        
        /// <remarks/>
        public void CheckOrderAsync(string orderlist, object userState) {
            if ((this.onBeginCheckOrderDelegate == null)) {
                this.onBeginCheckOrderDelegate = new System.ServiceModel.ClientBase<ICheckOrderService>.BeginOperationDelegate(this.OnBeginCheckOrder);
            }
            if ((this.onEndCheckOrderDelegate == null)) {
                this.onEndCheckOrderDelegate = new System.ServiceModel.ClientBase<ICheckOrderService>.EndOperationDelegate(this.OnEndCheckOrder);
            }
            if ((this.onCheckOrderCompletedDelegate == null)) {
                this.onCheckOrderCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnCheckOrderCompleted);
            }
            base.InvokeAsync(this.onBeginCheckOrderDelegate, new object[] {
                        orderlist}, this.onEndCheckOrderDelegate, this.onCheckOrderCompletedDelegate, userState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult ICheckOrderService.BeginCheckOut(string orderlist, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginCheckOut(orderlist, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        string ICheckOrderService.EndCheckOut(System.IAsyncResult result) {
            return base.Channel.EndCheckOut(result);
        }
        
        private System.IAsyncResult OnBeginCheckOut(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string orderlist = ((string)(inValues[0]));
            return ((ICheckOrderService)(this)).BeginCheckOut(orderlist, callback, asyncState);
        }
        
        private object[] OnEndCheckOut(System.IAsyncResult result) {
            string retVal = ((ICheckOrderService)(this)).EndCheckOut(result);
            return new object[] {
                    retVal};
        }
        
        private void OnCheckOutCompleted(object state) {
            if ((this.CheckOutCompleted != null)) {
                System.ServiceModel.ClientBase<ICheckOrderService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<ICheckOrderService>.InvokeAsyncCompletedEventArgs)(state));
                this.CheckOutCompleted(this, new CheckOutCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <remarks/>
        public void CheckOutAsync(string orderlist) {
            this.CheckOutAsync(orderlist, null);
        }
        
        /// <remarks/>
        public void CheckOutAsync(string orderlist, object userState) {
            if ((this.onBeginCheckOutDelegate == null)) {
                this.onBeginCheckOutDelegate = new System.ServiceModel.ClientBase<ICheckOrderService>.BeginOperationDelegate(this.OnBeginCheckOut);
            }
            if ((this.onEndCheckOutDelegate == null)) {
                this.onEndCheckOutDelegate = new System.ServiceModel.ClientBase<ICheckOrderService>.EndOperationDelegate(this.OnEndCheckOut);
            }
            if ((this.onCheckOutCompletedDelegate == null)) {
                this.onCheckOutCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnCheckOutCompleted);
            }
            base.InvokeAsync(this.onBeginCheckOutDelegate, new object[] {
                        orderlist}, this.onEndCheckOutDelegate, this.onCheckOutCompletedDelegate, userState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult ICheckOrderService.BeginCheckOrderResource(string orderlist, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginCheckOrderResource(orderlist, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        string ICheckOrderService.EndCheckOrderResource(System.IAsyncResult result) {
            return base.Channel.EndCheckOrderResource(result);
        }
        
        private System.IAsyncResult OnBeginCheckOrderResource(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string orderlist = ((string)(inValues[0]));
            return ((ICheckOrderService)(this)).BeginCheckOrderResource(orderlist, callback, asyncState);
        }
        
        private object[] OnEndCheckOrderResource(System.IAsyncResult result) {
            string retVal = ((ICheckOrderService)(this)).EndCheckOrderResource(result);
            return new object[] {
                    retVal};
        }
        
        private void OnCheckOrderResourceCompleted(object state) {
            if ((this.CheckOrderResourceCompleted != null)) {
                System.ServiceModel.ClientBase<ICheckOrderService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<ICheckOrderService>.InvokeAsyncCompletedEventArgs)(state));
                this.CheckOrderResourceCompleted(this, new CheckOrderResourceCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <remarks/>
        public void CheckOrderResourceAsync(string orderlist) {
            this.CheckOrderResourceAsync(orderlist, null);
        }
        
        /// <remarks/>
        public void CheckOrderResourceAsync(string orderlist, object userState) {
            if ((this.onBeginCheckOrderResourceDelegate == null)) {
                this.onBeginCheckOrderResourceDelegate = new System.ServiceModel.ClientBase<ICheckOrderService>.BeginOperationDelegate(this.OnBeginCheckOrderResource);
            }
            if ((this.onEndCheckOrderResourceDelegate == null)) {
                this.onEndCheckOrderResourceDelegate = new System.ServiceModel.ClientBase<ICheckOrderService>.EndOperationDelegate(this.OnEndCheckOrderResource);
            }
            if ((this.onCheckOrderResourceCompletedDelegate == null)) {
                this.onCheckOrderResourceCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnCheckOrderResourceCompleted);
            }
            base.InvokeAsync(this.onBeginCheckOrderResourceDelegate, new object[] {
                        orderlist}, this.onEndCheckOrderResourceDelegate, this.onCheckOrderResourceCompletedDelegate, userState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult ICheckOrderService.BeginCheckOutResource(string orderlist, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginCheckOutResource(orderlist, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        string ICheckOrderService.EndCheckOutResource(System.IAsyncResult result) {
            return base.Channel.EndCheckOutResource(result);
        }
        
        private System.IAsyncResult OnBeginCheckOutResource(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string orderlist = ((string)(inValues[0]));
            return ((ICheckOrderService)(this)).BeginCheckOutResource(orderlist, callback, asyncState);
        }
        
        private object[] OnEndCheckOutResource(System.IAsyncResult result) {
            string retVal = ((ICheckOrderService)(this)).EndCheckOutResource(result);
            return new object[] {
                    retVal};
        }
        
        private void OnCheckOutResourceCompleted(object state) {
            if ((this.CheckOutResourceCompleted != null)) {
                System.ServiceModel.ClientBase<ICheckOrderService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<ICheckOrderService>.InvokeAsyncCompletedEventArgs)(state));
                this.CheckOutResourceCompleted(this, new CheckOutResourceCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <remarks/>
        public void CheckOutResourceAsync(string orderlist) {
            this.CheckOutResourceAsync(orderlist, null);
        }
        
        /// <remarks/>
        public void CheckOutResourceAsync(string orderlist, object userState) {
            if ((this.onBeginCheckOutResourceDelegate == null)) {
                this.onBeginCheckOutResourceDelegate = new System.ServiceModel.ClientBase<ICheckOrderService>.BeginOperationDelegate(this.OnBeginCheckOutResource);
            }
            if ((this.onEndCheckOutResourceDelegate == null)) {
                this.onEndCheckOutResourceDelegate = new System.ServiceModel.ClientBase<ICheckOrderService>.EndOperationDelegate(this.OnEndCheckOutResource);
            }
            if ((this.onCheckOutResourceCompletedDelegate == null)) {
                this.onCheckOutResourceCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnCheckOutResourceCompleted);
            }
            base.InvokeAsync(this.onBeginCheckOutResourceDelegate, new object[] {
                        orderlist}, this.onEndCheckOutResourceDelegate, this.onCheckOutResourceCompletedDelegate, userState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult ICheckOrderService.BeginCheckSaveResource(string orderlist, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginCheckSaveResource(orderlist, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        string ICheckOrderService.EndCheckSaveResource(System.IAsyncResult result) {
            return base.Channel.EndCheckSaveResource(result);
        }
        
        private System.IAsyncResult OnBeginCheckSaveResource(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string orderlist = ((string)(inValues[0]));
            return ((ICheckOrderService)(this)).BeginCheckSaveResource(orderlist, callback, asyncState);
        }
        
        private object[] OnEndCheckSaveResource(System.IAsyncResult result) {
            string retVal = ((ICheckOrderService)(this)).EndCheckSaveResource(result);
            return new object[] {
                    retVal};
        }
        
        private void OnCheckSaveResourceCompleted(object state) {
            if ((this.CheckSaveResourceCompleted != null)) {
                System.ServiceModel.ClientBase<ICheckOrderService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<ICheckOrderService>.InvokeAsyncCompletedEventArgs)(state));
                this.CheckSaveResourceCompleted(this, new CheckSaveResourceCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <remarks/>
        public void CheckSaveResourceAsync(string orderlist) {
            this.CheckSaveResourceAsync(orderlist, null);
        }
        
        /// <remarks/>
        public void CheckSaveResourceAsync(string orderlist, object userState) {
            if ((this.onBeginCheckSaveResourceDelegate == null)) {
                this.onBeginCheckSaveResourceDelegate = new System.ServiceModel.ClientBase<ICheckOrderService>.BeginOperationDelegate(this.OnBeginCheckSaveResource);
            }
            if ((this.onEndCheckSaveResourceDelegate == null)) {
                this.onEndCheckSaveResourceDelegate = new System.ServiceModel.ClientBase<ICheckOrderService>.EndOperationDelegate(this.OnEndCheckSaveResource);
            }
            if ((this.onCheckSaveResourceCompletedDelegate == null)) {
                this.onCheckSaveResourceCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnCheckSaveResourceCompleted);
            }
            base.InvokeAsync(this.onBeginCheckSaveResourceDelegate, new object[] {
                        orderlist}, this.onEndCheckSaveResourceDelegate, this.onCheckSaveResourceCompletedDelegate, userState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult ICheckOrderService.BeginCheckPSDUploadAuth(int filelength, string filecode, string filename, string filenewname, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginCheckPSDUploadAuth(filelength, filecode, filename, filenewname, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        string ICheckOrderService.EndCheckPSDUploadAuth(System.IAsyncResult result) {
            return base.Channel.EndCheckPSDUploadAuth(result);
        }
        
        private System.IAsyncResult OnBeginCheckPSDUploadAuth(object[] inValues, System.AsyncCallback callback, object asyncState) {
            int filelength = ((int)(inValues[0]));
            string filecode = ((string)(inValues[1]));
            string filename = ((string)(inValues[2]));
            string filenewname = ((string)(inValues[3]));
            return ((ICheckOrderService)(this)).BeginCheckPSDUploadAuth(filelength, filecode, filename, filenewname, callback, asyncState);
        }
        
        private object[] OnEndCheckPSDUploadAuth(System.IAsyncResult result) {
            string retVal = ((ICheckOrderService)(this)).EndCheckPSDUploadAuth(result);
            return new object[] {
                    retVal};
        }
        
        private void OnCheckPSDUploadAuthCompleted(object state) {
            if ((this.CheckPSDUploadAuthCompleted != null)) {
                System.ServiceModel.ClientBase<ICheckOrderService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<ICheckOrderService>.InvokeAsyncCompletedEventArgs)(state));
                this.CheckPSDUploadAuthCompleted(this, new CheckPSDUploadAuthCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <remarks/>
        public void CheckPSDUploadAuthAsync(int filelength, string filecode, string filename, string filenewname) {
            this.CheckPSDUploadAuthAsync(filelength, filecode, filename, filenewname, null);
        }
        
        /// <remarks/>
        public void CheckPSDUploadAuthAsync(int filelength, string filecode, string filename, string filenewname, object userState) {
            if ((this.onBeginCheckPSDUploadAuthDelegate == null)) {
                this.onBeginCheckPSDUploadAuthDelegate = new System.ServiceModel.ClientBase<ICheckOrderService>.BeginOperationDelegate(this.OnBeginCheckPSDUploadAuth);
            }
            if ((this.onEndCheckPSDUploadAuthDelegate == null)) {
                this.onEndCheckPSDUploadAuthDelegate = new System.ServiceModel.ClientBase<ICheckOrderService>.EndOperationDelegate(this.OnEndCheckPSDUploadAuth);
            }
            if ((this.onCheckPSDUploadAuthCompletedDelegate == null)) {
                this.onCheckPSDUploadAuthCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnCheckPSDUploadAuthCompleted);
            }
            base.InvokeAsync(this.onBeginCheckPSDUploadAuthDelegate, new object[] {
                        filelength,
                        filecode,
                        filename,
                        filenewname}, this.onEndCheckPSDUploadAuthDelegate, this.onCheckPSDUploadAuthCompletedDelegate, userState);
        }
        
        private System.IAsyncResult OnBeginOpen(object[] inValues, System.AsyncCallback callback, object asyncState) {
            return ((System.ServiceModel.ICommunicationObject)(this)).BeginOpen(callback, asyncState);
        }
        
        private object[] OnEndOpen(System.IAsyncResult result) {
            ((System.ServiceModel.ICommunicationObject)(this)).EndOpen(result);
            return null;
        }
        
        private void OnOpenCompleted(object state) {
            if ((this.OpenCompleted != null)) {
                System.ServiceModel.ClientBase<ICheckOrderService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<ICheckOrderService>.InvokeAsyncCompletedEventArgs)(state));
                this.OpenCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <remarks/>
        public void OpenAsync() {
            this.OpenAsync(null);
        }
        
        /// <remarks/>
        public void OpenAsync(object userState) {
            if ((this.onBeginOpenDelegate == null)) {
                this.onBeginOpenDelegate = new System.ServiceModel.ClientBase<ICheckOrderService>.BeginOperationDelegate(this.OnBeginOpen);
            }
            if ((this.onEndOpenDelegate == null)) {
                this.onEndOpenDelegate = new System.ServiceModel.ClientBase<ICheckOrderService>.EndOperationDelegate(this.OnEndOpen);
            }
            if ((this.onOpenCompletedDelegate == null)) {
                this.onOpenCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnOpenCompleted);
            }
            base.InvokeAsync(this.onBeginOpenDelegate, null, this.onEndOpenDelegate, this.onOpenCompletedDelegate, userState);
        }
        
        private System.IAsyncResult OnBeginClose(object[] inValues, System.AsyncCallback callback, object asyncState) {
            return ((System.ServiceModel.ICommunicationObject)(this)).BeginClose(callback, asyncState);
        }
        
        private object[] OnEndClose(System.IAsyncResult result) {
            ((System.ServiceModel.ICommunicationObject)(this)).EndClose(result);
            return null;
        }
        
        private void OnCloseCompleted(object state) {
            if ((this.CloseCompleted != null)) {
                System.ServiceModel.ClientBase<ICheckOrderService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<ICheckOrderService>.InvokeAsyncCompletedEventArgs)(state));
                this.CloseCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <remarks/>
        public void CloseAsync() {
            this.CloseAsync(null);
        }
        
        /// <remarks/>
        public void CloseAsync(object userState) {
            if ((this.onBeginCloseDelegate == null)) {
                this.onBeginCloseDelegate = new System.ServiceModel.ClientBase<ICheckOrderService>.BeginOperationDelegate(this.OnBeginClose);
            }
            if ((this.onEndCloseDelegate == null)) {
                this.onEndCloseDelegate = new System.ServiceModel.ClientBase<ICheckOrderService>.EndOperationDelegate(this.OnEndClose);
            }
            if ((this.onCloseCompletedDelegate == null)) {
                this.onCloseCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnCloseCompleted);
            }
            base.InvokeAsync(this.onBeginCloseDelegate, null, this.onEndCloseDelegate, this.onCloseCompletedDelegate, userState);
        }
        
        protected override ICheckOrderService CreateChannel() {
            return new CheckOrderServiceClientChannel(this);
        }
        
        private class CheckOrderServiceClientChannel : System.ServiceModel.ClientBase<ICheckOrderService>.ChannelBase<ICheckOrderService>, ICheckOrderService {
            
            public CheckOrderServiceClientChannel(System.ServiceModel.ClientBase<ICheckOrderService> client) : 
                    base(client) {
            }
            
            public System.IAsyncResult BeginCheckOrderStatus(System.Guid id, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[1];
                _args[0] = id;
                System.IAsyncResult _result = base.BeginInvoke("CheckOrderStatus", _args, callback, asyncState);
                return _result;
            }
            
            public Quarafen.ImageEditor.CheckOrderServiceReference.OrderStatus EndCheckOrderStatus(System.IAsyncResult result) {
                object[] _args = new object[0];
                Quarafen.ImageEditor.CheckOrderServiceReference.OrderStatus _result = ((Quarafen.ImageEditor.CheckOrderServiceReference.OrderStatus)(base.EndInvoke("CheckOrderStatus", _args, result)));
                return _result;
            }
            
            public System.IAsyncResult BeginCheckJFOrder(string orderlist, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[1];
                _args[0] = orderlist;
                System.IAsyncResult _result = base.BeginInvoke("CheckJFOrder", _args, callback, asyncState);
                return _result;
            }
            
            public string EndCheckJFOrder(System.IAsyncResult result) {
                object[] _args = new object[0];
                string _result = ((string)(base.EndInvoke("CheckJFOrder", _args, result)));
                return _result;
            }
            
            public System.IAsyncResult BeginCheckJFOrderAI(string orderlist, string AIType, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[2];
                _args[0] = orderlist;
                _args[1] = AIType;
                System.IAsyncResult _result = base.BeginInvoke("CheckJFOrderAI", _args, callback, asyncState);
                return _result;
            }
            
            public string EndCheckJFOrderAI(System.IAsyncResult result) {
                object[] _args = new object[0];
                string _result = ((string)(base.EndInvoke("CheckJFOrderAI", _args, result)));
                return _result;
            }
            
            public System.IAsyncResult BeginCheckOrder(string orderlist, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[1];
                _args[0] = orderlist;
                System.IAsyncResult _result = base.BeginInvoke("CheckOrder", _args, callback, asyncState);
                return _result;
            }
            
            public string EndCheckOrder(System.IAsyncResult result) {
                object[] _args = new object[0];
                string _result = ((string)(base.EndInvoke("CheckOrder", _args, result)));
                return _result;
            }
            
            public System.IAsyncResult BeginCheckOut(string orderlist, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[1];
                _args[0] = orderlist;
                System.IAsyncResult _result = base.BeginInvoke("CheckOut", _args, callback, asyncState);
                return _result;
            }
            
            public string EndCheckOut(System.IAsyncResult result) {
                object[] _args = new object[0];
                string _result = ((string)(base.EndInvoke("CheckOut", _args, result)));
                return _result;
            }
            
            public System.IAsyncResult BeginCheckOrderResource(string orderlist, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[1];
                _args[0] = orderlist;
                System.IAsyncResult _result = base.BeginInvoke("CheckOrderResource", _args, callback, asyncState);
                return _result;
            }
            
            public string EndCheckOrderResource(System.IAsyncResult result) {
                object[] _args = new object[0];
                string _result = ((string)(base.EndInvoke("CheckOrderResource", _args, result)));
                return _result;
            }
            
            public System.IAsyncResult BeginCheckOutResource(string orderlist, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[1];
                _args[0] = orderlist;
                System.IAsyncResult _result = base.BeginInvoke("CheckOutResource", _args, callback, asyncState);
                return _result;
            }
            
            public string EndCheckOutResource(System.IAsyncResult result) {
                object[] _args = new object[0];
                string _result = ((string)(base.EndInvoke("CheckOutResource", _args, result)));
                return _result;
            }
            
            public System.IAsyncResult BeginCheckSaveResource(string orderlist, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[1];
                _args[0] = orderlist;
                System.IAsyncResult _result = base.BeginInvoke("CheckSaveResource", _args, callback, asyncState);
                return _result;
            }
            
            public string EndCheckSaveResource(System.IAsyncResult result) {
                object[] _args = new object[0];
                string _result = ((string)(base.EndInvoke("CheckSaveResource", _args, result)));
                return _result;
            }
            
            public System.IAsyncResult BeginCheckPSDUploadAuth(int filelength, string filecode, string filename, string filenewname, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[4];
                _args[0] = filelength;
                _args[1] = filecode;
                _args[2] = filename;
                _args[3] = filenewname;
                System.IAsyncResult _result = base.BeginInvoke("CheckPSDUploadAuth", _args, callback, asyncState);
                return _result;
            }
            
            public string EndCheckPSDUploadAuth(System.IAsyncResult result) {
                object[] _args = new object[0];
                string _result = ((string)(base.EndInvoke("CheckPSDUploadAuth", _args, result)));
                return _result;
            }
        }
    }
}

#pragma warning restore 1591
