using VLabInterface;

namespace VLabResource
{
    /// <summary>
    /// 安装类资源下载信息
    /// </summary>
    public class InstallationInfo : ModuleResDepDownInfo
    {

    }
}
