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
        /// Folder path ends in a separator so file names append directly.
        /// </summary>
        public static string Cache_Img= "D:\\Caltevo_Image\\";
    }

}
