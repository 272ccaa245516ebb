using VLabInterface;

namespace VLabResource
{
    /// <summary>
    /// 配置类资源下载信息
    /// </summary>
    public class ConfigResInfo : ModuleResDepDownInfo
    {

    }
}
