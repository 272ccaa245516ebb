using VLabInterface;

namespace VLabResource
{
    /// <summary>
    /// 纯文件下载请求信息
    /// </summary>
    public class PureFileInfo
    {
        /// <summary>
        /// 下载源
        /// </summary>
        public DownResSource source;          
        /// <summary>
        /// 源文件路径
        /// </summary>
        public string sourcePath;             
    }

}
