using VLabInterface;

namespace VLabResource
{
    /// <summary>
    /// 资源类 资源下载信息
    /// </summary>
    public class ResourceInfo : ModuleResDownInfo
    {
        /// <summary>
        /// A free-form type string, unlike the enum in DepResourceInfo.
        /// </summary>
        public string resType;
        /// <summary>
        /// Compare this with ResCoreConfig.ResourceQuality, which defaults to 5.
        /// </summary>
        public int Quality; //资源质量
    }
}
