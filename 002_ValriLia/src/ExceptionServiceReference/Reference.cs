#pragma warning disable 1591

namespace ValriLia.ExceptionServiceReference {
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class ExceptionServiceClient : System.ServiceModel.ClientBase<ValriLia.ExceptionServiceReference.IExceptionService>, ValriLia.ExceptionServiceReference.IExceptionService {
        
        private System.ServiceModel.ClientBase<ValriLia.ExceptionServiceReference.IExceptionService>.BeginOperationDelegate onBeginUploadExceptionDelegate;
        
        private System.ServiceModel.ClientBase<ValriLia.ExceptionServiceReference.IExceptionService>.EndOperationDelegate onEndUploadExceptionDelegate;
        
        private System.Threading.SendOrPostCallback onUploadExceptionCompletedDelegate;
        
        public event System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs> UploadExceptionCompleted;
        
        public ExceptionServiceClient() {
        }
        
        public ExceptionServiceClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public ExceptionServiceClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public ExceptionServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public ExceptionServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult ValriLia.ExceptionServiceReference.IExceptionService.BeginUploadException(ValriLia.Web.QuarafenException.FaultMessage faultMessage, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginUploadException(faultMessage, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        void ValriLia.ExceptionServiceReference.IExceptionService.EndUploadException(System.IAsyncResult result) {
            base.Channel.EndUploadException(result);
        }
        
        private System.IAsyncResult OnBeginUploadException(object[] inValues, System.AsyncCallback callback, object asyncState) {
            ValriLia.Web.QuarafenException.FaultMessage faultMessage = ((ValriLia.Web.QuarafenException.FaultMessage)(inValues[0]));
            return ((ValriLia.ExceptionServiceReference.IExceptionService)(this)).BeginUploadException(faultMessage, callback, asyncState);
        }
        
        private object[] OnEndUploadException(System.IAsyncResult result) {
            ((ValriLia.ExceptionServiceReference.IExceptionService)(this)).EndUploadException(result);
            return null;
        }
        
        private void OnUploadExceptionCompleted(object state) {
            if ((this.UploadExceptionCompleted != null)) {
                System.ServiceModel.ClientBase<ValriLia.ExceptionServiceReference.IExceptionService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<ValriLia.ExceptionServiceReference.IExceptionService>.InvokeAsyncCompletedEventArgs)(state));
                this.UploadExceptionCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void UploadExceptionAsync(ValriLia.Web.QuarafenException.FaultMessage faultMessage) {
            this.UploadExceptionAsync(faultMessage, null);
        }
        
        public void UploadExceptionAsync(ValriLia.Web.QuarafenException.FaultMessage faultMessage, object userState) {
            if ((this.onBeginUploadExceptionDelegate == null)) {
                this.onBeginUploadExceptionDelegate = new System.ServiceModel.ClientBase<ValriLia.ExceptionServiceReference.IExceptionService>.BeginOperationDelegate(this.OnBeginUploadException);
            }
            if ((this.onEndUploadExceptionDelegate == null)) {
                this.onEndUploadExceptionDelegate = new System.ServiceModel.ClientBase<ValriLia.ExceptionServiceReference.IExceptionService>.EndOperationDelegate(this.OnEndUploadException);
            }
            if ((this.onUploadExceptionCompletedDelegate == null)) {
                this.onUploadExceptionCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnUploadExceptionCompleted);
            }
            base.InvokeAsync(this.onBeginUploadExceptionDelegate, new object[] {
                        faultMessage}, this.onEndUploadExceptionDelegate, this.onUploadExceptionCompletedDelegate, userState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult ValriLia.ExceptionServiceReference.IExceptionService.BeginGetExceptionDetail(int code, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetExceptionDetail(code, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        string ValriLia.ExceptionServiceReference.IExceptionService.EndGetExceptionDetail(System.IAsyncResult result) {
            return base.Channel.EndGetExceptionDetail(result);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult ValriLia.ExceptionServiceReference.IExceptionService.BeginGetSecuritExceptionDetail(ValriLia.ExceptionServiceReference.ExceptionEnum code, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetSecuritExceptionDetail(code, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        string ValriLia.ExceptionServiceReference.IExceptionService.EndGetSecuritExceptionDetail(System.IAsyncResult result) {
            return base.Channel.EndGetSecuritExceptionDetail(result);
        }
        
        protected override ValriLia.ExceptionServiceReference.IExceptionService CreateChannel() {
            return new ExceptionServiceClientChannel(this);
        }
        
        private class ExceptionServiceClientChannel : ChannelBase<ValriLia.ExceptionServiceReference.IExceptionService>, ValriLia.ExceptionServiceReference.IExceptionService {
            
            public ExceptionServiceClientChannel(System.ServiceModel.ClientBase<ValriLia.ExceptionServiceReference.IExceptionService> client) : 
                    base(client) {
            }
            
            public System.IAsyncResult BeginUploadException(ValriLia.Web.QuarafenException.FaultMessage faultMessage, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[1];
                _args[0] = faultMessage;
                System.IAsyncResult _result = base.BeginInvoke("UploadException", _args, callback, asyncState);
                return _result;
            }
            
            public void EndUploadException(System.IAsyncResult result) {
                object[] _args = new object[0];
                base.EndInvoke("UploadException", _args, result);
            }
            
            public System.IAsyncResult BeginGetExceptionDetail(int code, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[1];
                _args[0] = code;
                System.IAsyncResult _result = base.BeginInvoke("GetExceptionDetail", _args, callback, asyncState);
                return _result;
            }
            
            public string EndGetExceptionDetail(System.IAsyncResult result) {
                object[] _args = new object[0];
                string _result = ((string)(base.EndInvoke("GetExceptionDetail", _args, result)));
                return _result;
            }
            
            public System.IAsyncResult BeginGetSecuritExceptionDetail(ValriLia.ExceptionServiceReference.ExceptionEnum code, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[1];
                _args[0] = code;
                System.IAsyncResult _result = base.BeginInvoke("GetSecuritExceptionDetail", _args, callback, asyncState);
                return _result;
            }
            
            public string EndGetSecuritExceptionDetail(System.IAsyncResult result) {
                object[] _args = new object[0];
                string _result = ((string)(base.EndInvoke("GetSecuritExceptionDetail", _args, result)));
                return _result;
            }
            
        }
    }
}

#pragma warning restore 1591
