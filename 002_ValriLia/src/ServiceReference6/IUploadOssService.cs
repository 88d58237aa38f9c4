namespace ValriLia.ServiceReference6 {
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="ServiceReference6.IUploadOssService")]
    public interface IUploadOssService {
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IUploadOssService/IsFileUploaded", ReplyAction="http://tempuri.org/IUploadOssService/IsFileUploadedResponse")]
        System.IAsyncResult BeginIsFileUploaded(string filename, System.AsyncCallback callback, object asyncState);
        
        bool EndIsFileUploaded(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IUploadOssService/UploadFile", ReplyAction="http://tempuri.org/IUploadOssService/UploadFileResponse")]
        System.IAsyncResult BeginUploadFile(byte[] fs, string filename, System.AsyncCallback callback, object asyncState);
        
        bool EndUploadFile(System.IAsyncResult result);
    }
}
