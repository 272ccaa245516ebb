/*
 * Holds the platform's resource data in six lists, one per kind, and merges more data into them.
 * AppendDatas(ModuleResourcesData) forwards each list of the other instance to the overload for
 * its element type, which appends to the matching list here and creates it on first use. A list
 * stays null until a non-empty collection of its type is appended.
 */
using System;
using System.Collections.Generic;
using VLabPlatform;

namespace VLabResource
{
    /// <summary>
    /// 反仿实验资源体
    /// </summary>
    public class ModuleResourcesData
    {
        public List<ModuleComponentData> cmpDatas;              // 组件集合数据
        public List<ModuleEquipmentData> equipDatas;            // 设备集合数据
        public List<ModuleDrugData> drugDatas;                  // 药品集合数据
        public List<ModuleInstallationData> instDatas;          // 安装集合数据
        public List<ModuleConfigData> configDatas;              // 配置集合数据
        public List<ModuleResourceData> resDatas;               // 资源集合数据

        /// <summary>
        /// The merge covers all six collections.
        /// </summary>
        internal void AppendDatas(ModuleResourcesData data)
        {
            // A null source is ignored, so merging an absent result is a no-op instead of an
            // error.
            if (null == data)
            {
                return;
            }

            // Null or empty lists in data are skipped by the overloads, so only the kinds it
            // actually has are merged.
            AppendDatas(data.cmpDatas);
            AppendDatas(data.equipDatas);
            AppendDatas(data.drugDatas);
            AppendDatas(data.instDatas);
            AppendDatas(data.configDatas);
            AppendDatas(data.resDatas);
        }

        /// <summary>
        /// No duplicate check: appending the same collection twice doubles its entries.
        /// </summary>
        internal void AppendDatas(ICollection<ModuleComponentData> datas)
        {
            if (null == datas || datas.Count <= 0)
            {
                return;
            }
            // Created lazily so that an instance that never receives components keeps cmpDatas
            // null.
            if (null == cmpDatas)
            {
                cmpDatas = new List<ModuleComponentData>();
            }

            // AddRange copies references, so the merged list shares element objects with the
            // source.
            cmpDatas.AddRange(datas);
        }

        /// <summary>
        /// Same pattern for equipment; the drug, installation, config and resource overloads repeat
        /// it.
        /// </summary>
        internal void AppendDatas(ICollection<ModuleEquipmentData> datas)
        {
            if (null == datas || datas.Count <= 0)
            {
                return;
            }
            if (null == equipDatas)
            {
                equipDatas = new List<ModuleEquipmentData>();
            }

            equipDatas.AddRange(datas);
        }

        internal void AppendDatas(ICollection<ModuleDrugData> datas)
        {
            if (null == datas || datas.Count <= 0)
            {
                return;
            }
            if (null == drugDatas)
            {
                drugDatas = new List<ModuleDrugData>();
            }

            drugDatas.AddRange(datas);
        }

        internal void AppendDatas(ICollection<ModuleInstallationData> datas)
        {
            if (null == datas || datas.Count <= 0)
            {
                return;
            }
            if (null == instDatas)
            {
                instDatas = new List<ModuleInstallationData>();
            }

            instDatas.AddRange(datas);
        }

        internal void AppendDatas(ICollection<ModuleConfigData> datas)
        {
            if (null == datas || datas.Count <= 0)
            {
                return;
            }
            if (null == configDatas)
            {
                configDatas = new List<ModuleConfigData>();
            }

            configDatas.AddRange(datas);
        }

        internal void AppendDatas(ICollection<ModuleResourceData> datas)
        {
            if (null == datas || datas.Count <= 0)
            {
                return;
            }
            if (null == resDatas)
            {
                resDatas = new List<ModuleResourceData>();
            }

            resDatas.AddRange(datas);
        }

    }
}
