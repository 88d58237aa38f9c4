namespace ValriLia.ServiceReference5 {
    using System.Runtime.Serialization;
    using System;
    
    
    public partial class CompositeType : object, System.ComponentModel.INotifyPropertyChanged {
        
        private string Controllerbyte_contentField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Controllerbyte_content {
            get {
                return this.Controllerbyte_contentField;
            }
            set {
                this.Controllerbyte_contentField = value;
                this.RaisePropertyChanged("Controllerbyte_content");
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="ServiceReference5.IUploadService")]
    public interface IUploadService {
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IUploadService/UploadFile", ReplyAction="http://tempuri.org/IUploadService/UploadFileResponse")]
        System.IAsyncResult BeginUploadFile(CompositeType composite, System.AsyncCallback callback, object asyncState);
        
        string EndUploadFile(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IUploadService/StoreFileAdvanced", ReplyAction="http://tempuri.org/IUploadService/StoreFileAdvancedResponse")]
        System.IAsyncResult BeginStoreFileAdvanced(string fileName, byte[] data, int dataLength, string parameters, bool firstChunk, bool lastChunk, System.AsyncCallback callback, object asyncState);
        
        int EndStoreFileAdvanced(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IUploadService/StoreFileAdvanced1", ReplyAction="http://tempuri.org/IUploadService/StoreFileAdvanced1Response")]
        System.IAsyncResult BeginStoreFileAdvanced1(string fileName, byte[] data, long dataLength, string parameters, bool firstChunk, bool lastChunk, long startByte, System.AsyncCallback callback, object asyncState);
        
        long EndStoreFileAdvanced1(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IUploadService/StoreFileAdvanced2", ReplyAction="http://tempuri.org/IUploadService/StoreFileAdvanced2Response")]
        System.IAsyncResult BeginStoreFileAdvanced2(string fileName, string ext, byte[] data, long dataLength, string parameters, bool firstChunk, bool lastChunk, long startByte, System.AsyncCallback callback, object asyncState);
        
        long EndStoreFileAdvanced2(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IUploadService/StoreFileAdvancedLocal", ReplyAction="http://tempuri.org/IUploadService/StoreFileAdvancedLocalResponse")]
        System.IAsyncResult BeginStoreFileAdvancedLocal(string fileName, string ext, byte[] data, long dataLength, string parameters, bool firstChunk, bool lastChunk, long startByte, System.AsyncCallback callback, object asyncState);
        
        long EndStoreFileAdvancedLocal(System.IAsyncResult result);
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class UploadServiceClient : System.ServiceModel.ClientBase<ValriLia.ServiceReference5.IUploadService>, ValriLia.ServiceReference5.IUploadService {
        
        private System.ServiceModel.ClientBase<ValriLia.ServiceReference5.IUploadService>.BeginOperationDelegate onBeginStoreFileAdvanced2Delegate;
        
        private System.ServiceModel.ClientBase<ValriLia.ServiceReference5.IUploadService>.EndOperationDelegate onEndStoreFileAdvanced2Delegate;
        
        private System.Threading.SendOrPostCallback onStoreFileAdvanced2CompletedDelegate;
        
        public event System.EventHandler<StoreFileAdvanced2CompletedEventArgs> StoreFileAdvanced2Completed;
        
        public UploadServiceClient() {
        }
        
        public UploadServiceClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public UploadServiceClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public UploadServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public UploadServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult ValriLia.ServiceReference5.IUploadService.BeginUploadFile(ValriLia.ServiceReference5.CompositeType composite, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginUploadFile(composite, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        string ValriLia.ServiceReference5.IUploadService.EndUploadFile(System.IAsyncResult result) {
            return base.Channel.EndUploadFile(result);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult ValriLia.ServiceReference5.IUploadService.BeginStoreFileAdvanced(string fileName, byte[] data, int dataLength, string parameters, bool firstChunk, bool lastChunk, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginStoreFileAdvanced(fileName, data, dataLength, parameters, firstChunk, lastChunk, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        int ValriLia.ServiceReference5.IUploadService.EndStoreFileAdvanced(System.IAsyncResult result) {
            return base.Channel.EndStoreFileAdvanced(result);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult ValriLia.ServiceReference5.IUploadService.BeginStoreFileAdvanced1(string fileName, byte[] data, long dataLength, string parameters, bool firstChunk, bool lastChunk, long startByte, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginStoreFileAdvanced1(fileName, data, dataLength, parameters, firstChunk, lastChunk, startByte, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        long ValriLia.ServiceReference5.IUploadService.EndStoreFileAdvanced1(System.IAsyncResult result) {
            return base.Channel.EndStoreFileAdvanced1(result);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult ValriLia.ServiceReference5.IUploadService.BeginStoreFileAdvanced2(string fileName, string ext, byte[] data, long dataLength, string parameters, bool firstChunk, bool lastChunk, long startByte, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginStoreFileAdvanced2(fileName, ext, data, dataLength, parameters, firstChunk, lastChunk, startByte, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        long ValriLia.ServiceReference5.IUploadService.EndStoreFileAdvanced2(System.IAsyncResult result) {
            return base.Channel.EndStoreFileAdvanced2(result);
        }
        
        private System.IAsyncResult OnBeginStoreFileAdvanced2(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string fileName = ((string)(inValues[0]));
            string ext = ((string)(inValues[1]));
            byte[] data = ((byte[])(inValues[2]));
            long dataLength = ((long)(inValues[3]));
            string parameters = ((string)(inValues[4]));
            bool firstChunk = ((bool)(inValues[5]));
            bool lastChunk = ((bool)(inValues[6]));
            long startByte = ((long)(inValues[7]));
            return ((ValriLia.ServiceReference5.IUploadService)(this)).BeginStoreFileAdvanced2(fileName, ext, data, dataLength, parameters, firstChunk, lastChunk, startByte, callback, asyncState);
        }
        
        private object[] OnEndStoreFileAdvanced2(System.IAsyncResult result) {
            long retVal = ((ValriLia.ServiceReference5.IUploadService)(this)).EndStoreFileAdvanced2(result);
            return new object[] {
                    retVal};
        }
        
        private void OnStoreFileAdvanced2Completed(object state) {
            if ((this.StoreFileAdvanced2Completed != null)) {
                System.ServiceModel.ClientBase<ValriLia.ServiceReference5.IUploadService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<ValriLia.ServiceReference5.IUploadService>.InvokeAsyncCompletedEventArgs)(state));
                this.StoreFileAdvanced2Completed(this, new StoreFileAdvanced2CompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void StoreFileAdvanced2Async(string fileName, string ext, byte[] data, long dataLength, string parameters, bool firstChunk, bool lastChunk, long startByte) {
            this.StoreFileAdvanced2Async(fileName, ext, data, dataLength, parameters, firstChunk, lastChunk, startByte, null);
        }
        
        public void StoreFileAdvanced2Async(string fileName, string ext, byte[] data, long dataLength, string parameters, bool firstChunk, bool lastChunk, long startByte, object userState) {
            if ((this.onBeginStoreFileAdvanced2Delegate == null)) {
                this.onBeginStoreFileAdvanced2Delegate = new System.ServiceModel.ClientBase<ValriLia.ServiceReference5.IUploadService>.BeginOperationDelegate(this.OnBeginStoreFileAdvanced2);
            }
            if ((this.onEndStoreFileAdvanced2Delegate == null)) {
                this.onEndStoreFileAdvanced2Delegate = new System.ServiceModel.ClientBase<ValriLia.ServiceReference5.IUploadService>.EndOperationDelegate(this.OnEndStoreFileAdvanced2);
            }
            if ((this.onStoreFileAdvanced2CompletedDelegate == null)) {
                this.onStoreFileAdvanced2CompletedDelegate = new System.Threading.SendOrPostCallback(this.OnStoreFileAdvanced2Completed);
            }
            base.InvokeAsync(this.onBeginStoreFileAdvanced2Delegate, new object[] {
                        fileName,
                        ext,
                        data,
                        dataLength,
                        parameters,
                        firstChunk,
                        lastChunk,
                        startByte}, this.onEndStoreFileAdvanced2Delegate, this.onStoreFileAdvanced2CompletedDelegate, userState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult ValriLia.ServiceReference5.IUploadService.BeginStoreFileAdvancedLocal(string fileName, string ext, byte[] data, long dataLength, string parameters, bool firstChunk, bool lastChunk, long startByte, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginStoreFileAdvancedLocal(fileName, ext, data, dataLength, parameters, firstChunk, lastChunk, startByte, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        long ValriLia.ServiceReference5.IUploadService.EndStoreFileAdvancedLocal(System.IAsyncResult result) {
            return base.Channel.EndStoreFileAdvancedLocal(result);
        }
        
        protected override ValriLia.ServiceReference5.IUploadService CreateChannel() {
            return new UploadServiceClientChannel(this);
        }
        
        private class UploadServiceClientChannel : ChannelBase<ValriLia.ServiceReference5.IUploadService>, ValriLia.ServiceReference5.IUploadService {
            
            public UploadServiceClientChannel(System.ServiceModel.ClientBase<ValriLia.ServiceReference5.IUploadService> client) : 
                    base(client) {
            }
            
            public System.IAsyncResult BeginUploadFile(ValriLia.ServiceReference5.CompositeType composite, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[1];
                _args[0] = composite;
                System.IAsyncResult _result = base.BeginInvoke("UploadFile", _args, callback, asyncState);
                return _result;
            }
            
            public string EndUploadFile(System.IAsyncResult result) {
                object[] _args = new object[0];
                string _result = ((string)(base.EndInvoke("UploadFile", _args, result)));
                return _result;
            }
            
            public System.IAsyncResult BeginStoreFileAdvanced(string fileName, byte[] data, int dataLength, string parameters, bool firstChunk, bool lastChunk, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[6];
                _args[0] = fileName;
                _args[1] = data;
                _args[2] = dataLength;
                _args[3] = parameters;
                _args[4] = firstChunk;
                _args[5] = lastChunk;
                System.IAsyncResult _result = base.BeginInvoke("StoreFileAdvanced", _args, callback, asyncState);
                return _result;
            }
            
            public int EndStoreFileAdvanced(System.IAsyncResult result) {
                object[] _args = new object[0];
                int _result = ((int)(base.EndInvoke("StoreFileAdvanced", _args, result)));
                return _result;
            }
            
            public System.IAsyncResult BeginStoreFileAdvanced1(string fileName, byte[] data, long dataLength, string parameters, bool firstChunk, bool lastChunk, long startByte, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[7];
                _args[0] = fileName;
                _args[1] = data;
                _args[2] = dataLength;
                _args[3] = parameters;
                _args[4] = firstChunk;
                _args[5] = lastChunk;
                _args[6] = startByte;
                System.IAsyncResult _result = base.BeginInvoke("StoreFileAdvanced1", _args, callback, asyncState);
                return _result;
            }
            
            public long EndStoreFileAdvanced1(System.IAsyncResult result) {
                object[] _args = new object[0];
                long _result = ((long)(base.EndInvoke("StoreFileAdvanced1", _args, result)));
                return _result;
            }
            
            public System.IAsyncResult BeginStoreFileAdvanced2(string fileName, string ext, byte[] data, long dataLength, string parameters, bool firstChunk, bool lastChunk, long startByte, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[8];
                _args[0] = fileName;
                _args[1] = ext;
                _args[2] = data;
                _args[3] = dataLength;
                _args[4] = parameters;
                _args[5] = firstChunk;
                _args[6] = lastChunk;
                _args[7] = startByte;
                System.IAsyncResult _result = base.BeginInvoke("StoreFileAdvanced2", _args, callback, asyncState);
                return _result;
            }
            
            public long EndStoreFileAdvanced2(System.IAsyncResult result) {
                object[] _args = new object[0];
                long _result = ((long)(base.EndInvoke("StoreFileAdvanced2", _args, result)));
                return _result;
            }
            
            public System.IAsyncResult BeginStoreFileAdvancedLocal(string fileName, string ext, byte[] data, long dataLength, string parameters, bool firstChunk, bool lastChunk, long startByte, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[8];
                _args[0] = fileName;
                _args[1] = ext;
                _args[2] = data;
                _args[3] = dataLength;
                _args[4] = parameters;
                _args[5] = firstChunk;
                _args[6] = lastChunk;
                _args[7] = startByte;
                System.IAsyncResult _result = base.BeginInvoke("StoreFileAdvancedLocal", _args, callback, asyncState);
                return _result;
            }
            
            public long EndStoreFileAdvancedLocal(System.IAsyncResult result) {
                object[] _args = new object[0];
                long _result = ((long)(base.EndInvoke("StoreFileAdvancedLocal", _args, result)));
                return _result;
            }
            
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class StoreFileAdvanced2CompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        public StoreFileAdvanced2CompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public long Result {
            get {
                base.RaiseExceptionIfNecessary();
                return ((long)(this.results[0]));
            }
        }
    }
    
}
