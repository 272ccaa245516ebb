/*
 * Reads dependency metadata for a module from JSON files and flattens it into one de-duplicated
 * dependency list plus a combined resource code. Refresh clears both, ReadMetaFromConfig parses
 * the files, and AppendDependencies filters the items, wraps each in a NewModuleDependency and
 * joins the names of metas that list any dependencies. The constructor runs one Refresh; calling
 * Refresh again replaces the previous results.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using VLabPlatform;

namespace VLabResource
{
    /// <summary>
    /// 解析后依赖信息
    /// </summary>
    internal class EngineMetaRegistry
    {
        /// <summary>
        /// Stays null when no meta has dependencies. Each Refresh builds it anew.
        /// </summary>
        public string ResourceCode { get; private set; }

        /// <summary>
        /// Returns the same collection that Refresh clears and refills, not a copy, so a caller
        /// holding it sees the contents change on the next Refresh.
        /// </summary>
        public ICollection<AbstractDependency> Dependencies => deps;

        private ICollection<AbstractDependency> deps = new List<AbstractDependency>();  // 依赖列表

        public EngineMetaRegistry(string metaPath)
        {
            Refresh(metaPath);
        }

        public void Refresh(string metaPath)
        {
            // Dependencies and ResourceCode are cleared on each refresh.
            deps.Clear();
            ResourceCode = null;

            var metas = ReadMetaFromConfig(metaPath);

            AppendDependencies(metas);
        }

        /// <summary>
        /// 从配置文件读取反仿实验引擎元数据信息
        /// </summary>
        /// <param name="metaPath"></param>
        /// <returns></returns>
        private ICollection<EngineMeta> ReadMetaFromConfig(string metaPath)
        {
            // A null or empty path yields null, which AppendDependencies treats as no metadata.
            if (string.IsNullOrEmpty(metaPath))
            {
                return null;
            }

            try
            {
                List<string> files = new List<string>();

                //搜索新元数据文件
                string newMetaDir = Path.GetDirectoryName(metaPath);
                if (Directory.Exists(newMetaDir))
                {
                    // All *.depend files in the folder of metaPath are read; when any exist, the
                    // file at metaPath itself is not read.
                    string[] newMetaFiles = Directory.GetFiles(newMetaDir, "*.depend");
                    if (null != newMetaFiles && newMetaFiles.Length > 0)
                    {
                        files.AddRange(newMetaFiles);
                    }
                }

                //没有找到新meta则读取原来的
                if (files.Count <= 0)
                {
                    // Fallback: with no .depend files, metaPath alone is read, and if it is
                    // missing too the result is null.
                    if (File.Exists(metaPath))
                    {
                        files.Add(metaPath);
                    }
                    else
                    {
                        return null;
                    }
                }

                var ret = new List<EngineMeta>();
                ////读取新元数据
                foreach (string file in files)
                {
                    string content = FileReader.ReadStringFromFile(file);
                    if (string.IsNullOrEmpty(content))
                    {
                        continue;
                    }

                    // A malformed file is logged and skipped, so the other files are still read.
                    EngineMeta meta;
                    try
                    {
                        // Only JSON errors are caught here; a file that parses to null, such as a
                        // JSON null literal, is skipped below.
                        meta = JsonConvert.DeserializeObject<EngineMeta>(content);
                    }
                    catch (JsonException ex)
                    {
                        LogUtility.LogError("[EngineMetaRegistry] ReadMetaFromConfig exception in {0}: {1}", file, ex.Message);
                        continue;
                    }
                    if (null == meta)
                    {
                        continue;
                    }

                    ret.Add(meta);
                }

                return ret;
            }
            catch (Exception ex)
            {
                // Any other failure, such as the directory listing throwing, discards all files
                // read so far and returns null.
                LogUtility.LogError("[EngineMetaRegistry] ReadMetaFromConfig exception: {0}\r\n{1}", ex.Message, ex.StackTrace);
                return null;
            }
        }

      
        /// <summary>
        /// 追加依赖项，并以各元数据名称合成资源标识
        /// </summary>
        /// <param name="metas"></param>
        private void AppendDependencies(ICollection<EngineMeta> metas)
        {
            if (null == metas || metas.Count <= 0)
            {
                return;
            }

            List<string> codes = new List<string>();
            string compositeCode = string.Empty;          // 合成标识

            foreach (var meta in metas)
            {
                // A meta without dependencies adds neither items nor its name to the composite
                // code.
                if (null == meta.Dependencies || meta.Dependencies.Length == 0)
                {
                    continue;
                }

                // A meta adds its name once it has any dependency entries, even if every item is
                // then skipped as null, invalid or duplicate.
                compositeCode += string.Format("{0}-", meta.Name);// 合成标识从项目标识开始

                foreach (var item in meta.Dependencies)
                {
                    if (null == item)
                    {
                        LogUtility.LogWarning("[EngineMetaRegistry] AppendDependencies warn: There is invalid item. meta name is {0}.", meta.Name);
                        continue;
                    }

                    if (!item.CheckIsValid())
                    {
                        LogUtility.LogWarning("[EngineMetaRegistry] AppendDependencies warn: The item for {0} is invalid. meta name is {1}.", item.Code, meta.Name);
                        continue;
                    }

                    // The first occurrence of a code wins, across all metas in file order; later
                    // copies are skipped with a warning.
                    if (codes.Contains(item.Code))      //已经记录该代码
                    {
                        LogUtility.LogWarning("[EngineMetaRegistry] AppendDependencies warn: There are duplicate items for {0}. meta name is {1}.", item.Code, meta.Name);
                        continue;
                    }

                    codes.Add(item.Code);

                    deps.Add(new NewModuleDependency(item));
                }
            }
            if (!string.IsNullOrEmpty(compositeCode))   // 额外标识
            {
                // E.g. metas A and B with dependencies build "A-B-"; Remove at the last '-' drops
                // the trailing separator, giving "A-B". ResourceCode was reset to null, and null
                // plus a string is that string.
                ResourceCode += string.Format("{0}", compositeCode.Remove(compositeCode.LastIndexOf("-")));
            }
        }

        /// <summary>
        /// 引擎元数据
        /// </summary>
        private class EngineMeta
        {
            /// <summary>
            /// 文件名
            /// </summary>
            [JsonProperty("Name")]
            public string Name { get; internal set; }

            /// <summary>
            /// 依赖信息列表
            /// </summary>
            [JsonProperty("Dependencies")]
            public NewModuleDependencyItem[] Dependencies { get; internal set; }
        }

    }
}
