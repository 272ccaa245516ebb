/*
 * Download info for equipment resources, with dependencies and a numeric ID.
 */
using VLabInterface;

namespace VLabResource
{
    /// <summary>
    /// 反仿实验仪器类资源下载信息
    /// </summary>
    public class EquipmentInfo : ModuleResDepDownInfo
    {

        public int equipId;              // ID（已经过时）


    }
}
