using VLabInterface;

namespace VLabResource
{
    /// <summary>
    /// 语言包下载信息
    /// </summary>
    public class LanguagePkgInfo : ModuleResDownInfo
    {
        /// <summary>
        /// A language package has no dependency list, unlike the other download infos.
        /// </summary>
        public string language;                 // 语言
    }
}
