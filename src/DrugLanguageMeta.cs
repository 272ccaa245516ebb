using Newtonsoft.Json;

namespace VLabResource
{
    /// <summary>
    ///药品语言包元数据 meta.json
    /// </summary>
    internal class DrugLanguageMeta
    {
        /// <summary>
        /// 名称
        /// </summary>
        [JsonProperty("Name")]
        public string Name { get; internal set; }
    }
}
