namespace ValriLia.ServiceReference5 {
    using System.Runtime.Serialization;
    using System;
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="CompositeType", Namespace="http://schemas.datacontract.org/2004/07/UploadService")]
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
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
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
}
