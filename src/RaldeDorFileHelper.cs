/*
 * Finds the resources a lab depends on. It unzips the .lab synchronously into
 * %TEMP%/PriviZo/VLabResource/<name> and reads main.raldedor as JSON. It then walks the JSON
 * recursively, turning equipment keys and drug configurations into DepResourceInfo entries.
 * Entries with an empty or repeated resCode are dropped, and first occurrences are kept in order.
 * CourseDepResRequestTask uses the same folder and meta path helpers, but unzips asynchronously.
 */
using System;
using System.Collections.Generic;
using System.IO;
using LitJson;
using VLab.ZipManager;
using VLab.ZipManager.Single;

namespace VLabResource
{
    /// <summary>
    /// Finds the resources a lab file depends on by unzipping it to a temp folder and walking
    /// main.raldedor.
    /// </summary>
    public static class RaldeDorFileHelper
    {
        public static string ReadFileContent(string filePath)
        {
            if (!File.Exists(filePath))
            {
                return string.Empty;
            }
            // Attributes are reset to Normal, clearing read-only and hidden flags, before reading.
            File.SetAttributes(filePath, FileAttributes.Normal);
            return File.ReadAllText(filePath);
        }

        public static JsonData ReadFileAsJsonData(string filePath)
        {
            var content = ReadFileContent(filePath);
            if (string.IsNullOrEmpty(content))
            {
                return null;
            }
            // Malformed JSON makes this call throw, and the exception is not caught here.
            return JsonMapper.ToObject(content);
        }

        public static string GetLabFileUnZipDir(string labFilePath)
        {
            // The name is trimmed, so "Chem01 .lab" maps to the folder Chem01. With TEMP set to
            // "C:\Temp", "Chem01.lab" gives "C:\Temp/PriviZo/VLabResource/Chem01".
            var key = Path.GetFileNameWithoutExtension(labFilePath).Trim();
            // If TEMP is unset, this is null, and string.Format turns it into an empty string,
            // giving "/PriviZo/VLabResource/<name>".
            var tempPath = Environment.GetEnvironmentVariable("TEMP");
            return string.Format("{0}/PriviZo/VLabResource/{1}", tempPath, key);
        }

        public static string GetLabMetaFilePath(string labFilePath)
        {
            var unZipPath = GetLabFileUnZipDir(labFilePath);
            return string.Format("{0}/main.raldedor", unZipPath);
        }

        public static List<DepResourceInfo> GetDepResFromLabFile(string labFilePath)
        {
            var unZipPath = GetLabFileUnZipDir(labFilePath);
            Exception error;
            // The unzip is synchronous and reports failure through the out parameter rather than
            // by throwing.
            ZipManagerCore.Instance.UnZipFile(labFilePath, unZipPath, out error);
            if (error != null)
            {
                LogUtility.LogError("GetDepResFromLabFile error: {0}\r\n{1}", error.Message, error.StackTrace);
                return null;
            }
            var labMetaFile = GetLabMetaFilePath(labFilePath);
            if (string.IsNullOrEmpty(labMetaFile))
            {
                return null;
            }
            return GetDepResFromLabMetaFile(labMetaFile);
        }

        public static List<DepResourceInfo> GetDepResFromLabMetaFile(string labMetaFilePath)
        {
            var jsonData = ReadFileAsJsonData(labMetaFilePath);
            if (jsonData == null)
            {
                return null;
            }
            return GetDepResFromLabJsonData(jsonData);
        }

        public static List<DepResourceInfo> GetDepResFromLabJsonData(JsonData labJsonData)
        {
            var infos = AnalyzeDepResFromJsonData(labJsonData);
            if (infos == null || infos.Count == 0)
            {
                // Returns null, not an empty list, when the walk finds nothing.
                return null;
            }
            // 去重
            var uniqueInfos = new List<DepResourceInfo>();
            var pks = new HashSet<string>();
            for (int i = 0; i < infos.Count; i++)
            {
                var resCode = infos[i].resCode;
                // The key is resCode alone, so two entries with the same code but different
                // resource types keep only the first. Entries with an empty resCode are dropped.
                if (!string.IsNullOrEmpty(resCode) && !pks.Contains(resCode))
                {
                    uniqueInfos.Add(infos[i]);
                    pks.Add(resCode);
                }
            }
            pks.Clear();
            return uniqueInfos;
        }

        /// <summary>
        /// The walk mirrors ResolveLabObjZips, but checks for null values and reads drug
        /// configurations through AbstractDrugCfg instead of the SoleID and DependenceId keys.
        /// </summary>
        private static List<DepResourceInfo> AnalyzeDepResFromJsonData(JsonData jsonData)
        {
            if (jsonData == null)
            {
                return null;
            }
            if (jsonData.IsArray)
            {
                List<DepResourceInfo> list = new List<DepResourceInfo>();
                for (int i = 0; i < jsonData.Count; i++)
                {
                    var list2 = AnalyzeDepResFromJsonData(jsonData[i]);
                    if (list2 != null && list2.Count > 0)
                    {
                        list.AddRange(list2);
                    }
                }
                return list;
            }
            else if (jsonData.IsObject)
            {
                var list = new List<DepResourceInfo>();
                foreach (string key in jsonData.Keys)
                {
                    if (key.Equals("LabObjectType"))
                    {
                        // 设备适配中心老格式
                        if (jsonData.ContainsKey("ClassAndABName") && jsonData["ClassAndABName"] != null)
                        {
                            var depRes = new DepResourceInfo((string)jsonData["ClassAndABName"], ResourceType.Equipment);
                            list.Add(depRes);
                        }
                    }
                    else if (key.Equals("labObjType"))
                    {
                        // 设备适配中心新格式
                        var equipName = string.Empty;
                        if (jsonData.ContainsKey("name") && jsonData["name"] != null)
                        {
                            equipName = (string)jsonData["name"];
                        }
                        if (string.IsNullOrEmpty(equipName) && jsonData.ContainsKey("classAndABName") && jsonData["classAndABName"] != null)
                        {
                            equipName = (string)jsonData["classAndABName"];
                        }
                        // An entry is added even when neither name key holds a value, in which
                        // case it has an empty name.
                        var depRes = new DepResourceInfo(equipName, ResourceType.Equipment);
                        list.Add(depRes);
                    }
                    else if (key.Equals("jsonData"))
                    {
                        // 老的设备文件没有lab元素，只有该元素，暂保留
                        var json = jsonData["jsonData"]?.ToString();
                        if (!string.IsNullOrEmpty(json))
                        {
                            var drugCfg = VLabPlatform.AbstractDrugCfg.ParseFromLuaData(json);
                            AddDrugDependencies(list, drugCfg);
                        }
                    }
                    else if (key.Equals("DrugData") && jsonData["DrugData"] != null)
                    {
                        var drugDataJson = jsonData["DrugData"];
                        // Array, string and object forms are accepted. Values of other JSON types
                        // add nothing, and a DrugData value is never walked further.
                        if (drugDataJson.IsArray)
                        {
                            for (int i = 0; i < drugDataJson.Count; i++)
                            {
                                var drugCfg = VLabPlatform.AbstractDrugCfg.Parse(drugDataJson[i]);
                                AddDrugDependencies(list, drugCfg);
                            }
                        }
                        else if (drugDataJson.IsString)
                        {
                            var drugCfg = VLabPlatform.AbstractDrugCfg.Parse(drugDataJson.ToString());
                            AddDrugDependencies(list, drugCfg);
                        }
                        else if (drugDataJson.IsObject)
                        {
                            var drugCfg = VLabPlatform.AbstractDrugCfg.Parse(drugDataJson);
                            AddDrugDependencies(list, drugCfg);
                        }
                    }
                    else if (jsonData[key] != null && jsonData[key].IsArray)
                    {
                        for (int i = 0; i < jsonData[key].Count; i++)
                        {
                            var list2 = AnalyzeDepResFromJsonData(jsonData[key][i]);
                            if (list2 != null && list2.Count > 0)
                            {
                                list.AddRange(list2);
                            }
                        }
                    }
                    else if (jsonData[key] != null && jsonData[key].IsObject)
                    {
                        var list2 = AnalyzeDepResFromJsonData(jsonData[key]);
                        if (list2 != null && list2.Count > 0)
                        {
                            list.AddRange(list2);
                        }
                    }
                }
                return list;
            }
            return null;
        }

        /// <summary>
        /// A drug's Code is added as a Drug, while its ContainerCode and each dependent code are
        /// added as Equipment. A null list or null config adds nothing.
        /// </summary>
        private static void AddDrugDependencies(List<DepResourceInfo> depResInfos, VLabPlatform.AbstractDrugCfg drugCfg)
        {
            if (depResInfos == null || drugCfg == null)
            {
                return;
            }
            if (!string.IsNullOrEmpty(drugCfg.Code))
            {
                var depRes = new DepResourceInfo(drugCfg.Code, ResourceType.Drug);
                depResInfos.Add(depRes);
            }
            if (!string.IsNullOrEmpty(drugCfg.ContainerCode))
            {
                var depRes = new DepResourceInfo(drugCfg.ContainerCode, ResourceType.Equipment);
                depResInfos.Add(depRes);
            }
            if (drugCfg.DependentCodes != null)
            {
                foreach (var depDrugCode in drugCfg.DependentCodes)
                {
                    // Placeholder entries are skipped. For example, ["12", "0", "NULL", ""] adds
                    // only "12".
                    if (!string.IsNullOrEmpty(depDrugCode) && depDrugCode != "0" && depDrugCode.ToLower() != "null")
                    {
                        var depRes = new DepResourceInfo(depDrugCode, ResourceType.Equipment);
                        depResInfos.Add(depRes);
                    }
                }
            }
        }
    }
}
