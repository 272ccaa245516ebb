/*
 * Static helpers for lab and equipment files built on LitJson and Ionic.Zip. They read a .raldedor
 * file as text or JSON, and build a LocalEquipInfo from an equipment file's ID, name, version,
 * slave and drug flags and sub-equipment codes. They also unpack a .lab zip into a folder named
 * after it under the application base directory. ResolveLabObjZips walks lab JSON recursively,
 * turning each recognised key into EquipInfo entries and descending into every other array or
 * object value.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Ionic.Zip;
using LitJson;

namespace VLabResource
{
    public static class RaldeDorElemenetHelper
    {
        /// <summary>
        /// Start compares against this exactly, while UnPackageLabZip compares ignoring case.
        /// </summary>
        public const string LabExt = ".lab";

        public static string GetLabObjContentFromFile(string raldeDorFile)
        {
            if (File.Exists(raldeDorFile))
            {
                // Attributes are reset to Normal, which clears read-only and hidden flags, before
                // the text is read.
                File.SetAttributes(raldeDorFile, FileAttributes.Normal);
                return File.ReadAllText(raldeDorFile);
            }
            // A missing file gives an empty string, which GetLabObjJsonFromFile turns into null.
            return string.Empty;
        }

        public static JsonData GetLabObjJsonFromFile(string raldeDorFile)
        {
            var content = GetLabObjContentFromFile(raldeDorFile);
            if (!string.IsNullOrEmpty(content))
            {
                // Malformed text makes JsonMapper.ToObject throw, and this method does not catch
                // it.
                return JsonMapper.ToObject(content);
            }
            return null;
        }

        private static string GetEquipDataFile(string storeDir, string equipName)
        {
            // Example: storeDir "D:/res", equipName "Beaker" and suffix "_pc" give
            // "D:/res/Beaker_pc/Beaker.raldedor". The equipment name appears twice, once as part of
            // the folder name and once as the file name.
            return string.Format("{0}/{1}{2}/{3}.raldedor", storeDir, equipName, VLabPlatform.PlatformHelper.PublishStandalone, equipName);
        }

        /// <summary>
        /// 读取设备文件中的设备参数（目前只有设备适配中心的设备文件中有设备参数）
        /// </summary>
        /// <param name="storeDir"></param>
        /// <param name="equipName"></param>
        /// <returns></returns>
        public static LocalEquipInfo LoadEquipInfoFromRaldeDorFile(string storeDir, string equipName)
        {
            var raldeDorFile = GetEquipDataFile(storeDir, equipName);
            if (string.IsNullOrEmpty(raldeDorFile))
            {
                LogUtility.LogError("[RaldeDorElemenetHelper] LoadEquipInfoFromRaldeDorFile error: raldedor path is empty.");
                return null;
            }
            // A missing or empty file returns null. Malformed JSON throws from this call, which is
            // outside the try block below.
            var jsonObj = GetLabObjJsonFromFile(raldeDorFile);
            if (jsonObj == null)
            {
                return null;
            }
            try
            {
                // ID, Name and LabObjVersion are required. A missing key, or a value of another
                // JSON type, throws inside the try block, and the method returns null. unpackPath
                // is the same "<equipName><PublishStandalone>" folder that GetEquipDataFile reads
                // from.
                var info = new LocalEquipInfo()
                {
                    TypeID = (int)jsonObj["ID"],
                    equipCode = (string)jsonObj["Name"],
                    equipVersion = (string)jsonObj["LabObjVersion"],
                    sourceDir = storeDir,
                    unpackPath = Path.Combine(storeDir, equipName + VLabPlatform.PlatformHelper.PublishStandalone) + "/",
                };
                if (jsonObj.ContainsKey("IsSlave"))
                {
                    bool result = false;
                    // The value is cast to a string, so a JSON boolean such as true (rather than
                    // "true") throws and the whole result becomes null. An unparsable string
                    // leaves false, and bool.TryParse ignores case.
                    bool.TryParse((string)jsonObj["IsSlave"], out result);
                    info.isSlave = result;
                }
                if (jsonObj.ContainsKey("IsDrug"))
                {
                    bool result = false;
                    bool.TryParse((string)jsonObj["IsDrug"], out result);
                    info.isDrug = result;
                }
                // 暂时只处理主设备与副设备ID
                var subCodes = new List<string>();
                if (jsonObj.ContainsKey("Slaves"))
                {
                    var temp = (string)jsonObj["Slaves"];
                    if (!string.IsNullOrEmpty(temp))
                    {
                        // The separators are the ASCII comma, the full-width comma and the
                        // vertical bar, and parts are not trimmed. For example, "A,B，C|A" gives A,
                        // B, C with the repeated A skipped, while "A, B" gives "A" and " B".
                        var chars = new[] { ",", "，", "|" };
                        var slaves = temp.Split(chars, StringSplitOptions.RemoveEmptyEntries);
                        if (slaves != null && slaves.Length > 0)
                        {
                            foreach (string str in slaves)
                            {
                                if (!subCodes.Contains(str))
                                {
                                    subCodes.Add(str);
                                }
                            }
                        }
                    }
                }
                if (jsonObj.ContainsKey("DrugData"))
                {
                    // DrugData is written back to JSON text and parsed again. Only its
                    // InstrumnetId key, spelled as in the data, is added as a sub-equipment code.
                    var temp = jsonObj["DrugData"].ToJson();
                    var chemicalJson = JsonMapper.ToObject(temp);
                    if (chemicalJson.ContainsKey("InstrumnetId"))
                    {
                        var instrumentId = (string)chemicalJson["InstrumnetId"];
                        if (!subCodes.Contains(instrumentId))
                        {
                            subCodes.Add(instrumentId);
                        }
                    }
                }
                if (jsonObj.ContainsKey("CombinationList"))
                {
                    var temp = jsonObj["CombinationList"].ToJson();
                    // CombinationList elements map by field name onto SubEquipInfo. Only each
                    // element's labObjType is added, if it is not already present.
                    var subEquipInfos = JsonMapper.ToObject<List<SubEquipInfo>>(temp);
                    if (subEquipInfos != null && subEquipInfos.Count > 0)
                    {
                        foreach (var combination in subEquipInfos)
                        {
                            var code = combination.labObjType;
                            if (!subCodes.Contains(code))
                            {
                                subCodes.Add(code);
                            }
                        }
                    }
                }
                // When no codes were found, subEquipCodes stays null rather than holding an empty
                // list.
                if (subCodes.Count > 0)
                {
                    info.subEquipCodes = subCodes;
                }
                return info;
            }
            catch (Exception ex)
            {
                // Any cast, parse or mapping exception from the steps above is logged, and null is
                // returned.
                LogUtility.LogError("[RaldeDorElemenetHelper] ParseElementList exception: {0}\r\n{1}", ex.Message, ex.StackTrace);
                return null;
            }
        }

        /// <summary>
        /// Removes the read-only flag from each file before deleting it and recurses into
        /// subfolders, then deletes the folder itself.
        /// </summary>
        private static void DeleteDirectory(string dir)
        {
            if (Directory.Exists(dir))
            {
                string[] fileNames = Directory.GetFileSystemEntries(dir);

                foreach (string file in fileNames)
                {
                    if (File.Exists(file))
                    {
                        FileInfo temp = new FileInfo(file);
                        if (temp.IsReadOnly)
                        {
                            temp.IsReadOnly = false;
                        }
                        File.Delete(file);
                    }
                    else
                    {
                        DeleteDirectory(file);
                    }
                }
                Directory.Delete(dir, true);
            }
        }

        /// <summary>
        /// Gives the path to main.raldedor inside the folder named after the lab file, under the
        /// application base directory. Doubled slashes are collapsed.
        /// </summary>
        public static string GetLabDataFile(string labFilePath)
        {
            // Only the lab file's name is used, not its folder. Example: base "C:\App\" and
            // "D:/x/Course1.lab" give "C:/App//Course1/", which is collapsed to
            // "C:/App/Course1/main.raldedor".
            var namekey = Path.GetFileNameWithoutExtension(labFilePath);
            var path = AppDomain.CurrentDomain.BaseDirectory.Replace("\\", "/") + "/" + namekey + "/";
            return path.Replace("//", "/") + "main.raldedor";
        }

        public static bool UnPackageLabZip(string zipFilePath)
        {
            if (string.IsNullOrEmpty(zipFilePath))
            {
                LogUtility.LogError("[RaldeDorElemenetHelper] lab file name is empty!");
                return false;
            }
            // The extension check ignores case here, so "Course.LAB" is accepted.
            if (!string.Equals(Path.GetExtension(zipFilePath), LabExt, StringComparison.OrdinalIgnoreCase))
            {
                LogUtility.LogError("[RaldeDorElemenetHelper] is not a lab file !" + zipFilePath);
                return false;
            }
            if (!File.Exists(zipFilePath))
            {
                LogUtility.LogError("[RaldeDorElemenetHelper] lab file[{0}] does not exist!", zipFilePath);
                return false;
            }
            // parent + zipName rebuilds the same source path with forward slashes.
            var parent = Path.GetDirectoryName(zipFilePath).Replace("\\", "/") + "/";
            var zipName = Path.GetFileName(zipFilePath);
            var namekey = Path.GetFileNameWithoutExtension(zipFilePath);
            // This is the same folder that GetLabDataFile points into.
            var path = AppDomain.CurrentDomain.BaseDirectory.Replace("\\", "/") + "/" + namekey + "/";
            path = path.Replace("//", "/");
            // Because path ends with "/", GetDirectoryName returns that folder itself rather than
            // its parent, so it is the previous unpack folder that gets deleted.
            var unpackDir = Path.GetDirectoryName(path);
            if (Directory.Exists(unpackDir))
            {
                try
                {
                    Directory.Delete(unpackDir, true);
                }
                catch (Exception e)
                {
                    // A failed delete is only logged. Extraction still runs and overwrites the
                    // files already there.
                    LogUtility.LogError("UnPackageLabZip error: {0}\r\n{1}", e.Message, e.StackTrace);
                }
            }
            return DeCompressFile(parent + zipName, path);
        }

        /// <summary>
        /// Arrays are flattened. Object keys that are recognised produce entries, and every other
        /// array or object value is walked again. A null or scalar node returns null.
        /// </summary>
        private static List<EquipInfo> ResolveLabObjZips(JsonData jsonData)
        {
            if (jsonData == null) { return null; }
            if (jsonData.IsArray)
            {
                List<EquipInfo> list = new List<EquipInfo>();
                for (int i = 0; i < jsonData.Count; i++)
                {
                    var ary = ResolveLabObjZips(jsonData[i]);
                    if (ary != null && ary.Count > 0)
                    {
                        list.AddRange(ary);
                    }
                }
                return list;
            }
            else if (jsonData.IsObject)
            {
                var list = new List<EquipInfo>();
                foreach (string key in jsonData.Keys)
                {
                    if (key.Equals("LabObjectType"))
                    {
                        // 设备适配中心老格式
                        if (jsonData.ContainsKey("ClassAndABName"))
                        {
                            var info = new EquipInfo() { TypeID = (int)jsonData["LabObjectType"], equipCode = (string)jsonData["ClassAndABName"] };
                            list.Add(info);
                        }
                    }
                    else if (key.Equals("labObjType"))
                    {
                        // 设备适配中心新格式
                        var info = new EquipInfo() { TypeID = (int)jsonData["labObjType"] };
                        if (jsonData.ContainsKey("name"))
                        {
                            info.equipCode = (string)jsonData["name"];
                        }
                        // The name key is preferred, and classAndABName is used only when name is
                        // missing or empty.
                        if (string.IsNullOrEmpty(info.equipCode) && jsonData.ContainsKey("classAndABName"))
                        {
                            info.equipCode = (string)jsonData["classAndABName"];
                        }
                        list.Add(info);
                    }
                    else if (key.Equals("jsonData"))
                    {
                        // 老的设备文件没有lab元素，只有该元素，暂保留
                        var json = jsonData["jsonData"].ToString();
                        if (!string.IsNullOrEmpty(json))
                        {
                            var innerJson = JsonMapper.ToObject(json);
                            if (innerJson != null)
                            {
                                var ary = ResolveLabObjZips(innerJson);
                                if (ary != null && ary.Count > 0)
                                {
                                    list.AddRange(ary);
                                }
                            }
                        }
                    }
                    else if (key.Equals("DependenceId"))
                    {
                        var tids = jsonData["DependenceId"].ToString();
                        var names = string.Empty;
                        if (jsonData.ContainsKey("DependenceABName"))
                        {
                            names = (string)jsonData["DependenceABName"];
                        }
                        // Ids and names are paired by position. For example, "12|34" with "A|B"
                        // gives (12, A) and (34, B), and extra items on the longer side are
                        // dropped. A non-numeric id becomes 0. A missing DependenceABName leaves
                        // names empty, so SplitStrings returns null and nothing is added.
                        var tidArray = StringHelper.SplitInts(tids, "|");
                        var nameArray = StringHelper.SplitStrings(names, "|");
                        if (tidArray != null && nameArray != null)
                        {
                            var count = Math.Min(tidArray.Length, nameArray.Length);
                            for (int i = 0; i < count; i++)
                            {
                                var info = new EquipInfo() { TypeID = tidArray[i], equipCode = nameArray[i] };
                                list.Add(info);
                            }
                        }
                    }
                    else if (key.Equals("SoleID"))
                    {
                        // ID获得SoleID值,ABName获得DrugABName值
                        var abName = "";
                        // SoleID must be an int. DrugABName is optional and defaults to "", and
                        // the entry is marked as a drug.
                        var soleID = (int)jsonData["SoleID"];
                        if (jsonData.ContainsKey("DrugABName"))
                        {
                            abName = (string)jsonData["DrugABName"];
                        }
                        var info = new EquipInfo() { TypeID = soleID, equipCode = abName, isDrug = true };
                        list.Add(info);
                    }
                    else if (jsonData[key].IsArray)
                    {
                        for (int i = 0; i < jsonData[key].Count; i++)
                        {
                            var list2 = ResolveLabObjZips(jsonData[key][i]);
                            if (list2 != null && list2.Count > 0)
                            {
                                list.AddRange(list2);
                            }
                        }
                    }
                    else if (jsonData[key].IsObject)
                    {
                        var list2 = ResolveLabObjZips(jsonData[key]);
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
        /// Creates deDir if needed and extracts every entry, silently overwriting files that
        /// already exist. Any exception is logged and gives false.
        /// </summary>
        public static bool DeCompressFile(string srcFile, string deDir)
        {
            if (string.IsNullOrEmpty(srcFile) || !File.Exists(srcFile) || string.IsNullOrEmpty(deDir))
            {
                return false;
            }
            try
            {
                if (!Directory.Exists(deDir))
                {
                    Directory.CreateDirectory(deDir);
                }
                using (ZipFile zip = new ZipFile(srcFile))
                {
                    zip.ExtractAll(deDir, ExtractExistingFileAction.OverwriteSilently);
                }
            }
            catch (Exception ex)
            {
                LogUtility.LogError("[RaldeDorElemenetHelper] DeCompressFolder exception: {0}\r\n{1}", ex.Message, ex.StackTrace);
                return false;
            }
            return true;
        }

        /// <summary>
        /// 设备或者实验文件的基础数据
        /// </summary>
        public class EquipInfo
        {
            /// <summary>
            /// 设备SoleID
            /// </summary>
            public int TypeID;

            /// <summary>
            /// 设备唯一编码
            /// </summary>
            public string equipCode;

            /// <summary>
            /// 设备版本号
            /// </summary>
            public string equipVersion;

            /// <summary>
            /// 资源所在目录
            /// </summary>
            public string sourceDir;

            /// <summary>
            /// 资源解包后所在文件夹
            /// </summary>
            public string unpackPath;

            /// <summary>
            /// 是否为副设备
            /// </summary>
            public bool isSlave;

            /// <summary>
            /// 是否为溶液
            /// </summary>
            public bool isDrug;
        }

        /// <summary>
        /// Adds the codes collected from the Slaves, DrugData and CombinationList keys by
        /// LoadEquipInfoFromRaldeDorFile.
        /// </summary>
        public class LocalEquipInfo : EquipInfo
        {
            /// <summary>
            /// 子设备编码
            /// </summary>
            public ICollection<string> subEquipCodes;
        }

        /// <summary>
        /// Mapping target for CombinationList elements, so field names must match the JSON keys.
        /// The empty-string defaults remain when a key is absent.
        /// </summary>
        class SubEquipInfo
        {
            public string labObjType = string.Empty;
            public string classAndABName = string.Empty;
            public string ObjName = string.Empty;
        }
    }
}
