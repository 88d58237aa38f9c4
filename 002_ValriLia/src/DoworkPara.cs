namespace ValriLia
{
    /// <summary>
    /// 转GIF时的传入属性
    /// </summary>
   public class DoworkPara
    {
        /// <summary>
        /// 模板文件名
        /// </summary>
        public string FileName { get; set; }
        /// <summary>
        /// 模板存储路径
        /// </summary>
        public string FilePath { get; set; }

        /// <summary>
        ///保存模板时的模具信息
        /// </summary>
        public Mold SavingMold { get; set; }

        /// <summary>
        ///保存模板时的模板信息
        /// </summary>
        public MoldResources SavingMoldResources { get; set; }

    }
}
