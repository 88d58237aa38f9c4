#pragma warning disable 1591

namespace ValriLia.ServiceReference6 {
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class UploadOssServiceClient : System.ServiceModel.ClientBase<ValriLia.ServiceReference6.IUploadOssService>, ValriLia.ServiceReference6.IUploadOssService {
        
        private System.ServiceModel.ClientBase<ValriLia.ServiceReference6.IUploadOssService>.BeginOperationDelegate onBeginIsFileUploadedDelegate;
        
        private System.ServiceModel.ClientBase<ValriLia.ServiceReference6.IUploadOssService>.EndOperationDelegate onEndIsFileUploadedDelegate;
        
        private System.Threading.SendOrPostCallback onIsFileUploadedCompletedDelegate;
        
        private System.ServiceModel.ClientBase<ValriLia.ServiceReference6.IUploadOssService>.BeginOperationDelegate onBeginUploadFileDelegate;
        
        private System.ServiceModel.ClientBase<ValriLia.ServiceReference6.IUploadOssService>.EndOperationDelegate onEndUploadFileDelegate;
        
        private System.Threading.SendOrPostCallback onUploadFileCompletedDelegate;
        
        public event System.EventHandler<IsFileUploadedCompletedEventArgs> IsFileUploadedCompleted;
        
        public event System.EventHandler<UploadFileCompletedEventArgs> UploadFileCompleted;
        
        public UploadOssServiceClient() {
        }
        
        public UploadOssServiceClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public UploadOssServiceClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public UploadOssServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public UploadOssServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult ValriLia.ServiceReference6.IUploadOssService.BeginIsFileUploaded(string filename, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginIsFileUploaded(filename, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        bool ValriLia.ServiceReference6.IUploadOssService.EndIsFileUploaded(System.IAsyncResult result) {
            return base.Channel.EndIsFileUploaded(result);
        }
        
        private System.IAsyncResult OnBeginIsFileUploaded(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string filename = ((string)(inValues[0]));
            return ((ValriLia.ServiceReference6.IUploadOssService)(this)).BeginIsFileUploaded(filename, callback, asyncState);
        }
        
        private object[] OnEndIsFileUploaded(System.IAsyncResult result) {
            bool retVal = ((ValriLia.ServiceReference6.IUploadOssService)(this)).EndIsFileUploaded(result);
            return new object[] {
                    retVal};
        }
        
        private void OnIsFileUploadedCompleted(object state) {
            if ((this.IsFileUploadedCompleted != null)) {
                System.ServiceModel.ClientBase<ValriLia.ServiceReference6.IUploadOssService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<ValriLia.ServiceReference6.IUploadOssService>.InvokeAsyncCompletedEventArgs)(state));
                this.IsFileUploadedCompleted(this, new IsFileUploadedCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void IsFileUploadedAsync(string filename) {
            this.IsFileUploadedAsync(filename, null);
        }
        
        public void IsFileUploadedAsync(string filename, object userState) {
            if ((this.onBeginIsFileUploadedDelegate == null)) {
                this.onBeginIsFileUploadedDelegate = new System.ServiceModel.ClientBase<ValriLia.ServiceReference6.IUploadOssService>.BeginOperationDelegate(this.OnBeginIsFileUploaded);
            }
            if ((this.onEndIsFileUploadedDelegate == null)) {
                this.onEndIsFileUploadedDelegate = new System.ServiceModel.ClientBase<ValriLia.ServiceReference6.IUploadOssService>.EndOperationDelegate(this.OnEndIsFileUploaded);
            }
            if ((this.onIsFileUploadedCompletedDelegate == null)) {
                this.onIsFileUploadedCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnIsFileUploadedCompleted);
            }
            base.InvokeAsync(this.onBeginIsFileUploadedDelegate, new object[] {
                        filename}, this.onEndIsFileUploadedDelegate, this.onIsFileUploadedCompletedDelegate, userState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult ValriLia.ServiceReference6.IUploadOssService.BeginUploadFile(byte[] fs, string filename, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginUploadFile(fs, filename, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        bool ValriLia.ServiceReference6.IUploadOssService.EndUploadFile(System.IAsyncResult result) {
            return base.Channel.EndUploadFile(result);
        }
        
        private System.IAsyncResult OnBeginUploadFile(object[] inValues, System.AsyncCallback callback, object asyncState) {
            byte[] fs = ((byte[])(inValues[0]));
            string filename = ((string)(inValues[1]));
            return ((ValriLia.ServiceReference6.IUploadOssService)(this)).BeginUploadFile(fs, filename, callback, asyncState);
        }
        
        private object[] OnEndUploadFile(System.IAsyncResult result) {
            bool retVal = ((ValriLia.ServiceReference6.IUploadOssService)(this)).EndUploadFile(result);
            return new object[] {
                    retVal};
        }
        
        private void OnUploadFileCompleted(object state) {
            if ((this.UploadFileCompleted != null)) {
                System.ServiceModel.ClientBase<ValriLia.ServiceReference6.IUploadOssService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<ValriLia.ServiceReference6.IUploadOssService>.InvokeAsyncCompletedEventArgs)(state));
                this.UploadFileCompleted(this, new UploadFileCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void UploadFileAsync(byte[] fs, string filename) {
            this.UploadFileAsync(fs, filename, null);
        }
        
        public void UploadFileAsync(byte[] fs, string filename, object userState) {
            if ((this.onBeginUploadFileDelegate == null)) {
                this.onBeginUploadFileDelegate = new System.ServiceModel.ClientBase<ValriLia.ServiceReference6.IUploadOssService>.BeginOperationDelegate(this.OnBeginUploadFile);
            }
            if ((this.onEndUploadFileDelegate == null)) {
                this.onEndUploadFileDelegate = new System.ServiceModel.ClientBase<ValriLia.ServiceReference6.IUploadOssService>.EndOperationDelegate(this.OnEndUploadFile);
            }
            if ((this.onUploadFileCompletedDelegate == null)) {
                this.onUploadFileCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnUploadFileCompleted);
            }
            base.InvokeAsync(this.onBeginUploadFileDelegate, new object[] {
                        fs,
                        filename}, this.onEndUploadFileDelegate, this.onUploadFileCompletedDelegate, userState);
        }
        
        protected override ValriLia.ServiceReference6.IUploadOssService CreateChannel() {
            return new UploadOssServiceClientChannel(this);
        }
        
        private class UploadOssServiceClientChannel : ChannelBase<ValriLia.ServiceReference6.IUploadOssService>, ValriLia.ServiceReference6.IUploadOssService {
            
            public UploadOssServiceClientChannel(System.ServiceModel.ClientBase<ValriLia.ServiceReference6.IUploadOssService> client) : 
                    base(client) {
            }
            
            public System.IAsyncResult BeginIsFileUploaded(string filename, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[1];
                _args[0] = filename;
                System.IAsyncResult _result = base.BeginInvoke("IsFileUploaded", _args, callback, asyncState);
                return _result;
            }
            
            public bool EndIsFileUploaded(System.IAsyncResult result) {
                object[] _args = new object[0];
                bool _result = ((bool)(base.EndInvoke("IsFileUploaded", _args, result)));
                return _result;
            }
            
            public System.IAsyncResult BeginUploadFile(byte[] fs, string filename, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[2];
                _args[0] = fs;
                _args[1] = filename;
                System.IAsyncResult _result = base.BeginInvoke("UploadFile", _args, callback, asyncState);
                return _result;
            }
            
            public bool EndUploadFile(System.IAsyncResult result) {
                object[] _args = new object[0];
                bool _result = ((bool)(base.EndInvoke("UploadFile", _args, result)));
                return _result;
            }
            
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class IsFileUploadedCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        public IsFileUploadedCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public bool Result {
            get {
                base.RaiseExceptionIfNecessary();
                return ((bool)(this.results[0]));
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class UploadFileCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        public UploadFileCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public bool Result {
            get {
                base.RaiseExceptionIfNecessary();
                return ((bool)(this.results[0]));
            }
        }
    }
    
}

#pragma warning restore 1591
