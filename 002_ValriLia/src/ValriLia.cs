#pragma warning disable 1591
using GeneralInterFace;

namespace ValriLia {
    
    
    public enum AddFileOpStatus {
        
        Multi,
        
        OnlyInsert,
        
        OnlyAddPaper,
    }
    
    public enum AnimationFocusEnum {
        
        None,
        
        ExpandFocus,
        
        RotateFocus,
    }
    
    public enum AnimationInEnum {
        
        None,
        
        FadeIn,
        
        FlyIn,
        
        ZoomIn,
        
        ZoomAndScroll,
    }
    
    public enum AnimationOutEnum {
        
        None,
        
        FadeOut,
        
        LeftFadeOut,
        
        RightFadeOut,
        
        TopFadeOut,
        
        BottomFadeOut,
        
        ExpandOut,
        
        LeftOut,
        
        RightOut,
        
        TopOut,
        
        BottomOut,
        
        LeftRotateOut,
        
        RightRotateOut,
    }
    
    public delegate bool CanExecute(object parameter);
    
    public static class Constants {
        public enum FileStates {
            
            Pending,
            
            Uploading,
            
            Finished,
            
            Deleted,
            
            Error,
        }
    }
    
    public enum ContainerType {
        
        Text,
        
        Image,
    }
    
    public enum CutMode {
        
        Original = 0,
        
        SC3200 = 1,
        
        SC2500 = 2,
        
        SC1500 = 3,
        
        SC1000 = 4,
        
        SC3000 = 5,
        
        SC2000 = 6,
    }
    
    public enum DistanceEnum {
        
        leftBorderWithPaperBorder = 0,
        
        px1 = 1,
        
        px20 = 20,
        
        px50 = 50,
        
        px100 = 100,
        
        px200 = 200,
        
        px500 = 500,
    }
    
    public delegate void Execute(object parameter);
    
    public enum FormatType {
        
        All,
        
        BackGround,
        
        Border,
        
        ForeGround,
        
        WithOutForeGround,
        
        None,
    }
    
    public enum GradientBrushType {
        
        LinearGradientBrush,
        
        RadialGradientBrush,
    }
    

    public interface IAPIDownLoader {
        
        event System.Net.UploadStringCompletedEventHandler downloadCompleted;
        
        event System.EventHandler StatusChanged;
        
        FileDownLoadStatus Status { get; set; }
        
        void Start(bool multidown);
        bool Cancelable { get; set; }
    }
    
    public interface IAdornedObject {
        double RotateAngle { get; set; }

        double CanvasLeft { get; set; }
        
        double CanvasTop { get; set; }
        
        double ActualCanvaTop { get; set; }
        double Width { get; set; }

        double Height { get; set; }
    
        bool IsEditing { get; set; }
        void UpdateClip();
        void Edit();
        void resetsize();
        void resetFitSize();
        double UpdateImageClip(double dx, double dy, double widthInc, double heightInc);
    }
    

    public interface IModifyImageTextPartial {
        int OriginalImageWidth { get; }
        int OriginalImageHeight { get; }
        int SelectionRectX { get; }
        int SelectionRectY { get; }
        int SelectionX { get; }
        int SelectionY { get; }
        int SelectionRectWidth { get; }
        int SelectionRectHeight { get; }
        string InputText { get; }
        bool IsRemoveBackground { get; }
        void SetImageBrushValue(ImageBrushValue imageBrushValue);
        string AnalyzeRegionBackgroundColor();
    }
    

    public interface IQROP {
        
        QRcodeDialogOp OP { get; set; }
        
        int InsertQRCodeID { get; set; }
        
        string InsertQRCodeGUID { get; set; }
        
        string InsertQRCodeTitle { get; set; }
    }


    public interface IResource {
        
        string ID { get; set; }
        
        string UserName { get; set; }
        
        double Width { get; set; }
        
        double Height { get; set; }
        
        bool IsLocal { get; set; }
        
        bool IsAuthor { get; }
        
        System.Windows.Visibility ShowUpload { get; }
        
        System.Windows.Visibility ShowSet { get; }
    }


    public interface IResourceDialog {
        
        IResource ResultFile { get; set; }
    }


    public interface ITextContainer {
        
        string Text { get; set; }
        
        int TextCount { get; set; }
        
        bool IsFixSize { get; set; }
        
        bool ShowTextStroke { get; set; }
        
        bool IsBold { get; set; }
        
        CustomerBrush ForeFill { get; set; }
        bool IsItalic { get; set; }
        
        string FontFamily { get; set; }
        
        FontClass FontClass { get; set; }

        int CharacterSpacing { get; set; }
        
        string OutLinePath { get; set; }
        
        string Path { get; set; }

        double FontSize { get; set; }
        double LineHeight { get; set; }
    
        bool IsUnderline { get; set; }

        double BaseWidth { get; set; }
        double BaseHeight { get; set; }

        double BaseWidthForPaper { get; set; }
        double BaseHeightForPaper { get; set; }

        double Height { get; set; }
        
        double Width { get; set; }
        
        System.Windows.TextAlignment TextAlign { get; set; }
        
        double Strenth { get; set; }
        System.Windows.TextAlignment TextOrientation { get; set; }

        string FixedText { get; set; }

        void UsedFonts(System.Collections.Generic.List<FontClass> usedfonts);
    }

    public interface IUndoRedo {
        void Undo();
        void Redo();
        void PropertysChanged();
    void Dispose(bool disposing);
}
    
    public enum ImageType {
        
        BorderBrushImage,
        
        ImageContainerImage,
        
        FillBrushImage,
        
        ForeFillBrushImage,
        
        MaskImage,
        
        StrokeBrushImage,
        
        BrushOnImage,
        
        NotFoundImage,
        
        UnKnow,
    }


    public interface Iossuploader {
        
        event System.EventHandler downloadCompleted;
        
        event System.EventHandler StatusChanged;
        
        FileDownLoadStatus Status { get; set; }

        void Start(bool multidown);
        bool Cancelable { get; set; }

        System.Windows.Visibility Visibility { get; set; }
    }

    public enum LeaveMode {
        
        PaperEnd,
        
        FromStart,
        
        AfterPlayEnd,
        
        AfterPlay,
    }
    
    [System.FlagsAttribute]
    public enum OPDialogButtons {
        
        None = 0,
        
        Submit = 1,
        
        Cancel = 2,
        
        Close = 4,
        
        SubmitCancel = 3,
        
        SubmitCancelClose = 7,
    }


    public delegate void OnSubmit(System.Windows.Controls.UserControl control);

    public enum PrintOrientation : short {
        
        Portrait = 1,
        
        Landscape = 2,
    }
    
    public enum ProductInfoAction {
        
        None,
        
        FixImages,
    ReloadMold,
}

    public enum QRcodeDialogOp {
        
        Insert = 0,
        
        OpenRecycleQrCodeDialog,
        
        OpenMyQrCodeDialog,
        
        OpenRubbishDialog,
        
        Donothing,
    }
    
    internal enum SaveMode {
        
        OnlyToStream,
        
        OnlyToBitmapImage,
        
        SaveAndReturnStream,
        
        SaveAndReturnBitmapImage,
    }
    
    public enum SavePathMode {
        
        None,
        
        Stroke,
        
        Shade,
        
        Fill,
        
        StrokeAndFill,
        
        StokeAndShade,
        
        FillAndShade,
        
        All,
    }
    
    public enum SpeedStyleEnum {
        
        Normal,
        
        FastToSlow,
        
        SlowToFast,
        
        SlowToFastToSlow,
        
        FastToSlowToFast,
    }
    
    public enum StackTracePolicy {
        
        OnlyWhenDebuggingOrRunningLocally,
        
        Always,
        
        Never,
    }
    
    public enum StartConditionEnum {
        
        None,
        
        ParentStart,
        
        AssignTimeAfterParentStart,
        
        AssignTimeBeforeParentEnd,
        
        BrotherStart,
        
        AssignTimeAfterBrotherStart,
        
        BrotherEnd,
        
        AssignTimeAfterBrotherEnd,
        
        SelfPlayed,
        
        ParentEnd,
    }

    public enum StrokeAlignment {
        
        Center,
        
        Inside,
        
        Outside,
    }
    
    public enum TypeBrush {
        
        SolidBrush,
        
        ImageBrush,
        
        RadialGradientBrush,
        
        TransParent,
    }
    
    /// <summary>ResourceData.SharedStatus of the resources the site itself publishes; past the SharedStatusEnum values.</summary>
    public enum ResourceState {
        
        OfficialResource = 17,
    }
    
    public enum ZoomEnum {
        
        None,
        
        ZoomFromSmall,
        
        ZoomFromBig,
        
        VeryBig,
        
        ZoomFromSmallCenter = 5,
        
        ZoomLeftTop,
        
        ZoomRightTop,
        
        ZoomRightBottom,
        
        ZoomLeftBottom,
        
        ZoomCenter,
        
        Customer,
        
        /// <summary>A value of its own: designs store the number, and a saved 11 stays Customer.</summary>
        ZoomToSmallCenter = 13,
        
        ZoomToSmall = 12,
    }
}

namespace ValriLia.OrderServiceReference {
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="OrderServiceReference.ICheckOrderService")]
    public interface ICheckOrderService {
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ICheckOrderService/CheckOrderStatus", ReplyAction="http://tempuri.org/ICheckOrderService/CheckOrderStatusResponse")]
        System.IAsyncResult BeginCheckOrderStatus(System.Guid id, System.AsyncCallback callback, object asyncState);
        
        Quarafen.ImageEditor.CheckOrderServiceReference.OrderStatus EndCheckOrderStatus(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ICheckOrderService/CheckJFOrder", ReplyAction="http://tempuri.org/ICheckOrderService/CheckJFOrderResponse")]
        System.IAsyncResult BeginCheckJFOrder(string orderlist, System.AsyncCallback callback, object asyncState);
        
        string EndCheckJFOrder(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ICheckOrderService/CheckJFOrderAI", ReplyAction="http://tempuri.org/ICheckOrderService/CheckJFOrderAIResponse")]
        System.IAsyncResult BeginCheckJFOrderAI(string orderlist, string AIType, System.AsyncCallback callback, object asyncState);
        
        string EndCheckJFOrderAI(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ICheckOrderService/CheckOrder", ReplyAction="http://tempuri.org/ICheckOrderService/CheckOrderResponse")]
        System.IAsyncResult BeginCheckOrder(string orderlist, System.AsyncCallback callback, object asyncState);
        
        string EndCheckOrder(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ICheckOrderService/CheckOut", ReplyAction="http://tempuri.org/ICheckOrderService/CheckOutResponse")]
        System.IAsyncResult BeginCheckOut(string orderlist, System.AsyncCallback callback, object asyncState);
        
        string EndCheckOut(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ICheckOrderService/CheckOrderResource", ReplyAction="http://tempuri.org/ICheckOrderService/CheckOrderResourceResponse")]
        System.IAsyncResult BeginCheckOrderResource(string orderlist, System.AsyncCallback callback, object asyncState);
        
        string EndCheckOrderResource(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ICheckOrderService/CheckOutResource", ReplyAction="http://tempuri.org/ICheckOrderService/CheckOutResourceResponse")]
        System.IAsyncResult BeginCheckOutResource(string orderlist, System.AsyncCallback callback, object asyncState);
        
        string EndCheckOutResource(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ICheckOrderService/CheckSaveResource", ReplyAction="http://tempuri.org/ICheckOrderService/CheckSaveResourceResponse")]
        System.IAsyncResult BeginCheckSaveResource(string orderlist, System.AsyncCallback callback, object asyncState);
        
        string EndCheckSaveResource(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ICheckOrderService/CheckPSDUploadAuth", ReplyAction="http://tempuri.org/ICheckOrderService/CheckPSDUploadAuthResponse")]
        System.IAsyncResult BeginCheckPSDUploadAuth(int filelength, string filecode, string filename, string filenewname, System.AsyncCallback callback, object asyncState);
        
        string EndCheckPSDUploadAuth(System.IAsyncResult result);
    }
}

namespace ValriLia.ServerFontServiceReference {
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://tempuri.org/")]
    public interface IServerFontService {
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IServerFontService/GetServerFonts", ReplyAction="http://tempuri.org/IServerFontService/GetServerFontsResponse")]
        System.IAsyncResult BeginGetServerFonts(System.AsyncCallback callback, object asyncState);
        
        System.Collections.Generic.List<ValriLia.FontClass> EndGetServerFonts(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IServerFontService/DownloadFontByPostScript", ReplyAction="http://tempuri.org/IServerFontService/DownloadFontByPostScriptResponse")]
        System.IAsyncResult BeginDownloadFontByPostScript(string postscript, System.AsyncCallback callback, object asyncState);
        
        ValriLia.ServerFontServiceReference.ServerFontData EndDownloadFontByPostScript(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IServerFontService/UploadCustomerFont", ReplyAction="http://tempuri.org/IServerFontService/UploadCustomerFontResponse")]
        System.IAsyncResult BeginUploadCustomerFont(ValriLia.FontClass font, byte[] ttfData, byte[] previewPng, System.AsyncCallback callback, object asyncState);
        
        bool EndUploadCustomerFont(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IServerFontService/QueryFontMappings", ReplyAction="http://tempuri.org/IServerFontService/QueryFontMappingsResponse")]
        System.IAsyncResult BeginQueryFontMappings(System.Collections.Generic.List<string> postScripts, System.Collections.Generic.List<ValriLia.ServerFontServiceReference.FontMappingImage> images, System.AsyncCallback callback, object asyncState);
        
        System.Collections.Generic.List<ValriLia.ServerFontServiceReference.FontMapping> EndQueryFontMappings(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IServerFontService/GetAllFontMappings", ReplyAction="http://tempuri.org/IServerFontService/GetAllFontMappingsResponse")]
        System.IAsyncResult BeginGetAllFontMappings(System.AsyncCallback callback, object asyncState);
        
        System.Collections.Generic.List<ValriLia.ServerFontServiceReference.FontMapping> EndGetAllFontMappings(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IServerFontService/UpsertFontMappings", ReplyAction="http://tempuri.org/IServerFontService/UpsertFontMappingsResponse")]
        System.IAsyncResult BeginUpsertFontMappings(System.Collections.Generic.List<ValriLia.ServerFontServiceReference.FontMapping> mappings, System.AsyncCallback callback, object asyncState);
        
        string EndUpsertFontMappings(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IServerFontService/DeleteInkImage", ReplyAction="http://tempuri.org/IServerFontService/DeleteInkImageResponse")]
        System.IAsyncResult BeginDeleteInkImage(string postScript, System.AsyncCallback callback, object asyncState);
        
        string EndDeleteInkImage(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IServerFontService/ReplaceInkImage", ReplyAction="http://tempuri.org/IServerFontService/ReplaceInkImageResponse")]
        System.IAsyncResult BeginReplaceInkImage(string postScript, byte[] imageData, System.AsyncCallback callback, object asyncState);
        
        string EndReplaceInkImage(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IServerFontService/OcrInkImage", ReplyAction="http://tempuri.org/IServerFontService/OcrInkImageResponse")]
        System.IAsyncResult BeginOcrInkImage(string imageUrl, System.AsyncCallback callback, object asyncState);
        
        string EndOcrInkImage(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IServerFontService/GetFontMappingQueryLogs", ReplyAction="http://tempuri.org/IServerFontService/GetFontMappingQueryLogsResponse")]
        System.IAsyncResult BeginGetFontMappingQueryLogs(int topN, System.AsyncCallback callback, object asyncState);
        
        System.Collections.Generic.List<ValriLia.ServerFontServiceReference.FontMappingQueryLog> EndGetFontMappingQueryLogs(System.IAsyncResult result);
    }
}
