/*
 * Client-side proxy and message types for a font service: a font payload, mappings keyed by
 * PostScript name, ink images and query logs. ServerFontServiceClient builds on the WCF
 * ClientBase. It implements every service operation as a Begin/End pair forwarded to the
 * underlying channel. Each Async method calls Begin, then calls End inside the completion callback
 * and hands the caller-supplied Action either the result or the caught exception. The Begin/End
 * pairs are explicit interface implementations, so outside code reaches them only through
 * IServerFontService and normally uses the Async methods. The data classes are plain property bags
 * with no validation, so values pass through exactly as set or received.
 */
namespace ValriLia.ServerFontServiceReference {
    
    
    /// <summary>
    /// Payload returned by DownloadFontByPostScript. The contract Name and Namespace must match
    /// what the service emits, or the DataContractSerializer will not map the incoming element onto
    /// this class.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Name="ServerFontData", Namespace="http://schemas.datacontract.org/2004/07/ValriLia.ServerFontServiceReference")]
    public class ServerFontData : object {
        
        private ValriLia.FontClass FontField;
        
        /// <summary>
        /// The getter returns this same array reference rather than a copy, so a caller that edits
        /// the bytes changes them for every other holder of this instance.
        /// </summary>
        private byte[] FontDataField;
        
        /// <summary>
        /// Nothing in this class ties this flag to Font or FontData, so any combination of a flag
        /// value and null or non-null payload can arrive.
        /// </summary>
        private bool FoundField;
        
        /// <summary>
        /// With no Name given, the wire member name is the property name, so renaming the property
        /// breaks the match with the service. A message that omits the member leaves the field at
        /// its default, null.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public ValriLia.FontClass Font {
            get {
                return this.FontField;
            }
            set {
                this.FontField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public byte[] FontData {
            get {
                return this.FontDataField;
            }
            set {
                this.FontDataField = value;
            }
        }
        
        /// <summary>
        /// Defaults to false if the member is missing from the message, because the attribute does
        /// not set IsRequired.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool Found {
            get {
                return this.FoundField;
            }
            set {
                this.FoundField = value;
            }
        }
    }
    
    /// <summary>
    /// One mapping row, sent by UpsertFontMappings and returned by QueryFontMappings and
    /// GetAllFontMappings. It carries no image bytes of its own; those travel separately in
    /// FontMappingImage.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Name="FontMapping", Namespace="http://schemas.datacontract.org/2004/07/ValriLia.ServerFontServiceReference")]
    public class FontMapping : object {
        
        /// <summary>
        /// Key the other members belong to. It is a plain string with no case or whitespace
        /// normalisation done here.
        /// </summary>
        private string PostScriptField;
        
        /// <summary>
        /// An identifier kept as a string, so no format is checked on the client.
        /// </summary>
        private string MappedFontIdField;
        
        private bool IsSubstituteField;
        
        /// <summary>
        /// Only a flag. Any image data is exchanged through FontMappingImage, ReplaceInkImage and
        /// DeleteInkImage.
        /// </summary>
        private bool HasImageField;

        private string InkTextField;

        /// <summary>
        /// Signed int with no range check, so a negative value from the message is kept as
        /// received.
        /// </summary>
        private int MissCountField;

        /// <summary>
        /// The PostScript string goes out unchanged; an empty or null value is sent as is.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string PostScript {
            get {
                return this.PostScriptField;
            }
            set {
                this.PostScriptField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string MappedFontId {
            get {
                return this.MappedFontIdField;
            }
            set {
                this.MappedFontIdField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsSubstitute {
            get {
                return this.IsSubstituteField;
            }
            set {
                this.IsSubstituteField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool HasImage {
            get {
                return this.HasImageField;
            }
            set {
                this.HasImageField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string InkText {
            get {
                return this.InkTextField;
            }
            set {
                this.InkTextField = value;
            }
        }

        /// <summary>
        /// Settable by the client, so an upsert can send any value here; the class neither
        /// increments nor resets it.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int MissCount {
            get {
                return this.MissCountField;
            }
            set {
                this.MissCountField = value;
            }
        }
    }
    
    /// <summary>
    /// Image bytes paired with a PostScript name, passed in the images list of QueryFontMappings
    /// alongside the plain name list.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Name="FontMappingImage", Namespace="http://schemas.datacontract.org/2004/07/ValriLia.ServerFontServiceReference")]
    public class FontMappingImage : object {
        
        private string PostScriptField;
        
        /// <summary>
        /// Stored as the raw byte array handed in; no size limit or image format is checked here.
        /// </summary>
        private byte[] ImageDataField;
        
        /// <summary>
        /// Free text sent next to the image. Nothing here requires it to be set when ImageData is.
        /// </summary>
        private string TextField;

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string PostScript {
            get {
                return this.PostScriptField;
            }
            set {
                this.PostScriptField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public byte[] ImageData {
            get {
                return this.ImageDataField;
            }
            set {
                this.ImageDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Text {
            get {
                return this.TextField;
            }
            set {
                this.TextField = value;
            }
        }
    }
    
    /// <summary>
    /// One entry inside FontMappingQueryLog.Items; it repeats the key fields of FontMapping and
    /// adds an image reference.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Name="FontMappingQueryItem", Namespace="http://schemas.datacontract.org/2004/07/ValriLia.ServerFontServiceReference")]
    public class FontMappingQueryItem : object {
        
        private string PostScriptField;
        
        private string MappedFontIdField;
        
        private bool IsSubstituteField;
        
        /// <summary>
        /// Held as a string rather than System.Guid, so no parsing or format check takes place on
        /// the client.
        /// </summary>
        private string InkImageGuidField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string PostScript {
            get {
                return this.PostScriptField;
            }
            set {
                this.PostScriptField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string MappedFontId {
            get {
                return this.MappedFontIdField;
            }
            set {
                this.MappedFontIdField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsSubstitute {
            get {
                return this.IsSubstituteField;
            }
            set {
                this.IsSubstituteField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string InkImageGuid {
            get {
                return this.InkImageGuidField;
            }
            set {
                this.InkImageGuidField = value;
            }
        }
    }
    
    /// <summary>
    /// One record returned by GetFontMappingQueryLogs, with counters plus the per-item detail in
    /// Items.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Name="FontMappingQueryLog", Namespace="http://schemas.datacontract.org/2004/07/ValriLia.ServerFontServiceReference")]
    public class FontMappingQueryLog : object {
        
        /// <summary>
        /// A DateTime value type, so a message without this member leaves it at DateTime.MinValue,
        /// not null.
        /// </summary>
        private System.DateTime QueryAtField;
        
        /// <summary>
        /// An unparsed string; no address validation is done here.
        /// </summary>
        private string CallerIpField;
        
        /// <summary>
        /// The four counters are independent ints. Nothing in this class keeps, say, HitCount plus
        /// MissCount equal to QueryCount, so treat them as separate values from the message.
        /// </summary>
        private int QueryCountField;
        
        private int HitCountField;
        
        private int MissCountField;
        
        private int ImageCountField;
        
        /// <summary>
        /// A single string rather than a list, so any splitting into separate names is up to the
        /// consumer.
        /// </summary>
        private string FontNamesField;
        
        /// <summary>
        /// Can be null when the message omits the member, and is a distinct reference from anything
        /// in FontNames; check for null before iterating.
        /// </summary>
        private System.Collections.Generic.List<ValriLia.ServerFontServiceReference.FontMappingQueryItem> ItemsField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.DateTime QueryAt {
            get {
                return this.QueryAtField;
            }
            set {
                this.QueryAtField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string CallerIp {
            get {
                return this.CallerIpField;
            }
            set {
                this.CallerIpField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int QueryCount {
            get {
                return this.QueryCountField;
            }
            set {
                this.QueryCountField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int HitCount {
            get {
                return this.HitCountField;
            }
            set {
                this.HitCountField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int MissCount {
            get {
                return this.MissCountField;
            }
            set {
                this.MissCountField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int ImageCount {
            get {
                return this.ImageCountField;
            }
            set {
                this.ImageCountField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string FontNames {
            get {
                return this.FontNamesField;
            }
            set {
                this.FontNamesField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Collections.Generic.List<ValriLia.ServerFontServiceReference.FontMappingQueryItem> Items {
            get {
                return this.ItemsField;
            }
            set {
                this.ItemsField = value;
            }
        }
    }
    
    /// <summary>
    /// Proxy whose explicit Begin/End members satisfy IServerFontService, while the public surface
    /// is the callback-style Async methods further down.
    /// </summary>
    public class ServerFontServiceClient : System.ServiceModel.ClientBase<ValriLia.ServerFontServiceReference.IServerFontService>, ValriLia.ServerFontServiceReference.IServerFontService {
        
        /// <summary>
        /// Relies on ClientBase's parameterless constructor, which loads the default endpoint for
        /// this contract from the application configuration; with no such entry, construction
        /// fails.
        /// </summary>
        public ServerFontServiceClient() {
        }
        
        /// <summary>
        /// Takes binding and address directly, so no configuration entry is needed; both go to
        /// ClientBase unchanged.
        /// </summary>
        public ServerFontServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        /// <summary>
        /// Each Begin/End pair below is a one-line pass-through to base.Channel. An End call must
        /// receive the IAsyncResult produced by its matching Begin, and any fault from the service
        /// surfaces as an exception thrown from End.
        /// </summary>
        System.IAsyncResult ValriLia.ServerFontServiceReference.IServerFontService.BeginGetServerFonts(System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetServerFonts(callback, asyncState);
        }
        
        System.Collections.Generic.List<ValriLia.FontClass> ValriLia.ServerFontServiceReference.IServerFontService.EndGetServerFonts(System.IAsyncResult result) {
            return base.Channel.EndGetServerFonts(result);
        }
        
        /// <summary>
        /// The PostScript name is forwarded unchanged; any lookup or case handling is left to the
        /// service.
        /// </summary>
        System.IAsyncResult ValriLia.ServerFontServiceReference.IServerFontService.BeginDownloadFontByPostScript(string postscript, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginDownloadFontByPostScript(postscript, callback, asyncState);
        }
        
        ValriLia.ServerFontServiceReference.ServerFontData ValriLia.ServerFontServiceReference.IServerFontService.EndDownloadFontByPostScript(System.IAsyncResult result) {
            return base.Channel.EndDownloadFontByPostScript(result);
        }
        
        /// <summary>
        /// Both byte arrays are sent as given; no size or content check happens on the client
        /// before the call.
        /// </summary>
        System.IAsyncResult ValriLia.ServerFontServiceReference.IServerFontService.BeginUploadCustomerFont(ValriLia.FontClass font, byte[] ttfData, byte[] previewPng, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginUploadCustomerFont(font, ttfData, previewPng, callback, asyncState);
        }
        
        bool ValriLia.ServerFontServiceReference.IServerFontService.EndUploadCustomerFont(System.IAsyncResult result) {
            return base.Channel.EndUploadCustomerFont(result);
        }
        
        /// <summary>
        /// Sends the name list and the image list together in one call; the two lists are separate
        /// arguments with no pairing enforced here.
        /// </summary>
        System.IAsyncResult ValriLia.ServerFontServiceReference.IServerFontService.BeginQueryFontMappings(System.Collections.Generic.List<string> postScripts, System.Collections.Generic.List<ValriLia.ServerFontServiceReference.FontMappingImage> images, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginQueryFontMappings(postScripts, images, callback, asyncState);
        }
        
        System.Collections.Generic.List<ValriLia.ServerFontServiceReference.FontMapping> ValriLia.ServerFontServiceReference.IServerFontService.EndQueryFontMappings(System.IAsyncResult result) {
            return base.Channel.EndQueryFontMappings(result);
        }
        
        System.IAsyncResult ValriLia.ServerFontServiceReference.IServerFontService.BeginGetAllFontMappings(System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetAllFontMappings(callback, asyncState);
        }
        
        System.Collections.Generic.List<ValriLia.ServerFontServiceReference.FontMapping> ValriLia.ServerFontServiceReference.IServerFontService.EndGetAllFontMappings(System.IAsyncResult result) {
            return base.Channel.EndGetAllFontMappings(result);
        }
        
        /// <summary>
        /// The string returned by the matching End is passed through untouched; this class gives it
        /// no meaning.
        /// </summary>
        System.IAsyncResult ValriLia.ServerFontServiceReference.IServerFontService.BeginUpsertFontMappings(System.Collections.Generic.List<ValriLia.ServerFontServiceReference.FontMapping> mappings, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginUpsertFontMappings(mappings, callback, asyncState);
        }
        
        string ValriLia.ServerFontServiceReference.IServerFontService.EndUpsertFontMappings(System.IAsyncResult result) {
            return base.Channel.EndUpsertFontMappings(result);
        }
        
        System.IAsyncResult ValriLia.ServerFontServiceReference.IServerFontService.BeginDeleteInkImage(string postScript, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginDeleteInkImage(postScript, callback, asyncState);
        }
        
        string ValriLia.ServerFontServiceReference.IServerFontService.EndDeleteInkImage(System.IAsyncResult result) {
            return base.Channel.EndDeleteInkImage(result);
        }
        
        System.IAsyncResult ValriLia.ServerFontServiceReference.IServerFontService.BeginReplaceInkImage(string postScript, byte[] imageData, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginReplaceInkImage(postScript, imageData, callback, asyncState);
        }
        
        string ValriLia.ServerFontServiceReference.IServerFontService.EndReplaceInkImage(System.IAsyncResult result) {
            return base.Channel.EndReplaceInkImage(result);
        }
        
        /// <summary>
        /// Only the URL string is sent, not image bytes.
        /// </summary>
        System.IAsyncResult ValriLia.ServerFontServiceReference.IServerFontService.BeginOcrInkImage(string imageUrl, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginOcrInkImage(imageUrl, callback, asyncState);
        }
        
        string ValriLia.ServerFontServiceReference.IServerFontService.EndOcrInkImage(System.IAsyncResult result) {
            return base.Channel.EndOcrInkImage(result);
        }
        
        /// <summary>
        /// topN is forwarded as is; zero or negative values are not rejected on the client.
        /// </summary>
        System.IAsyncResult ValriLia.ServerFontServiceReference.IServerFontService.BeginGetFontMappingQueryLogs(int topN, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetFontMappingQueryLogs(topN, callback, asyncState);
        }
        
        System.Collections.Generic.List<ValriLia.ServerFontServiceReference.FontMappingQueryLog> ValriLia.ServerFontServiceReference.IServerFontService.EndGetFontMappingQueryLogs(System.IAsyncResult result) {
            return base.Channel.EndGetFontMappingQueryLogs(result);
        }
        
        /// <summary>
        /// Turns the Begin/End pair into one callback. The lambda runs when the operation
        /// completes, calls End, and reports exactly one outcome: either the result with a null
        /// exception, or a default result with the exception. The asyncState argument is null
        /// because the lambda already captures everything it needs.
        /// </summary>
        public void GetServerFontsAsync(System.Action<System.Collections.Generic.List<ValriLia.FontClass>, System.Exception> completed) {
            // The outer try catches failures thrown synchronously by Begin, for example a channel
            // that cannot open, and reports them through the same callback.
            try {
                ((ValriLia.ServerFontServiceReference.IServerFontService)(this)).BeginGetServerFonts(new System.AsyncCallback((System.IAsyncResult ar) => {
                    // Starts null so that a successful End reports success; only the catch below
                    // sets it.
                    System.Exception error__ = null;
                    // Stays null if End throws, so callers must check the exception before using
                    // the list.
                    System.Collections.Generic.List<ValriLia.FontClass> result__ = default(System.Collections.Generic.List<ValriLia.FontClass>);
                    try {
                        // Calling End collects the reply. This is also where a service fault or
                        // communication error is thrown, so it must sit inside this try.
                        result__ = ((ValriLia.ServerFontServiceReference.IServerFontService)(this)).EndGetServerFonts(ar);
                    }
                    catch (System.Exception e) {
                        // The exception is kept rather than rethrown. An exception escaping an
                        // async callback would not reach the caller who started the call.
                        error__ = e;
                    }
                    // A null callback is allowed: the call still runs, but its outcome, including
                    // any error, is dropped.
                    if (completed != null) {
                        completed(result__, error__);
                    }
                }), null);
            }
            catch (System.Exception e) {
                // Begin failed before any callback was queued, so this is the only report the
                // caller receives for this call.
                if (completed != null) {
                    completed(default(System.Collections.Generic.List<ValriLia.FontClass>), e);
                }
            }
        }
        
        /// <summary>
        /// Same shape as GetServerFontsAsync. On failure the ServerFontData argument is null; on
        /// success it is whatever the service returned, and its Found flag still needs checking
        /// separately.
        /// </summary>
        public void DownloadFontByPostScriptAsync(string postscript, System.Action<ValriLia.ServerFontServiceReference.ServerFontData, System.Exception> completed) {
            try {
                ((ValriLia.ServerFontServiceReference.IServerFontService)(this)).BeginDownloadFontByPostScript(postscript, new System.AsyncCallback((System.IAsyncResult ar) => {
                    System.Exception error__ = null;
                    // Null on failure, because the default of a reference type is null.
                    ValriLia.ServerFontServiceReference.ServerFontData result__ = default(ValriLia.ServerFontServiceReference.ServerFontData);
                    try {
                        result__ = ((ValriLia.ServerFontServiceReference.IServerFontService)(this)).EndDownloadFontByPostScript(ar);
                    }
                    catch (System.Exception e) {
                        error__ = e;
                    }
                    if (completed != null) {
                        completed(result__, error__);
                    }
                }), null);
            }
            catch (System.Exception e) {
                if (completed != null) {
                    completed(default(ValriLia.ServerFontServiceReference.ServerFontData), e);
                }
            }
        }
        
        /// <summary>
        /// On failure the bool argument is default(bool), which is false. A false with a null
        /// exception is a reply from the service; a false with an exception is a failed call.
        /// </summary>
        public void UploadCustomerFontAsync(ValriLia.FontClass font, byte[] ttfData, byte[] previewPng, System.Action<bool, System.Exception> completed) {
            try {
                ((ValriLia.ServerFontServiceReference.IServerFontService)(this)).BeginUploadCustomerFont(font, ttfData, previewPng, new System.AsyncCallback((System.IAsyncResult ar) => {
                    System.Exception error__ = null;
                    // Starts at false, so an End that throws leaves false paired with the caught
                    // exception.
                    bool result__ = default(bool);
                    try {
                        result__ = ((ValriLia.ServerFontServiceReference.IServerFontService)(this)).EndUploadCustomerFont(ar);
                    }
                    catch (System.Exception e) {
                        error__ = e;
                    }
                    if (completed != null) {
                        completed(result__, error__);
                    }
                }), null);
            }
            catch (System.Exception e) {
                if (completed != null) {
                    // Same false-plus-exception shape as the failure path inside the callback.
                    completed(default(bool), e);
                }
            }
        }
        
        /// <summary>
        /// Both lists are forwarded unchanged. A successful reply can still carry a null or empty
        /// list, depending on what the service sends.
        /// </summary>
        public void QueryFontMappingsAsync(System.Collections.Generic.List<string> postScripts, System.Collections.Generic.List<ValriLia.ServerFontServiceReference.FontMappingImage> images, System.Action<System.Collections.Generic.List<ValriLia.ServerFontServiceReference.FontMapping>, System.Exception> completed) {
            try {
                ((ValriLia.ServerFontServiceReference.IServerFontService)(this)).BeginQueryFontMappings(postScripts, images, new System.AsyncCallback((System.IAsyncResult ar) => {
                    System.Exception error__ = null;
                    System.Collections.Generic.List<ValriLia.ServerFontServiceReference.FontMapping> result__ = default(System.Collections.Generic.List<ValriLia.ServerFontServiceReference.FontMapping>);
                    try {
                        result__ = ((ValriLia.ServerFontServiceReference.IServerFontService)(this)).EndQueryFontMappings(ar);
                    }
                    catch (System.Exception e) {
                        error__ = e;
                    }
                    if (completed != null) {
                        completed(result__, error__);
                    }
                }), null);
            }
            catch (System.Exception e) {
                if (completed != null) {
                    completed(default(System.Collections.Generic.List<ValriLia.ServerFontServiceReference.FontMapping>), e);
                }
            }
        }
        
        /// <summary>
        /// Takes no arguments beyond the callback. The list passed to the callback is null when the
        /// exception argument is non-null.
        /// </summary>
        public void GetAllFontMappingsAsync(System.Action<System.Collections.Generic.List<ValriLia.ServerFontServiceReference.FontMapping>, System.Exception> completed) {
            try {
                ((ValriLia.ServerFontServiceReference.IServerFontService)(this)).BeginGetAllFontMappings(new System.AsyncCallback((System.IAsyncResult ar) => {
                    System.Exception error__ = null;
                    System.Collections.Generic.List<ValriLia.ServerFontServiceReference.FontMapping> result__ = default(System.Collections.Generic.List<ValriLia.ServerFontServiceReference.FontMapping>);
                    try {
                        result__ = ((ValriLia.ServerFontServiceReference.IServerFontService)(this)).EndGetAllFontMappings(ar);
                    }
                    catch (System.Exception e) {
                        error__ = e;
                    }
                    if (completed != null) {
                        completed(result__, error__);
                    }
                }), null);
            }
            catch (System.Exception e) {
                if (completed != null) {
                    completed(default(System.Collections.Generic.List<ValriLia.ServerFontServiceReference.FontMapping>), e);
                }
            }
        }
        
        /// <summary>
        /// The string result is null on failure; on success it is the service's reply, passed
        /// through without interpretation.
        /// </summary>
        public void UpsertFontMappingsAsync(System.Collections.Generic.List<ValriLia.ServerFontServiceReference.FontMapping> mappings, System.Action<string, System.Exception> completed) {
            try {
                ((ValriLia.ServerFontServiceReference.IServerFontService)(this)).BeginUpsertFontMappings(mappings, new System.AsyncCallback((System.IAsyncResult ar) => {
                    System.Exception error__ = null;
                    string result__ = default(string);
                    try {
                        result__ = ((ValriLia.ServerFontServiceReference.IServerFontService)(this)).EndUpsertFontMappings(ar);
                    }
                    catch (System.Exception e) {
                        error__ = e;
                    }
                    if (completed != null) {
                        completed(result__, error__);
                    }
                }), null);
            }
            catch (System.Exception e) {
                if (completed != null) {
                    completed(default(string), e);
                }
            }
        }
        
        /// <summary>
        /// The PostScript name is forwarded unchanged. As with the other string-returning
        /// operations, the exception argument is the way to tell failure from a null reply.
        /// </summary>
        public void DeleteInkImageAsync(string postScript, System.Action<string, System.Exception> completed) {
            try {
                ((ValriLia.ServerFontServiceReference.IServerFontService)(this)).BeginDeleteInkImage(postScript, new System.AsyncCallback((System.IAsyncResult ar) => {
                    System.Exception error__ = null;
                    string result__ = default(string);
                    try {
                        result__ = ((ValriLia.ServerFontServiceReference.IServerFontService)(this)).EndDeleteInkImage(ar);
                    }
                    catch (System.Exception e) {
                        error__ = e;
                    }
                    if (completed != null) {
                        completed(result__, error__);
                    }
                }), null);
            }
            catch (System.Exception e) {
                if (completed != null) {
                    completed(default(string), e);
                }
            }
        }
        
        /// <summary>
        /// Sends the image bytes in the request message. A large array makes the whole message
        /// large, and no size check is made here.
        /// </summary>
        public void ReplaceInkImageAsync(string postScript, byte[] imageData, System.Action<string, System.Exception> completed) {
            try {
                ((ValriLia.ServerFontServiceReference.IServerFontService)(this)).BeginReplaceInkImage(postScript, imageData, new System.AsyncCallback((System.IAsyncResult ar) => {
                    System.Exception error__ = null;
                    string result__ = default(string);
                    try {
                        result__ = ((ValriLia.ServerFontServiceReference.IServerFontService)(this)).EndReplaceInkImage(ar);
                    }
                    catch (System.Exception e) {
                        error__ = e;
                    }
                    if (completed != null) {
                        completed(result__, error__);
                    }
                }), null);
            }
            catch (System.Exception e) {
                if (completed != null) {
                    completed(default(string), e);
                }
            }
        }
        
        /// <summary>
        /// Only the URL goes over the wire, and the reply string comes back unchanged. A null
        /// result with a null exception means the service itself replied with null.
        /// </summary>
        public void OcrInkImageAsync(string imageUrl, System.Action<string, System.Exception> completed) {
            try {
                ((ValriLia.ServerFontServiceReference.IServerFontService)(this)).BeginOcrInkImage(imageUrl, new System.AsyncCallback((System.IAsyncResult ar) => {
                    System.Exception error__ = null;
                    string result__ = default(string);
                    try {
                        result__ = ((ValriLia.ServerFontServiceReference.IServerFontService)(this)).EndOcrInkImage(ar);
                    }
                    catch (System.Exception e) {
                        error__ = e;
                    }
                    if (completed != null) {
                        completed(result__, error__);
                    }
                }), null);
            }
            catch (System.Exception e) {
                if (completed != null) {
                    completed(default(string), e);
                }
            }
        }
        
        /// <summary>
        /// Same shape again: topN is passed straight to Begin, and the list of logs, or null with
        /// an exception, reaches the callback once the call completes.
        /// </summary>
        public void GetFontMappingQueryLogsAsync(int topN, System.Action<System.Collections.Generic.List<ValriLia.ServerFontServiceReference.FontMappingQueryLog>, System.Exception> completed) {
            try {
                ((ValriLia.ServerFontServiceReference.IServerFontService)(this)).BeginGetFontMappingQueryLogs(topN, new System.AsyncCallback((System.IAsyncResult ar) => {
                    // Reset for each completion, since every invocation of the lambda creates its
                    // own locals.
                    System.Exception error__ = null;
                    System.Collections.Generic.List<ValriLia.ServerFontServiceReference.FontMappingQueryLog> result__ = default(System.Collections.Generic.List<ValriLia.ServerFontServiceReference.FontMappingQueryLog>);
                    try {
                        // The logs list, and the Items inside each log, come straight from
                        // deserialization; no copying or filtering happens here.
                        result__ = ((ValriLia.ServerFontServiceReference.IServerFontService)(this)).EndGetFontMappingQueryLogs(ar);
                    }
                    catch (System.Exception e) {
                        error__ = e;
                    }
                    if (completed != null) {
                        completed(result__, error__);
                    }
                }), null);
            }
            catch (System.Exception e) {
                if (completed != null) {
                    // Reports Begin's synchronous failure with a null list, matching the failure
                    // path of every other Async method in this class.
                    completed(default(System.Collections.Generic.List<ValriLia.ServerFontServiceReference.FontMappingQueryLog>), e);
                }
            }
        }
    }
}
