/*
 * Collects the dependency downloads of one module into seven lists, one per resource kind. Each
 * AppendInfos overload is picked by the element type of the collection passed in and appends to
 * the matching list, creating it on first use. A list stays null until a non-empty collection of
 * its kind arrives, so readers must treat null as empty.
 */
using System.Collections.Generic;
using VLabInterface;

namespace VLabResource
{
    /// <summary>
    /// 模块依赖资源下载信息
    /// </summary>
    public class ModuleDepResDownInfo
    {
        public List<ComponentInfo> depCmps;         // 依赖的组件
        public List<EquipmentInfo> depEquips;       // 依赖的仪器
        public List<DrugResInfo> depDrugs;          // 依赖的药品
        public List<InstallationInfo> depInsts;     // 依赖的安装
        public List<ConfigResInfo> depConfigs;      // 依赖的配置信息
        public List<ResourceInfo> depRes;           // 依赖的资源
        public List<LanguagePkgInfo> depLangs;      // 依赖的语言包

        /// <summary>
        /// Null or empty input returns early, leaving depCmps as it was, possibly still null.
        /// Entries are added without any duplicate check, so appending the same infos twice lists
        /// them twice.
        /// </summary>
        public void AppendInfos(ICollection<ComponentInfo> infos)
        {
            if (null == infos || infos.Count == 0)
            {
                return;
            }
            if (null == depCmps)
            {
                depCmps = new List<ComponentInfo>();
            }
            // AddRange copies the references, so later changes to the infos collection don't reach
            // depCmps, but the info objects themselves are shared.
            depCmps.AddRange(infos);
        }

        /// <summary>
        /// Same pattern for depEquips; the remaining overloads repeat it for drugs, installations,
        /// configs, resources and language packs.
        /// </summary>
        public void AppendInfos(ICollection<EquipmentInfo> infos)
        {
            if (null == infos || infos.Count == 0)
            {
                return;
            }
            if (null == depEquips)
            {
                depEquips = new List<EquipmentInfo>();
            }
            depEquips.AddRange(infos);
        }

        public void AppendInfos(ICollection<DrugResInfo> infos)
        {
            if (null == infos || infos.Count == 0)
            {
                return;
            }
            if (null == depDrugs)
            {
                depDrugs = new List<DrugResInfo>();
            }
            depDrugs.AddRange(infos);
        }

        public void AppendInfos(ICollection<InstallationInfo> infos)
        {
            if (null == infos || infos.Count == 0)
            {
                return;
            }
            if (null == depInsts)
            {
                depInsts = new List<InstallationInfo>();
            }
            depInsts.AddRange(infos);
        }

        public void AppendInfos(ICollection<ConfigResInfo> infos)
        {
            if (null == infos || infos.Count == 0)
            {
                return;
            }
            if (null == depConfigs)
            {
                depConfigs = new List<ConfigResInfo>();
            }
            depConfigs.AddRange(infos);
        }

        public void AppendInfos(ICollection<ResourceInfo> infos)
        {
            if (null == infos || infos.Count == 0)
            {
                return;
            }
            if (null == depRes)
            {
                depRes = new List<ResourceInfo>();
            }
            depRes.AddRange(infos);
        }

        public void AppendInfos(ICollection<LanguagePkgInfo> infos)
        {
            if (null == infos || infos.Count == 0)
            {
                return;
            }
            if (null == depLangs)
            {
                depLangs = new List<LanguagePkgInfo>();
            }
            depLangs.AddRange(infos);
        }
    }
}
