namespace ValriLia.ServiceReference3 {
    using System;
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class GetPathServiceClient : System.ServiceModel.ClientBase<IGetPathService>, IGetPathService {
        
        private System.ServiceModel.ClientBase<IGetPathService>.BeginOperationDelegate onBeginGetTextPathDelegate;
        
        private System.ServiceModel.ClientBase<IGetPathService>.EndOperationDelegate onEndGetTextPathDelegate;
        
        private System.Threading.SendOrPostCallback onGetTextPathCompletedDelegate;
        
        private System.ServiceModel.ClientBase<IGetPathService>.BeginOperationDelegate onBeginGetTextPath1Delegate;
        
        private System.ServiceModel.ClientBase<IGetPathService>.EndOperationDelegate onEndGetTextPath1Delegate;
        
        private System.Threading.SendOrPostCallback onGetTextPath1CompletedDelegate;
        
        private System.ServiceModel.ClientBase<IGetPathService>.BeginOperationDelegate onBeginIsFontUploadedDelegate;
        
        private System.ServiceModel.ClientBase<IGetPathService>.EndOperationDelegate onEndIsFontUploadedDelegate;
        
        private System.Threading.SendOrPostCallback onIsFontUploadedCompletedDelegate;
        
        private System.ServiceModel.ClientBase<IGetPathService>.BeginOperationDelegate onBeginUploadFontDelegate;
        
        private System.ServiceModel.ClientBase<IGetPathService>.EndOperationDelegate onEndUploadFontDelegate;
        
        private System.Threading.SendOrPostCallback onUploadFontCompletedDelegate;
        
        private System.ServiceModel.ClientBase<IGetPathService>.BeginOperationDelegate onBeginOpenDelegate;
        
        private System.ServiceModel.ClientBase<IGetPathService>.EndOperationDelegate onEndOpenDelegate;
        
        private System.Threading.SendOrPostCallback onOpenCompletedDelegate;
        
        private System.ServiceModel.ClientBase<IGetPathService>.BeginOperationDelegate onBeginCloseDelegate;
        
        private System.ServiceModel.ClientBase<IGetPathService>.EndOperationDelegate onEndCloseDelegate;
        
        private System.Threading.SendOrPostCallback onCloseCompletedDelegate;
        
        private global::System.EventHandler<GetTextPathCompletedEventArgs> getTextPathCompletedHandler;
        
        private global::System.EventHandler<GetTextPath1CompletedEventArgs> getTextPath1CompletedHandler;
        
        private global::System.EventHandler<IsFontUploadedCompletedEventArgs> isFontUploadedCompletedHandler;

        private global::System.EventHandler<UploadFontCompletedEventArgs> uploadFontCompletedHandler;

        private global::System.EventHandler<global::System.ComponentModel.AsyncCompletedEventArgs> openCompletedHandler;

        private global::System.EventHandler<global::System.ComponentModel.AsyncCompletedEventArgs> closeCompletedHandler;
        
        public GetPathServiceClient() {
        }
        
        public GetPathServiceClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public GetPathServiceClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public GetPathServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public GetPathServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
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
                    throw new System.InvalidOperationException("无法设置 CookieContainer。请确保绑定包含 HttpCookieContainerBindingElement。");
                }
            }
        }
        
        /// <summary>
        /// An event raised when the GetTextPath operation completes
        /// </summary>
        public event global::System.EventHandler<GetTextPathCompletedEventArgs> GetTextPathCompleted {
            add {
                global::System.EventHandler<GetTextPathCompletedEventArgs> handler = this.getTextPathCompletedHandler;
                global::System.EventHandler<GetTextPathCompletedEventArgs> handler2;
                do {
                    handler2 = handler;
                    global::System.EventHandler<GetTextPathCompletedEventArgs> handler3 = ((global::System.EventHandler<GetTextPathCompletedEventArgs>)(global::System.Delegate.Combine(handler2, value)));
                    handler = global::System.Threading.Interlocked.CompareExchange(
                        ref this.getTextPathCompletedHandler, handler3, handler2);
                }
                while ((handler != handler2));
            }
            remove {
                global::System.EventHandler<GetTextPathCompletedEventArgs> handler = this.getTextPathCompletedHandler;
                global::System.EventHandler<GetTextPathCompletedEventArgs> handler2;
                do {
                    handler2 = handler;
                    global::System.EventHandler<GetTextPathCompletedEventArgs> handler3 = ((global::System.EventHandler<GetTextPathCompletedEventArgs>)(global::System.Delegate.Remove(handler2, value)));
                    handler = global::System.Threading.Interlocked.CompareExchange(
                        ref this.getTextPathCompletedHandler, handler3, handler2);
                }
                while ((handler != handler2));
            }
        }
        
        /// <summary>
        /// An event raised when the GetTextPath1 operation completes
        /// </summary>
        public event global::System.EventHandler<GetTextPath1CompletedEventArgs> GetTextPath1Completed {
            add {
                global::System.EventHandler<GetTextPath1CompletedEventArgs> handler = this.getTextPath1CompletedHandler;
                global::System.EventHandler<GetTextPath1CompletedEventArgs> handler2;
                do {
                    handler2 = handler;
                    global::System.EventHandler<GetTextPath1CompletedEventArgs> handler3 = ((global::System.EventHandler<GetTextPath1CompletedEventArgs>)(global::System.Delegate.Combine(handler2, value)));
                    handler = global::System.Threading.Interlocked.CompareExchange(
                        ref this.getTextPath1CompletedHandler, handler3, handler2);
                }
                while ((handler != handler2));
            }
            remove {
                global::System.EventHandler<GetTextPath1CompletedEventArgs> handler = this.getTextPath1CompletedHandler;
                global::System.EventHandler<GetTextPath1CompletedEventArgs> handler2;
                do {
                    handler2 = handler;
                    global::System.EventHandler<GetTextPath1CompletedEventArgs> handler3 = ((global::System.EventHandler<GetTextPath1CompletedEventArgs>)(global::System.Delegate.Remove(handler2, value)));
                    handler = global::System.Threading.Interlocked.CompareExchange(
                        ref this.getTextPath1CompletedHandler, handler3, handler2);
                }
                while ((handler != handler2));
            }
        }
        
        /// <summary>
        /// An event raised when the IsFontUploaded operation completes
        /// </summary>
        public event global::System.EventHandler<IsFontUploadedCompletedEventArgs> IsFontUploadedCompleted {
            add {
                global::System.EventHandler<IsFontUploadedCompletedEventArgs> handler = this.isFontUploadedCompletedHandler;
                global::System.EventHandler<IsFontUploadedCompletedEventArgs> handler2;
                do {
                    handler2 = handler;
                    global::System.EventHandler<IsFontUploadedCompletedEventArgs> handler3 = ((global::System.EventHandler<IsFontUploadedCompletedEventArgs>)(global::System.Delegate.Combine(handler2, value)));
                    handler = global::System.Threading.Interlocked.CompareExchange(
                        ref this.isFontUploadedCompletedHandler, handler3, handler2);
                }
                while ((handler != handler2));
            }
            remove {
                global::System.EventHandler<IsFontUploadedCompletedEventArgs> handler = this.isFontUploadedCompletedHandler;
                global::System.EventHandler<IsFontUploadedCompletedEventArgs> handler2;
                do {
                    handler2 = handler;
                    global::System.EventHandler<IsFontUploadedCompletedEventArgs> handler3 = ((global::System.EventHandler<IsFontUploadedCompletedEventArgs>)(global::System.Delegate.Remove(handler2, value)));
                    handler = global::System.Threading.Interlocked.CompareExchange(
                        ref this.isFontUploadedCompletedHandler, handler3, handler2);
                }
                while ((handler != handler2));
            }
        }
        
        /// <summary>
        /// An event raised when the UploadFont operation completes
        /// </summary>
        public event global::System.EventHandler<UploadFontCompletedEventArgs> UploadFontCompleted {
            add {
                global::System.EventHandler<UploadFontCompletedEventArgs> handler = this.uploadFontCompletedHandler;
                global::System.EventHandler<UploadFontCompletedEventArgs> handler2;
                do {
                    handler2 = handler;
                    global::System.EventHandler<UploadFontCompletedEventArgs> handler3 = ((global::System.EventHandler<UploadFontCompletedEventArgs>)(global::System.Delegate.Combine(handler2, value)));
                    handler = global::System.Threading.Interlocked.CompareExchange(
                        ref this.uploadFontCompletedHandler, handler3, handler2);
                }
                while ((handler != handler2));
            }
            remove {
                global::System.EventHandler<UploadFontCompletedEventArgs> handler = this.uploadFontCompletedHandler;
                global::System.EventHandler<UploadFontCompletedEventArgs> handler2;
                do {
                    handler2 = handler;
                    global::System.EventHandler<UploadFontCompletedEventArgs> handler3 = ((global::System.EventHandler<UploadFontCompletedEventArgs>)(global::System.Delegate.Remove(handler2, value)));
                    handler = global::System.Threading.Interlocked.CompareExchange(
                        ref this.uploadFontCompletedHandler, handler3, handler2);
                }
                while ((handler != handler2));
            }
        }
        
        /// <summary>
        /// An event raised when the Open operation completes
        /// </summary>
        public event global::System.EventHandler<global::System.ComponentModel.AsyncCompletedEventArgs> OpenCompleted {
            add {
                global::System.EventHandler<global::System.ComponentModel.AsyncCompletedEventArgs> handler = this.openCompletedHandler;
                global::System.EventHandler<global::System.ComponentModel.AsyncCompletedEventArgs> handler2;
                do {
                    handler2 = handler;
                    global::System.EventHandler<global::System.ComponentModel.AsyncCompletedEventArgs> handler3 = ((global::System.EventHandler<global::System.ComponentModel.AsyncCompletedEventArgs>)(global::System.Delegate.Combine(handler2, value)));
                    handler = global::System.Threading.Interlocked.CompareExchange(
                        ref this.openCompletedHandler, handler3, handler2);
                }
                while ((handler != handler2));
            }
            remove {
                global::System.EventHandler<global::System.ComponentModel.AsyncCompletedEventArgs> handler = this.openCompletedHandler;
                global::System.EventHandler<global::System.ComponentModel.AsyncCompletedEventArgs> handler2;
                do {
                    handler2 = handler;
                    global::System.EventHandler<global::System.ComponentModel.AsyncCompletedEventArgs> handler3 = ((global::System.EventHandler<global::System.ComponentModel.AsyncCompletedEventArgs>)(global::System.Delegate.Remove(handler2, value)));
                    handler = global::System.Threading.Interlocked.CompareExchange(
                        ref this.openCompletedHandler, handler3, handler2);
                }
                while ((handler != handler2));
            }
        }
        
        /// <summary>
        /// An event raised when the Close operation completes
        /// </summary>
        public event global::System.EventHandler<global::System.ComponentModel.AsyncCompletedEventArgs> CloseCompleted {
            add {
                global::System.EventHandler<global::System.ComponentModel.AsyncCompletedEventArgs> handler = this.closeCompletedHandler;
                global::System.EventHandler<global::System.ComponentModel.AsyncCompletedEventArgs> handler2;
                do {
                    handler2 = handler;
                    global::System.EventHandler<global::System.ComponentModel.AsyncCompletedEventArgs> handler3 = ((global::System.EventHandler<global::System.ComponentModel.AsyncCompletedEventArgs>)(global::System.Delegate.Combine(handler2, value)));
                    handler = global::System.Threading.Interlocked.CompareExchange(
                        ref this.closeCompletedHandler, handler3, handler2);
                }
                while ((handler != handler2));
            }
            remove {
                global::System.EventHandler<global::System.ComponentModel.AsyncCompletedEventArgs> handler = this.closeCompletedHandler;
                global::System.EventHandler<global::System.ComponentModel.AsyncCompletedEventArgs> handler2;
                do {
                    handler2 = handler;
                    global::System.EventHandler<global::System.ComponentModel.AsyncCompletedEventArgs> handler3 = ((global::System.EventHandler<global::System.ComponentModel.AsyncCompletedEventArgs>)(global::System.Delegate.Remove(handler2, value)));
                    handler = global::System.Threading.Interlocked.CompareExchange(
                        ref this.closeCompletedHandler, handler3, handler2);
                }
                while ((handler != handler2));
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult IGetPathService.BeginGetTextPath(string text, string fontFamily, int TextAlign, double lineHeight, double charSpacing, double fontSize, bool isBold, bool isItalic, bool isUnderLine, double baseLineOffset, bool isCustomerFont, double Outline, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetTextPath(text, fontFamily, TextAlign, lineHeight, charSpacing, fontSize, isBold, isItalic, isUnderLine, baseLineOffset, isCustomerFont, Outline, callback, asyncState);
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        string IGetPathService.EndGetTextPath(System.IAsyncResult result) {
            return base.Channel.EndGetTextPath(result);
        }

        private System.IAsyncResult OnBeginGetTextPath(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string text = ((string)(inValues[0]));
            string fontFamily = ((string)(inValues[1]));
            int TextAlign = ((int)(inValues[2]));
            double lineHeight = ((double)(inValues[3]));
            double charSpacing = ((double)(inValues[4]));
            double fontSize = ((double)(inValues[5]));
            bool isBold = ((bool)(inValues[6]));
            bool isItalic = ((bool)(inValues[7]));
            bool isUnderLine = ((bool)(inValues[8]));
            double baseLineOffset = ((double)(inValues[9]));
            bool isCustomerFont = ((bool)(inValues[10]));
            double Outline = ((double)(inValues[11]));
            return ((IGetPathService)(this)).BeginGetTextPath(text, fontFamily, TextAlign, lineHeight, charSpacing, fontSize, isBold, isItalic, isUnderLine, baseLineOffset, isCustomerFont, Outline, callback, asyncState);
        }
        
        private object[] OnEndGetTextPath(System.IAsyncResult result) {
            string retVal = ((IGetPathService)(this)).EndGetTextPath(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGetTextPathCompleted(object state) {
            if ((this.getTextPathCompletedHandler != null)) {
                System.ServiceModel.ClientBase<IGetPathService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IGetPathService>.InvokeAsyncCompletedEventArgs)(state));
                this.getTextPathCompletedHandler(this, new GetTextPathCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// Async operation GetTextPath.
        /// </summary>
        public void GetTextPathAsync(string text, string fontFamily, int TextAlign, double lineHeight, double charSpacing, double fontSize, bool isBold, bool isItalic, bool isUnderLine, double baseLineOffset, bool isCustomerFont, double Outline) {
            this.GetTextPathAsync(text, fontFamily, TextAlign, lineHeight, charSpacing, fontSize, isBold, isItalic, isUnderLine, baseLineOffset, isCustomerFont, Outline, null);
        }
        
        /// <summary>
        /// Async operation GetTextPath.
        /// </summary>
        public void GetTextPathAsync(string text, string fontFamily, int TextAlign, double lineHeight, double charSpacing, double fontSize, bool isBold, bool isItalic, bool isUnderLine, double baseLineOffset, bool isCustomerFont, double Outline, object userState) {
            if ((this.onBeginGetTextPathDelegate == null)) {
                this.onBeginGetTextPathDelegate = new System.ServiceModel.ClientBase<IGetPathService>.BeginOperationDelegate(this.OnBeginGetTextPath);
            }
            if ((this.onEndGetTextPathDelegate == null)) {
                this.onEndGetTextPathDelegate = new System.ServiceModel.ClientBase<IGetPathService>.EndOperationDelegate(this.OnEndGetTextPath);
            }
            if ((this.onGetTextPathCompletedDelegate == null)) {
                this.onGetTextPathCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetTextPathCompleted);
            }
            base.InvokeAsync(this.onBeginGetTextPathDelegate, new object[] {
                        text,
                        fontFamily,
                        TextAlign,
                        lineHeight,
                        charSpacing,
                        fontSize,
                        isBold,
                        isItalic,
                        isUnderLine,
                        baseLineOffset,
                        isCustomerFont,
                        Outline}, this.onEndGetTextPathDelegate, this.onGetTextPathCompletedDelegate, userState);
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult IGetPathService.BeginGetTextPath1(string text, string fontFamily, string fontName, int TextAlign, double lineHeight, double charSpacing, double fontSize, bool isBold, bool isItalic, bool isUnderLine, double baseLineOffset, bool isCustomerFont, double Outline, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetTextPath1(text, fontFamily, fontName, TextAlign, lineHeight, charSpacing, fontSize, isBold, isItalic, isUnderLine, baseLineOffset, isCustomerFont, Outline, callback, asyncState);
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        string IGetPathService.EndGetTextPath1(System.IAsyncResult result) {
            return base.Channel.EndGetTextPath1(result);
        }

        private System.IAsyncResult OnBeginGetTextPath1(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string text = ((string)(inValues[0]));
            string fontFamily = ((string)(inValues[1]));
            string fontName = ((string)(inValues[2]));
            int TextAlign = ((int)(inValues[3]));
            double lineHeight = ((double)(inValues[4]));
            double charSpacing = ((double)(inValues[5]));
            double fontSize = ((double)(inValues[6]));
            bool isBold = ((bool)(inValues[7]));
            bool isItalic = ((bool)(inValues[8]));
            bool isUnderLine = ((bool)(inValues[9]));
            double baseLineOffset = ((double)(inValues[10]));
            bool isCustomerFont = ((bool)(inValues[11]));
            double Outline = ((double)(inValues[12]));
            return ((IGetPathService)(this)).BeginGetTextPath1(text, fontFamily, fontName, TextAlign, lineHeight, charSpacing, fontSize, isBold, isItalic, isUnderLine, baseLineOffset, isCustomerFont, Outline, callback, asyncState);
        }
        
        private object[] OnEndGetTextPath1(System.IAsyncResult result) {
            string retVal = ((IGetPathService)(this)).EndGetTextPath1(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGetTextPath1Completed(object state) {
            if ((this.getTextPath1CompletedHandler != null)) {
                System.ServiceModel.ClientBase<IGetPathService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IGetPathService>.InvokeAsyncCompletedEventArgs)(state));
                this.getTextPath1CompletedHandler(this, new GetTextPath1CompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// Async operation GetTextPath1.
        /// </summary>
        public void GetTextPath1Async(string text, string fontFamily, string fontName, int TextAlign, double lineHeight, double charSpacing, double fontSize, bool isBold, bool isItalic, bool isUnderLine, double baseLineOffset, bool isCustomerFont, double Outline) {
            this.GetTextPath1Async(text, fontFamily, fontName, TextAlign, lineHeight, charSpacing, fontSize, isBold, isItalic, isUnderLine, baseLineOffset, isCustomerFont, Outline, null);
        }
        
        /// <summary>
        /// Async operation GetTextPath1.
        /// </summary>
        public void GetTextPath1Async(string text, string fontFamily, string fontName, int TextAlign, double lineHeight, double charSpacing, double fontSize, bool isBold, bool isItalic, bool isUnderLine, double baseLineOffset, bool isCustomerFont, double Outline, object userState) {
            if ((this.onBeginGetTextPath1Delegate == null)) {
                this.onBeginGetTextPath1Delegate = new System.ServiceModel.ClientBase<IGetPathService>.BeginOperationDelegate(this.OnBeginGetTextPath1);
            }
            if ((this.onEndGetTextPath1Delegate == null)) {
                this.onEndGetTextPath1Delegate = new System.ServiceModel.ClientBase<IGetPathService>.EndOperationDelegate(this.OnEndGetTextPath1);
            }
            if ((this.onGetTextPath1CompletedDelegate == null)) {
                this.onGetTextPath1CompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetTextPath1Completed);
            }
            base.InvokeAsync(this.onBeginGetTextPath1Delegate, new object[] {
                        text,
                        fontFamily,
                        fontName,
                        TextAlign,
                        lineHeight,
                        charSpacing,
                        fontSize,
                        isBold,
                        isItalic,
                        isUnderLine,
                        baseLineOffset,
                        isCustomerFont,
                        Outline}, this.onEndGetTextPath1Delegate, this.onGetTextPath1CompletedDelegate, userState);
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult IGetPathService.BeginIsFontUploaded(string fontfamily, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginIsFontUploaded(fontfamily, callback, asyncState);
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        bool IGetPathService.EndIsFontUploaded(System.IAsyncResult result) {
            return base.Channel.EndIsFontUploaded(result);
        }

        private System.IAsyncResult OnBeginIsFontUploaded(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string fontfamily = ((string)(inValues[0]));
            return ((IGetPathService)(this)).BeginIsFontUploaded(fontfamily, callback, asyncState);
        }

        private object[] OnEndIsFontUploaded(System.IAsyncResult result) {
            bool retVal = ((IGetPathService)(this)).EndIsFontUploaded(result);
            return new object[] {
                    retVal};
        }

        private void OnIsFontUploadedCompleted(object state) {
            if ((this.isFontUploadedCompletedHandler != null)) {
                System.ServiceModel.ClientBase<IGetPathService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IGetPathService>.InvokeAsyncCompletedEventArgs)(state));
                this.isFontUploadedCompletedHandler(this, new IsFontUploadedCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// Async operation IsFontUploaded.
        /// </summary>
        public void IsFontUploadedAsync(string fontfamily) {
            this.IsFontUploadedAsync(fontfamily, null);
        }

        /// <summary>
        /// Async operation IsFontUploaded.
        /// </summary>
        public void IsFontUploadedAsync(string fontfamily, object userState) {
            if ((this.onBeginIsFontUploadedDelegate == null)) {
                this.onBeginIsFontUploadedDelegate = new System.ServiceModel.ClientBase<IGetPathService>.BeginOperationDelegate(this.OnBeginIsFontUploaded);
            }
            if ((this.onEndIsFontUploadedDelegate == null)) {
                this.onEndIsFontUploadedDelegate = new System.ServiceModel.ClientBase<IGetPathService>.EndOperationDelegate(this.OnEndIsFontUploaded);
            }
            if ((this.onIsFontUploadedCompletedDelegate == null)) {
                this.onIsFontUploadedCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnIsFontUploadedCompleted);
            }
            base.InvokeAsync(this.onBeginIsFontUploadedDelegate, new object[] {
                        fontfamily}, this.onEndIsFontUploadedDelegate, this.onIsFontUploadedCompletedDelegate, userState);
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult IGetPathService.BeginUploadFont(byte[] fs, string fontfamily, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginUploadFont(fs, fontfamily, callback, asyncState);
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        bool IGetPathService.EndUploadFont(System.IAsyncResult result) {
            return base.Channel.EndUploadFont(result);
        }

        private System.IAsyncResult OnBeginUploadFont(object[] inValues, System.AsyncCallback callback, object asyncState) {
            byte[] fs = ((byte[])(inValues[0]));
            string fontfamily = ((string)(inValues[1]));
            return ((IGetPathService)(this)).BeginUploadFont(fs, fontfamily, callback, asyncState);
        }

        private object[] OnEndUploadFont(System.IAsyncResult result) {
            bool retVal = ((IGetPathService)(this)).EndUploadFont(result);
            return new object[] {
                    retVal};
        }

        private void OnUploadFontCompleted(object state) {
            if ((this.uploadFontCompletedHandler != null)) {
                System.ServiceModel.ClientBase<IGetPathService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IGetPathService>.InvokeAsyncCompletedEventArgs)(state));
                this.uploadFontCompletedHandler(this, new UploadFontCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// Async operation UploadFont.
        /// </summary>
        public void UploadFontAsync(byte[] fs, string fontfamily) {
            this.UploadFontAsync(fs, fontfamily, null);
        }

        /// <summary>
        /// Async operation UploadFont.
        /// </summary>
        public void UploadFontAsync(byte[] fs, string fontfamily, object userState) {
            if ((this.onBeginUploadFontDelegate == null)) {
                this.onBeginUploadFontDelegate = new System.ServiceModel.ClientBase<IGetPathService>.BeginOperationDelegate(this.OnBeginUploadFont);
            }
            if ((this.onEndUploadFontDelegate == null)) {
                this.onEndUploadFontDelegate = new System.ServiceModel.ClientBase<IGetPathService>.EndOperationDelegate(this.OnEndUploadFont);
            }
            if ((this.onUploadFontCompletedDelegate == null)) {
                this.onUploadFontCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnUploadFontCompleted);
            }
            base.InvokeAsync(this.onBeginUploadFontDelegate, new object[] {
                        fs,
                        fontfamily}, this.onEndUploadFontDelegate, this.onUploadFontCompletedDelegate, userState);
        }
        
        private System.IAsyncResult OnBeginOpen(object[] inValues, System.AsyncCallback callback, object asyncState) {
            return ((System.ServiceModel.ICommunicationObject)(this)).BeginOpen(callback, asyncState);
        }

        private object[] OnEndOpen(System.IAsyncResult result) {
            ((System.ServiceModel.ICommunicationObject)(this)).EndOpen(result);
            return null;
        }

        private void OnOpenCompleted(object state) {
            if ((this.openCompletedHandler != null)) {
                System.ServiceModel.ClientBase<IGetPathService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IGetPathService>.InvokeAsyncCompletedEventArgs)(state));
                this.openCompletedHandler(this, new global::System.ComponentModel.AsyncCompletedEventArgs(e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// Async operation Open.
        /// </summary>
        public void OpenAsync() {
            this.OpenAsync(null);
        }
        
        /// <summary>
        /// Async operation Open.
        /// </summary>
        public void OpenAsync(object userState) {
            if ((this.onBeginOpenDelegate == null)) {
                this.onBeginOpenDelegate = new System.ServiceModel.ClientBase<IGetPathService>.BeginOperationDelegate(this.OnBeginOpen);
            }
            if ((this.onEndOpenDelegate == null)) {
                this.onEndOpenDelegate = new System.ServiceModel.ClientBase<IGetPathService>.EndOperationDelegate(this.OnEndOpen);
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
            if ((this.closeCompletedHandler != null)) {
                System.ServiceModel.ClientBase<IGetPathService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IGetPathService>.InvokeAsyncCompletedEventArgs)(state));
                this.closeCompletedHandler(this, new global::System.ComponentModel.AsyncCompletedEventArgs(e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// Async operation Close.
        /// </summary>
        public void CloseAsync() {
            this.CloseAsync(null);
        }
        
        /// <summary>
        /// Async operation Close.
        /// </summary>
        public void CloseAsync(object userState) {
            if ((this.onBeginCloseDelegate == null)) {
                this.onBeginCloseDelegate = new System.ServiceModel.ClientBase<IGetPathService>.BeginOperationDelegate(this.OnBeginClose);
            }
            if ((this.onEndCloseDelegate == null)) {
                this.onEndCloseDelegate = new System.ServiceModel.ClientBase<IGetPathService>.EndOperationDelegate(this.OnEndClose);
            }
            if ((this.onCloseCompletedDelegate == null)) {
                this.onCloseCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnCloseCompleted);
            }
            base.InvokeAsync(this.onBeginCloseDelegate, null, this.onEndCloseDelegate, this.onCloseCompletedDelegate, userState);
        }
        
        protected override IGetPathService CreateChannel() {
            return new GetPathServiceClientChannel(this);
        }
        
        private class GetPathServiceClientChannel : System.ServiceModel.ClientBase<IGetPathService>.ChannelBase<IGetPathService>, IGetPathService {
            
            public GetPathServiceClientChannel(System.ServiceModel.ClientBase<IGetPathService> client) : 
                    base(client) {
            }
            
            public System.IAsyncResult BeginGetTextPath(string text, string fontFamily, int TextAlign, double lineHeight, double charSpacing, double fontSize, bool isBold, bool isItalic, bool isUnderLine, double baseLineOffset, bool isCustomerFont, double Outline, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[12];
                _args[0] = text;
                _args[1] = fontFamily;
                _args[2] = TextAlign;
                _args[3] = lineHeight;
                _args[4] = charSpacing;
                _args[5] = fontSize;
                _args[6] = isBold;
                _args[7] = isItalic;
                _args[8] = isUnderLine;
                _args[9] = baseLineOffset;
                _args[10] = isCustomerFont;
                _args[11] = Outline;
                System.IAsyncResult _result = base.BeginInvoke("GetTextPath", _args, callback, asyncState);
                return _result;
            }
            
            public string EndGetTextPath(System.IAsyncResult result) {
                object[] _args = new object[0];
                string _result = ((string)(base.EndInvoke("GetTextPath", _args, result)));
                return _result;
            }
            
            public System.IAsyncResult BeginGetTextPath1(string text, string fontFamily, string fontName, int TextAlign, double lineHeight, double charSpacing, double fontSize, bool isBold, bool isItalic, bool isUnderLine, double baseLineOffset, bool isCustomerFont, double Outline, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[13];
                _args[0] = text;
                _args[1] = fontFamily;
                _args[2] = fontName;
                _args[3] = TextAlign;
                _args[4] = lineHeight;
                _args[5] = charSpacing;
                _args[6] = fontSize;
                _args[7] = isBold;
                _args[8] = isItalic;
                _args[9] = isUnderLine;
                _args[10] = baseLineOffset;
                _args[11] = isCustomerFont;
                _args[12] = Outline;
                System.IAsyncResult _result = base.BeginInvoke("GetTextPath1", _args, callback, asyncState);
                return _result;
            }
            
            public string EndGetTextPath1(System.IAsyncResult result) {
                object[] _args = new object[0];
                string _result = ((string)(base.EndInvoke("GetTextPath1", _args, result)));
                return _result;
            }
            
            public System.IAsyncResult BeginIsFontUploaded(string fontfamily, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[1];
                _args[0] = fontfamily;
                System.IAsyncResult _result = base.BeginInvoke("IsFontUploaded", _args, callback, asyncState);
                return _result;
            }
            
            public bool EndIsFontUploaded(System.IAsyncResult result) {
                object[] _args = new object[0];
                bool _result = ((bool)(base.EndInvoke("IsFontUploaded", _args, result)));
                return _result;
            }
            
            public System.IAsyncResult BeginUploadFont(byte[] fs, string fontfamily, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[2];
                _args[0] = fs;
                _args[1] = fontfamily;
                System.IAsyncResult _result = base.BeginInvoke("UploadFont", _args, callback, asyncState);
                return _result;
            }
            
            public bool EndUploadFont(System.IAsyncResult result) {
                object[] _args = new object[0];
                bool _result = ((bool)(base.EndInvoke("UploadFont", _args, result)));
                return _result;
            }
        }
    }
}
