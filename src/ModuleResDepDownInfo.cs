/*
 * Module download info that also holds the downloads of its own dependencies, starting empty.
 */
using VLabInterface;

namespace VLabResource
{
    /// <summary>
    /// 模块依赖资源下载信息
    /// </summary>
    public class ModuleResDepDownInfo : ModuleResDownInfo
    {
        public ModuleDepResDownInfo depResInfo = new ModuleDepResDownInfo();   
    }
}
