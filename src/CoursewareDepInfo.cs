/*
 * Courseware download info that also carries the module dependency downloads the courseware needs.
 */
using VLabInterface;

namespace VLabResource
{
    /// <summary>
    /// 有模块下载依赖的课件资源下载信息
    /// </summary>
    public class CoursewareDepInfo : CoursewareInfo
    {
        public ModuleDepResDownInfo depResInfo = new ModuleDepResDownInfo();    // 模块依赖下载信息
    }
}
