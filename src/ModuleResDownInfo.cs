/*
 * Common download fields for one module resource: its source, code, version, source path and
 * unpack folder.
 */
using VLabInterface;

namespace VLabResource
{
    /// <summary>
    /// 资源下载信息
    /// </summary>
    public class ModuleResDownInfo
    {
        public DownResSource source;            // 下载源
        public string code;                     // 资源标识
        public string version;                  // 资源版本
        public string sourcePath;               // 目标资源路径
        public string unpackDir;                // 解压文件夹

        /// <summary>
        /// Copies the five fields by assignment; a null newInfo leaves this object unchanged, and
        /// fields declared in subclasses are not copied.
        /// </summary>
        public void Refresh(ModuleResDownInfo newInfo)
        {
            if (null == newInfo)
            {
                return;
            }

            source = newInfo.source;
            code = newInfo.code;
            version = newInfo.version;
            sourcePath = newInfo.sourcePath;
            unpackDir = newInfo.unpackDir;
        }
    }
}
