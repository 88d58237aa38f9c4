namespace ValriLia.ServiceReference3 {
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="ServiceReference3.IGetPathService")]
    public interface IGetPathService {
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IGetPathService/GetTextPath", ReplyAction="http://tempuri.org/IGetPathService/GetTextPathResponse")]
        System.IAsyncResult BeginGetTextPath(string text, string fontFamily, int TextAlign, double lineHeight, double charSpacing, double fontSize, bool isBold, bool isItalic, bool isUnderLine, double baseLineOffset, bool isCustomerFont, double Outline, System.AsyncCallback callback, object asyncState);
        
        string EndGetTextPath(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IGetPathService/GetTextPath1", ReplyAction="http://tempuri.org/IGetPathService/GetTextPath1Response")]
        System.IAsyncResult BeginGetTextPath1(string text, string fontFamily, string fontName, int TextAlign, double lineHeight, double charSpacing, double fontSize, bool isBold, bool isItalic, bool isUnderLine, double baseLineOffset, bool isCustomerFont, double Outline, System.AsyncCallback callback, object asyncState);
        
        string EndGetTextPath1(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IGetPathService/IsFontUploaded", ReplyAction="http://tempuri.org/IGetPathService/IsFontUploadedResponse")]
        System.IAsyncResult BeginIsFontUploaded(string fontfamily, System.AsyncCallback callback, object asyncState);
        
        bool EndIsFontUploaded(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IGetPathService/UploadFont", ReplyAction="http://tempuri.org/IGetPathService/UploadFontResponse")]
        System.IAsyncResult BeginUploadFont(byte[] fs, string fontfamily, System.AsyncCallback callback, object asyncState);
        
        bool EndUploadFont(System.IAsyncResult result);
    }
}
