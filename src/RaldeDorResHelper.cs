/*
 * Answers two questions about module resources on the platform: whether a resource and everything
 * it depends on is present and intact, and whether any item in a set of resource data is not at
 * its latest package state. The intactness checks fetch each item by code from context.PlatCore,
 * require IsIntact, and for components, equipment and drugs call back into CheckResIntactRecursive
 * with the item's own dependencies, so a check walks the whole dependency tree. Config and
 * resource items end the walk. The update checks look only at each given item's own PackageStatus.
 */
using System.Collections.Generic;
using VLabPlatform;

namespace VLabResource
{
    /// <summary>
    /// 反仿实验相关资源辅助类
    /// </summary>
    internal sealed class RaldeDorResHelper
    {
        /// <summary>
        /// 递归检测资源完整性（Final）
        /// </summary>
        /// <param name="context"></param>
        /// <param name="depResInfos"></param>
        /// <returns></returns>
        public static bool CheckResIntactRecursive(IVLabResContext context, List<DepResourceInfo> depResInfos)
        {
            // No dependencies counts as intact, which is also how the walk ends at a leaf.
            if (null == depResInfos || depResInfos.Count <= 0)
            {
                return true;
            }

            // Starts false; each handled item overwrites it before it is tested.
            bool intact = false;

            foreach (var info in depResInfos)
            {
                // The switch picks the platform lookup by the dependency's type; each case both
                // checks the item and walks its dependencies.
                switch (info.resType)
                {
                    case ResourceType.Component:
                        intact = CheckComponentResIntactRecursive(context, info.resCode);
                        break;

                    // Equipment falls back to the component lookup, so a code listed as equipment
                    // also passes when it is registered as an intact component with intact
                    // dependencies.
                    case ResourceType.Equipment:
                        intact = CheckEquipmentResIntactRecursive(context, info.resCode);
                        if (!intact)
                        {
                            //尝试转为组件
                            intact = CheckComponentResIntactRecursive(context, info.resCode);
                        }
                        break;

                    case ResourceType.Drug:
                        intact = CheckDrugResIntactRecursive(context, info.resCode);
                        break;

                    case ResourceType.Chemical_Config:
                        intact = CheckConfigResIntactRecursive(context, info.resCode);
                        break;

                    case ResourceType.Resource:
                        intact = CheckResourceResIntactRecursive(context, info.resCode);
                        break;
                }

                // The first failing dependency stops the loop, so later entries are not checked.
                if (!intact)
                {
                    return false;
                }
            }

            // Reached only when no checked item failed.
            return intact;
        }

        /// <summary>
        /// This overload keys on type strings taken from dependency metadata. Like the enum overload,
        /// it also accepts a code listed as equipment when it is registered as a component.
        /// </summary>
        public static bool CheckResIntactRecursive(IVLabResContext context, List<AbstractDependency> depResInfos)
        {
            // A null or empty list counts as intact, as in the enum overload.
            if (null == depResInfos || depResInfos.Count <= 0)
            {
                return true;
            }

            // Same pattern as the enum overload: intact starts false and each matched string
            // overwrites it.
            bool intact = false;

            foreach (var info in depResInfos)
            {
                // The switch compares exact upper-case strings; a type spelled any other way
                // matches no case.
                switch (info.ResourceType)
                {
                    case "COMPONENT":
                        intact = CheckComponentResIntactRecursive(context, info.Code);
                        break;

                    case "EQUIPMENT":
                        intact = CheckEquipmentResIntactRecursive(context, info.Code);
                        if (!intact)
                        {
                            intact = CheckComponentResIntactRecursive(context, info.Code);
                        }
                        break;

                    case "DRUG":
                        intact = CheckDrugResIntactRecursive(context, info.Code);
                        break;

                    case "CHEMICAL_CONFIG":
                        intact = CheckConfigResIntactRecursive(context, info.Code);
                        break;

                    case "RESOURCE":
                        intact = CheckResourceResIntactRecursive(context, info.Code);
                        break;
                }

                // Like the enum overload, it stops at the first failing dependency.
                if (!intact)
                {
                    return false;
                }
            }

            return intact;
        }


        /// <summary>
        /// 检测组件资源是否完整并递归检测其依赖资源
        /// </summary>
        /// <param name="context"></param>
        /// <param name="code"></param>
        /// <returns></returns>
        public static bool CheckComponentResIntactRecursive(IVLabResContext context, string code)
        {
            // A code that the platform cannot find counts as not intact, the same as a found but
            // damaged item.
            var data = context.PlatCore.GetComponentByCode(code);
            // The null test comes first, so IsIntact is read only on a found item.
            if (null == data || !data.IsIntact)
            {
                return false;
            }
            // Recursion happens here: the component's own dependencies run through the same
            // checks, so intactness requires the whole tree below it.
            return CheckResIntactRecursive(context, data.MetaData.Dependencies);
        }

        /// <summary>
        /// 检测仪器资源是否完整并递归检测其依赖资源
        /// </summary>
        /// <param name="context"></param>
        /// <param name="code"></param>
        /// <returns></returns>
        public static bool CheckEquipmentResIntactRecursive(IVLabResContext context, string code)
        {
            // Failing here lets a caller that started from an Equipment entry retry the code as a
            // component.
            var data = context.PlatCore.GetEquipmentByCode(code);
            if (null == data || !data.IsIntact)
            {
                return false;
            }
            // Equipment dependencies are checked through the same overload as component
            // dependencies.
            return CheckResIntactRecursive(context, data.MetaData.Dependencies);
        }

        /// <summary>
        /// 检测药品资源是否完整并递归检测其依赖资源
        /// </summary>
        /// <param name="context"></param>
        /// <param name="code"></param>
        /// <returns></returns>
        public static bool CheckDrugResIntactRecursive(IVLabResContext context, string code)
        {
            // Drugs are checked like components: their own record, then their dependencies.
            var data = context.PlatCore.GetDrugByCode(code);
            if (null == data || !data.IsIntact)
            {
                return false;
            }

            return CheckResIntactRecursive(context, data.MetaData.Dependencies);
        }

        /// <summary>
        /// 检测配置资源是否完整
        /// </summary>
        /// <param name="context"></param>
        /// <param name="code"></param>
        /// <returns></returns>
        public static bool CheckConfigResIntactRecursive(IVLabResContext context, string code)
        {
            // Only the config's own record decides the result, so this ends the walk.
            var data = context.PlatCore.GetConfigByCode(code);
            if (null == data || !data.IsIntact)
            {
                return false;
            }

            // json文件没有依赖
            return true;
        }

        /// <summary>
        /// 检测资源资源是否完整
        /// </summary>
        /// <param name="context"></param>
        /// <param name="code"></param>
        /// <returns></returns>
        public static bool CheckResourceResIntactRecursive(IVLabResContext context, string code)
        {
            // Resource items are leaves as well; their record alone decides the result.
            var data = context.PlatCore.GetResourceByCode(code);
            if (null == data || !data.IsIntact)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 递归检测资源是否有更新（Final）
        /// </summary>
        /// <param name="datas"></param>
        /// <returns></returns>
        public static bool CheckResUpdateRecursive(ICollection<ModuleComponentData> datas) 
        {
            // Null or empty input means nothing to update, so false.
            if (null == datas || datas.Count <= 0)
            {
                return false;
            }

            foreach (var data in datas)
            {
                // Any state other than Latest counts as an update, and the first one found ends
                // the scan. These checks read each item's own status only, not its dependencies.
                if (ModulePackageState.Latest != data.PackageStatus)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// 递归检测资源是否有更新（Final）
        /// </summary>
        /// <param name="datas"></param>
        /// <returns></returns>
        public static bool CheckResUpdateRecursive(ICollection<ModuleEquipmentData> datas)
        {
            // Same scan as the component overload, for equipment; the drug, config and resource
            // overloads below repeat it.
            if (null == datas || datas.Count <= 0)
            {
                return false;
            }

            foreach (var data in datas)
            {
                if (ModulePackageState.Latest != data.PackageStatus)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// 递归检测资源是否有更新（Final）
        /// </summary>
        /// <param name="datas"></param>
        /// <returns></returns>
        public static bool CheckResUpdateRecursive(ICollection<ModuleDrugData> datas)
        {
            if (null == datas || datas.Count <= 0)
            {
                return false;
            }

            foreach (var data in datas)
            {
                if (ModulePackageState.Latest != data.PackageStatus)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// 递归检测资源是否有更新（Final）
        /// </summary>
        /// <param name="datas"></param>
        /// <returns></returns>
        public static bool CheckResUpdateRecursive(ICollection<ModuleConfigData> datas)
        {
            if (null == datas || datas.Count <= 0)
            {
                return false;
            }

            foreach (var data in datas)
            {
                if (ModulePackageState.Latest != data.PackageStatus)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// 递归检测资源是否有更新（Final）
        /// </summary>
        /// <param name="datas"></param>
        /// <returns></returns>
        public static bool CheckResUpdateRecursive(ICollection<ModuleResourceData> datas)
        {
            if (null == datas || datas.Count <= 0)
            {
                return false;
            }

            foreach (var data in datas)
            {
                if (ModulePackageState.Latest != data.PackageStatus)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Combines the per-kind scans and returns true as soon as one list has an item that is not
        /// Latest.
        /// </summary>
        public static bool CheckResUpdateRecursive(ModuleResourcesData data)
        {
            if (null == data)
            {
                return false;
            }

            // Order: components, equipment, drugs, configs, then resources; instDatas is not part
            // of this check.
            if (CheckResUpdateRecursive(data.cmpDatas))
            {
                return true;
            }

            if (CheckResUpdateRecursive(data.equipDatas))
            {
                return true;
            }

            if (CheckResUpdateRecursive(data.drugDatas))
            {
                return true;
            }

            if (CheckResUpdateRecursive(data.configDatas))
            {
                return true;
            }

            // The last list decides the result when none of the earlier ones had an update.
            return CheckResUpdateRecursive(data.resDatas);
        }
    }
}
