/*
 * Downloads everything a module needs. Its dependency records are grouped by resource type, and
 * one batch subtask is added per type, plus an optional language-pack subtask. Each batch subtask
 * pairs a remote lookup with the matching download task, and as each finishes, its result
 * collection is routed by element type into the dependency info returned as this task's result.
 * The language-pack subtask is reported as not parallel; derived tasks start it through
 * StartSubsequentTasks once their main package finishes.
 */
using System;
using System.Collections.Generic;
using VLabInterface;
using VLabPlatform;
using System.IO;
using Newtonsoft.Json;

namespace VLabResource
{
    /// <summary>
    /// 下载实验模块依赖的资源的任务。
    /// </summary>
    class ModuleDepDownTask : CompositeTask
    {
        protected override object ResultData { get { return DepDownInfo; } }

        /// <summary>
        /// Derived tasks return their own info object here. ResultData and AddDepDownInfo both go
        /// through this property, so overriding it changes where results are stored and what the
        /// finished callback receives.
        /// </summary>
        protected virtual ModuleResDepDownInfo DepDownInfo { get { return depResInfo; } }

        private ModuleResDepDownInfo depResInfo = new ModuleResDepDownInfo();

        /// <summary>
        /// Used directly for a plain dependency list; a null or empty list fires the error callback
        /// and adds nothing.
        /// </summary>
        public ModuleDepDownTask(IVLabResContext context, ICollection<AbstractDependency> dependencies, int timeOut, string storeDir, Action<float> progressCallback = null, Action<object> finishedCallback = null, Action<ErrorInfo> errorCallback = null)
            : base(context, null, progressCallback, finishedCallback, errorCallback)
        {
            if (null == dependencies || dependencies.Count <= 0)
            {
                InvokeErrorCallback(new ErrorInfo(ErrorCode.ArgIsNullOrEmpty, "The dependencies can not be null or empty."));
                return;
            }

            AddDepDownTasks(dependencies, timeOut, storeDir);
        }

        /// <summary>
        /// Used by derived tasks, which add their own main task before calling the helpers below;
        /// no dependency check happens here.
        /// </summary>
        protected ModuleDepDownTask(IVLabResContext context, IEnumerable<ITask> subTasks, Action<float> progressCallback = null, Action<object> finishedCallback = null, Action<ErrorInfo> errorCallback = null)
            : base(context, subTasks, progressCallback, finishedCallback, errorCallback)
        {
        }

        /// <summary>
        /// Codes are grouped so each resource type needs one lookup for all its codes. For example,
        /// dependencies COMPONENT A, COMPONENT B and DRUG C give one ComponentsDownTask for [A, B]
        /// and one DrugsDownTask for [C]. Types not listed in the switch are dropped without error.
        /// </summary>
        protected void AddDepDownTasks(ICollection<AbstractDependency> depInfoList, int timeOut, string storeDir)
        {
            // 没有资源依赖，不需要添加任何下载项
            if (depInfoList == null || depInfoList.Count == 0)
                return;

            // 1. 分类
            List<string> cmpCodes = new List<string>();
            List<string> eqmCodes = new List<string>();
            List<string> drugCodes = new List<string>();
            List<string> instCodes = new List<string>();
            List<string> expTypeCodes = new List<string>();
            List<ResourceResItem> resItems = new List<ResourceResItem>();           

            foreach (var dep in depInfoList)
            {
                switch (dep.ResourceType)
                {
                    case "COMPONENT":
                        cmpCodes.Add(dep.Code);
                        break;
                    case "EQUIPMENT":
                        eqmCodes.Add(dep.Code);
                        break;
                    case "DRUG":
                        drugCodes.Add(dep.Code);
                        break;
                    case "EXP_INSTALLATION":
                        instCodes.Add(dep.Code);
                        break;
                    case "CHEMICAL_CONFIG":
                        expTypeCodes.Add(dep.Code);
                        break;

                    // Plain resources are requested by code and version, not by code alone.
                    case "RESOURCE": // 非模块类资源
                        resItems.Add(new ResourceResItem(dep.Code, dep.Version));
                        break;
                }
            }

            // 2. 分类构造不同资源的下载任务

            // 2.1 实验组件
            if (cmpCodes.Count > 0)
            {
                // The lookup task goes to the download task, which starts its downloads from the
                // lookup's finished callback. The code list goes too, so that missing codes can be
                // reported.
                var getCmpsTask = ModuleComponentRequestTask.RequestComponentsByCodes(context, priorityLevel, priority, timeOut, cmpCodes);
                AddTask(new ComponentsDownTask(context, getCmpsTask, cmpCodes, timeOut, storeDir));
            }

            // 2.2 设备
            if (eqmCodes.Count > 0)
            {
                var getEqmsTask = ModuleEquipmentRequestTask.RequestEquipmentsByCodes(context, priorityLevel, priority, timeOut, eqmCodes);
                AddTask(new EquipmentsDownTask(context, getEqmsTask, eqmCodes, timeOut, storeDir));
            }

            // 2.3 药品
            if (drugCodes.Count > 0)
            {
                var getDrugsTask = ModuleDrugRequestTask.RequestDrugsByCodes(context, priorityLevel, priority, timeOut, drugCodes);
                AddTask(new DrugsDownTask(context, getDrugsTask, drugCodes, timeOut, storeDir));
            }

            // 2.4 安装
            if (instCodes.Count > 0)
            {
                var getInstsTask = ModuleInstallationRequestTask.RequestInstallationsByCodes(context, priorityLevel, priority, timeOut, instCodes);
                AddTask(new InstallationsDownTask(context, getInstsTask, instCodes, timeOut, storeDir));
            }

            // 2.5 实验类型
            if (expTypeCodes.Count > 0)
            {
                // Config lookups take a single code, so they are gathered into one CompositeTask
                // whose collected answers ConfigsDownTask flattens.
                var getTypesTask = new CompositeTask(context);
                foreach (var tCode in expTypeCodes)
                {
                    var getTypeTask = ModuleConfigRequestTask.RequestConfigByCode(context, priorityLevel, priority, timeOut, tCode);
                    getTypesTask.AddTask(getTypeTask);
                }
                AddTask(new ConfigsDownTask(context, getTypesTask, expTypeCodes, timeOut, storeDir));
            }

            // 2.6 非模块类资源
            if (resItems.Count > 0)
            {
                var getResTask = ModuleResourceRequestTask.RequestResourcesByCodesForVersion(context, priorityLevel, priority, timeOut, resItems);
                AddTask(new ResourcesDownTask(context, getResTask, resItems, timeOut, storeDir));
            }
        }

        /// <summary>
        /// Adds a language-pack download for one module and is skipped entirely when the configured
        /// language is the Chinese default. The download task gets a check delegate that decides
        /// whether the file still needs fetching. Drugs additionally get a fallback that writes a
        /// language file from platform metadata.
        /// </summary>
        protected void AddLangPkgDownTask(string langPkgCode, string version, int timeOut, string storeDir, bool isForDrug = false)
        {
            var languageCode = context.Config.LanguageCode;

            // 1. 默认语言是中文的时候， 不需要加载语言包
            if (languageCode == ResCoreConfig.LANG_CODE_ZH_CN)
            {
                return;
            }

            // 2. 化学药品情况，利用数据库的数据来填写语言包的数据

            Action<object> resAction = null;
            if (isForDrug)
            {
                // Passed with the language request. Only a null response leads to building the
                // file locally from the drug's name in the platform data, and an unknown drug
                // writes nothing.
                resAction = (response) =>
                {
                    if(response == null)
                    { 
                        // 根据化学药品元数据创建语言包

                        var drugData = context.PlatCore.GetDrugByCode(langPkgCode);
                        if (drugData == null) return;

                        var meta = new DrugLanguageMeta();
                        meta.Name = drugData.Name;

                        var langFileName = string.Format("{0}.json", languageCode);
                        // For example, storeDir "/res", code "D1" and language "en" give
                        // "/res/D1<PublishStandalone>/Language/en.json".
                        var langFilePath = string.Format("{0}/{1}{2}/{3}/{4}", storeDir, langPkgCode, PlatformHelper.PublishStandalone, "Language", langFileName);

                        // A failure creating the folder or writing the file is logged and not
                        // rethrown.
                        try
                        {
                            var dir = Path.GetDirectoryName(langFilePath);
                            if (!Directory.Exists(dir))
                            {
                                Directory.CreateDirectory(dir);
                            }

                            string text = JsonConvert.SerializeObject(meta);
                            File.WriteAllText(langFilePath, text);

                            // 更新缓存存储
                            drugData.IsMetaDirty = true;
                        }
                        catch (Exception ex)
                        {
                            LogUtility.LogError("Create language file for {0} is error: {1}\r\n{2}", langPkgCode, ex.Message, ex.StackTrace);
                        }
                    }
                };
            }

            // 3. 实验组件的语言包情况
            var langRes = new LanguageResItem(langPkgCode, version);
            var reqLangTask = ModuleLanguageRequestTask.RequestLanguagePkg(context, priorityLevel, priority, timeOut, langRes, resAction);

            // 构建下载任务
            // The delegate decides whether the download is needed: true means the file is missing,
            // false means skip.
            var langPkgsTask = new LangPkgsDownTask(context, reqLangTask, new List<LanguageResItem>() { langRes }, timeOut, storeDir, isForDrug, () =>
            {
                // 检查语言文件是否存在？ 不存在才需要下载，否则无需执行下载任务
                string resUnzipDir = string.Format("{0}/{1}{2}/", storeDir, langPkgCode, PlatformHelper.PublishStandalone);
                // Only an existing resource folder with no language file yields true. With no
                // resource folder, or for non-drugs no Language folder, the delegate yields false.
                if (Directory.Exists(resUnzipDir) == false) return false;

                string langFilePath = string.Empty;
                if (isForDrug)
                {
                    // Drug packages locate their language file through the drug helper instead of
                    // the fixed Language/<code>.json layout.
                    langFilePath = NMDrugLanguagePkgHelper.GetLanguagePkgFile(resUnzipDir, languageCode);
                }
                else
                {
                    var langFileDir = string.Format("{0}/{1}/", resUnzipDir, "Language");
                    if (Directory.Exists(langFileDir) == false) return false;

                    var langFileName = string.Format("{0}.json", languageCode);
                    langFilePath = string.Format("{0}/{1}", langFileDir, langFileName);
                }

                if (File.Exists(langFilePath) == false)
                    return true;

                return false; // 文件存在则无需下载
            });

            AddTask(langPkgsTask);
        }

        /// <summary>
        /// 子任务顺序开始的特殊判断
        /// <para>当任务是语言包下载任务时，后续任务必须是在依赖资源下载成功之后执行，故返回 false。</para>
        /// </summary>
        protected override bool CheckCanRunParallel(ITask task)
        {
            // The base rules apply first. A LangPkgsDownTask is then always reported as not
            // parallel, so it is left for StartSubsequentTasks to start.
            if (false == base.CheckCanRunParallel(task))
                return false;

            if (task is LangPkgsDownTask)
                return false;

            return true;
        }

        protected override void SubTask_OnFinishedCallback(object data)
        {
            // Recording first means the dependency info already holds this result when the base
            // handler runs.
            AddDepDownInfo(data);

            base.SubTask_OnFinishedCallback(data);
        }

        /// <summary>
        /// Each batch task finishes with a list of its own info type, so the element type picks the
        /// matching AppendInfos overload; data matching none of these types is ignored.
        /// </summary>
        protected void AddDepDownInfo(object data)
        {
            if (data is ICollection<ComponentInfo>)
            {
                DepDownInfo.depResInfo.AppendInfos(data as ICollection<ComponentInfo>);
            }
            else if (data is ICollection<EquipmentInfo>)
            {
                DepDownInfo.depResInfo.AppendInfos(data as ICollection<EquipmentInfo>);
            }
            else if (data is ICollection<DrugResInfo>)
            {
                DepDownInfo.depResInfo.AppendInfos(data as ICollection<DrugResInfo>);
            }
            else if (data is ICollection<InstallationInfo>)
            {
                DepDownInfo.depResInfo.AppendInfos(data as ICollection<InstallationInfo>);
            }
            else if (data is ICollection<ConfigResInfo>)
            {
                DepDownInfo.depResInfo.AppendInfos(data as ICollection<ConfigResInfo>);
            }
            else if (data is ICollection<ResourceInfo>)
            {
                DepDownInfo.depResInfo.AppendInfos(data as ICollection<ResourceInfo>);
            }
            else if (data is ICollection<LanguagePkgInfo>)
            {
                DepDownInfo.depResInfo.AppendInfos(data as ICollection<LanguagePkgInfo>);
            }
        }

        protected void StartSubsequentTasks()
        {
            // Starts every LangPkgsDownTask among the subtasks; other subtasks are not touched
            // here.
            foreach (var task in tasks)
            {
                if (task is LangPkgsDownTask)
                    task.Start();
            }
        }
    }
}
