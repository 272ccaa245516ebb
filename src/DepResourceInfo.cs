/*
 * Pairs a dependency code with its resource type; the enum-based intactness check switches on that
 * type to choose which lookup to run.
 */
namespace VLabResource
{
    /// <summary>
    /// 依赖资源项信息，从MetaData提取
    /// </summary>
    public class DepResourceInfo
    {
        public string resCode;                      // 资源标识
        public ResourceType resType;                // 资源类型

        public DepResourceInfo(string resCode, ResourceType resType)
        {
            this.resCode = resCode;
            this.resType = resType;
        }
    }
}
