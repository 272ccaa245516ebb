using VLabInterface;

namespace VLabResource
{
    /// <summary>
    /// 课件资源下载信息
    /// </summary>
    public class CoursewareInfo
    {
        /// <summary>
        /// Shares the same two fields as PureFileInfo but is a separate type.
        /// </summary>
        public DownResSource source;            // 目标资源源
        public string sourcePath;               // 目标资源路径
    }
}
