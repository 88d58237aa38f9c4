#pragma warning disable 1591

namespace ValriLia.ExceptionServiceReference {
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="ExceptionServiceReference.IExceptionService")]
    public interface IExceptionService {
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IExceptionService/UploadException", ReplyAction="http://tempuri.org/IExceptionService/UploadExceptionResponse")]
        System.IAsyncResult BeginUploadException(ValriLia.Web.QuarafenException.FaultMessage faultMessage, System.AsyncCallback callback, object asyncState);
        
        void EndUploadException(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IExceptionService/GetExceptionDetail", ReplyAction="http://tempuri.org/IExceptionService/GetExceptionDetailResponse")]
        System.IAsyncResult BeginGetExceptionDetail(int code, System.AsyncCallback callback, object asyncState);
        
        string EndGetExceptionDetail(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IExceptionService/GetSecuritExceptionDetail", ReplyAction="http://tempuri.org/IExceptionService/GetSecuritExceptionDetailResponse")]
        System.IAsyncResult BeginGetSecuritExceptionDetail(ValriLia.ExceptionServiceReference.ExceptionEnum code, System.AsyncCallback callback, object asyncState);
        
        string EndGetSecuritExceptionDetail(System.IAsyncResult result);
    }
    
    [System.Runtime.Serialization.DataContractAttribute(Name="ExceptionEnum", Namespace="http://schemas.datacontract.org/2004/07/ValriLia.Web.QuarafenException")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    public enum ExceptionEnum {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SavedServerSecruitException = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        UnSavedClientSecruitException = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        UnSavedClientNormalException = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SavedServerNormalException = 3,
    }
}
