using VLabInterface;

namespace VLabResource
{
    /// <summary>
    /// 药品类资源下载信息
    /// </summary>
    public class DrugResInfo : ModuleResDepDownInfo
    {

    }
}
