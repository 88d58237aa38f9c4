namespace Quarafen.ImageEditor.Config
{
    /// <summary>
    /// app 配置信息
    /// </summary>
    public class ImageEditorConfig
    {
        /// <summary>
        /// 服务地址
        /// </summary>
        public static string Server_Url = "http://api.example";

        /// <summary>
        /// 报表服务地址 (ImageWcfFactory)
        /// </summary>
        public static string Report_Url = "http://www.report-host.example";

        /// <summary>
        /// 上传服务地址 (ImageWcfFactory)
        /// </summary>
        public static string Upload_Url = "http://export.upload-host.example";

        /// <summary>
        /// Folder path ends in a separator so file names append directly.
        /// </summary>
        public static string Cache_Img= "D:\\Caltevo_Image\\";
    }

}
