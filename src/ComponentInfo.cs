using VLabInterface;

namespace VLabResource
{
    /// <summary>
    /// 反仿实验组件类资源下载信息
    /// </summary>
    public class ComponentInfo : ModuleResDepDownInfo
    {

    }    
}
