namespace GeneralInterFace
{
    /// <summary>
    /// 全局变量
    /// </summary>
    public class GlobleValues
    {
    }
}
