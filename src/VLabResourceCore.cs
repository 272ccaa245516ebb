/*
 * Acts as the front end of the resource core. It checks caller arguments, builds request and
 * download tasks, and queues them on a task manager, returning each task's GUID as a handle. Most
 * asynchronous methods follow one pattern. Bad input goes synchronously to the error callback and
 * null is returned. Otherwise an inner request task with null callbacks is wrapped by a download
 * task that consumes its result, and only the queued outer task carries the caller's callbacks.
 * Its untyped result is cast to the caller's type. The Get methods read the platform core's local
 * data synchronously. The Update and Switch methods write the local config first and then forward
 * the change to that core. The constructor must run before everything else.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using LitJson;
using Ionic.Zip;
using VLab.WebRquest;
using VLabInterface;
using VLabPlatform;
using VLabPlatform.Single;

namespace VLabResource
{
    /// <summary>
    /// Serves both as the public resource-core interface and as the context handed to tasks. Every
    /// task built here gets this object as its first argument. Through it, tasks reach the platform
    /// core, the task managers, the web-request manager and the file cache.
    /// </summary>
    internal class VLabResourceCore : IVLabResourceCore, IVLabResContext
    {
        #region Field

        /// <summary>
        /// Settings loaded from Config.CfgFilePath. They supply the component, equipment,
        /// engine-meta and service config paths. UpdateConfig refreshes this object in place and
        /// then reads those paths again, so the registries and the platform core follow whichever
        /// settings file was loaded last.
        /// </summary>
        private ResCfgSettings cfg;

        #endregion

        #region Property

        /// <summary>
        /// 获取核心中心的配置
        /// </summary>
        /// <value>核心中心的配置.</value>
        public ResCoreConfig Config { get; private set; }

        /// <summary>
        /// 构件初始化注册表
        /// </summary>
        public CompEquipRegistry EquipRegistry { get; }

        /// <summary>
        /// 引擎元数据注册表
        /// </summary>
        public EngineMetaRegistry EngineRegistry { get; }

        #endregion

        #region IVLabResContext

        /// <summary>
        /// Platform core built in the constructor from the web-request manager and a
        /// PlatCoreConfig. All Get, Update and SwitchLanguage methods forward to it. Because the
        /// setter is public, a caller can replace the core those methods reach.
        /// </summary>
        public IVLabPlatformCore PlatCore { get; set; }

        /// <summary>
        /// The queue used by AddTask and by every task-control method in the last region. The
        /// setter is public. Each of those methods checks it for null and then returns false or 0,
        /// or does nothing, instead of calling through.
        /// </summary>
        public ITaskManager TaskMr { get; set; }

        /// <summary>
        /// Taken from the IntMndDownTaskManager singleton. No method in this class calls it; it is
        /// only exposed to tasks through the context interface.
        /// </summary>
        public IIntMndDownTaskManager MndTaskMr { get; private set; }

        /// <summary>
        /// Web-request manager singleton. It is passed to VLabPlatformFactory.CreateCore, so the
        /// constructor must assign it before the platform core is created.
        /// </summary>
        public IWebRquestMrCore WebRquestMr { get; private set; }

        /// <summary>
        /// File cache rooted at Config.ShareCachePath. It is set once in the constructor and has no
        /// setter, so tasks always see the cache created with the core.
        /// </summary>
        public IFileCache Cache { get; }

        #endregion

        #region Constructor

        /// <summary>
        /// The order of steps matters. Config must exist before cfg reads its CfgFilePath. cfg must
        /// be loaded before the registries and the service config path read from it. WebRquestMr
        /// must be set before CreateCore receives it. The given config is not checked here; any
        /// problem shows up in the constructors and factory called below.
        /// </summary>
        public VLabResourceCore(ResCoreConfig resCenterConfig)
        {
            // Builds this core's own ResCoreConfig from the argument. UpdatePlayerVersion,
            // UpdateEngineVersion and SwitchLanguage later change this object, not the argument.
            Config = new ResCoreConfig(resCenterConfig);
            // The settings path comes from Config, so this line has to follow the one above.
            cfg = new ResCfgSettings(Config.CfgFilePath);

            // Both registries take their paths from cfg. UpdateConfig later refreshes them with
            // the same cfg properties after cfg itself has been reloaded.
            EquipRegistry = new CompEquipRegistry(cfg.NewCompCfgPath, cfg.NewEquipCfgPath);
            EngineRegistry = new EngineMetaRegistry(cfg.EngineMetaPath);

            // The task manager and the intermittent download manager come from Singleton instances
            // rather than being constructed for this core.
            TaskMr = Singleton<TaskManager>.Instance;
            MndTaskMr = Singleton<IntMndDownTaskManager>.Instance;
            // This Singleton class lives in the VLab.WebRquest.Single namespace, not in
            // VLabPlatform.Single like the two above, so the full name is spelled out.
            WebRquestMr = VLab.WebRquest.Single.Singleton<WebRquestMrCore>.Instance;

            Cache = new FileCache(Config.ShareCachePath);

            // Gathers the platform core's settings. The service config path comes from cfg. The
            // resource path, player and engine versions, language, service platform, run-time mode
            // and resource quality come from Config.
            var coreConfig = new PlatCoreConfig(
                cfg.ServiceCfgPath,
                Config.ResourcePath,
                Config.PlayerVersion,
                Config.EngineVersion,
                Config.LanguageCode,
                Config.ServicePlatform,
                Config.RunTimeMode,
                Config.ResourceQuality
            );
            // The factory gets the web-request manager assigned above and the config just built.
            // From here on, every Get and Update call goes through the returned core.
            PlatCore = VLabPlatformFactory.CreateCore(WebRquestMr, coreConfig);
        }

        #endregion

        /// <summary>
        /// 检查所有相关资源在课程 xml 路径
        /// 检查资源元数据是否存在，存在网站则对比 MD5 值
        /// 与检查更新功能与下载功能不一样
        /// </summary>
        public bool CheckAllResForCourseIntact(string coursePath)
        {
            // Runs synchronously and creates no task. A missing course file is logged and reported
            // as a false return, not through any callback.
            if (!File.Exists(coursePath))
            {
                LogUtility.LogError("Can not find the course file at the path {0}", coursePath);
                return false;
            }
            // Reads the dependent resources listed in the course file. A null or empty list means
            // there is nothing to check, so the course counts as intact and true is returned.
            var resList = RaldeDorFileHelper.GetDepResFromLabFile(coursePath);
            if (resList == null || resList.Count <= 0)
            {
                return true;
            }
            // The recursive check receives this core as context and the resource list. Its boolean
            // result is returned directly.
            return RaldeDorResHelper.CheckResIntactRecursive(this, resList);
        }

        /// <summary>
        /// 检查所有相关资源在课程 xml 路径
        /// 检查资源元数据是否存在，存在网站则对比 MD5 值
        /// 与检查更新功能与下载功能不一样
        /// </summary>
        public string CheckAllResForCourseUpdate(
            int priorityLevel,
            PeerPriority priority,
            int timeOut,
            string coursePath,
            Action<bool> finishedCallback = null,
            Action<ErrorInfo> errorCallback = null
        )
        {
            // Unlike the intact check, a missing course file is reported to the error callback as
            // InvalidParameter. Null is returned, so the caller has no task GUID to track.
            if (!File.Exists(coursePath))
            {
                var msg = string.Format("Can not find the course file at the path {0}", coursePath);
                DelegateHelper.InvokeAction(errorCallback, new ErrorInfo(ErrorCode.InvalidParameter, msg));
                return null;
            }

            // This request task is queued directly and gets the caller's error callback. Its
            // finished lambda casts the untyped result to ModuleResourcesData and reduces it to
            // one update flag, so the caller never receives the resource data itself.
            CourseAllResRequestTask reqTask =
                new CourseAllResRequestTask(
                    this,
                    coursePath,
                    timeOut,
                    (data) =>
                    {
                        var allResDown = data as ModuleResourcesData;
                        // The cast uses 'as', so a result of any other type reaches
                        // CheckResUpdateRecursive as null rather than throwing here.
                        var updateFlag = RaldeDorResHelper.CheckResUpdateRecursive(allResDown);
                        DelegateHelper.InvokeAction(finishedCallback, updateFlag);
                    },
                    errorCallback
                );

            // Queued with the caller's priority level and peer priority. The GUID returned next is
            // the handle for PauseTask, ResumeTask, RemoveTask, SetTaskPriority and the callback
            // methods.
            AddTask(reqTask, priorityLevel, priority);

            return reqTask.GUID;
        }

        /// <summary>
        /// 下载课程的所有相关资源
        /// </summary>
        public string DownloadAllResForCourse(
            int priorityLevel,
            PeerPriority priority,
            int timeOut,
            string coursePath,
            Action<float> progressCallback = null,
            Action<ModuleDepResDownInfo> finishedCallback = null,
            Action<ErrorInfo> errorCallback = null
        )
        {
            // Same missing-file handling as the update check: the error callback runs before null
            // is returned.
            if (!File.Exists(coursePath))
            {
                var msg = string.Format("Can not find the course file at the path {0}", coursePath);
                DelegateHelper.InvokeAction(errorCallback, new ErrorInfo(ErrorCode.InvalidParameter, msg));
                return null;
            }

            // This request task gets null callbacks. It only produces the module resource data for
            // the download task below, which is the task that gets queued and carries the caller's
            // callbacks.
            var reqTask =
                new CourseAllResRequestTask(
                    this,
                    coursePath,
                    timeOut,
                    null,
                    null
                );

            // The download task receives the request task itself. It is given null where other
            // download tasks take a list of codes, and saves under Config.ResourcePath. Its result
            // is cast to ModuleDepResDownInfo before the caller's callback runs.
            var downTask =
                new ModuleResDownTask(
                    this,
                    reqTask,
                    null,
                    timeOut,
                    Config.ResourcePath,
                    progressCallback,
                    (data) =>
                    {
                        ModuleDepResDownInfo res = data as ModuleDepResDownInfo;
                        DelegateHelper.InvokeAction(finishedCallback, res);
                    },
                    errorCallback
                );

            // Only the download task is queued, so the returned GUID identifies it and not the
            // inner request task.
            AddTask(downTask, priorityLevel, priority);

            return downTask.GUID;
        }

        /// <summary>
        /// 下载纯文件
        /// </summary>
        public string DownloadPureFile(
            int priorityLevel,
            PeerPriority priority,
            int timeOut,
            string url,
            string saveFile,
            string md5Hash = null,
            Action<float> progressCallback = null,
            Action<PureFileInfo> finishedCallback = null,
            Action<ErrorInfo> errorCallback = null
        )
        {
            // url is checked before saveFile, and the first empty one is the only error reported.
            // md5Hash may be null and is passed on without any check here.
            if (string.IsNullOrEmpty(url))
            {
                ErrorInfo err = new ErrorInfo(ErrorCode.InvalidParameter, "The url can not less than 0.");
                DelegateHelper.InvokeAction(errorCallback, err);
                return null;
            }
            if (string.IsNullOrEmpty(saveFile))
            {
                ErrorInfo err = new ErrorInfo(ErrorCode.InvalidParameter, "The saveFile can not less than 0.");
                DelegateHelper.InvokeAction(errorCallback, err);
                return null;
            }
            // No metadata request is needed: the task gets the URL and the target path directly.
            // Its result is cast to PureFileInfo before the caller's callback runs.
            PureFileDownTask downTask =
                new PureFileDownTask(this, url, timeOut, saveFile, md5Hash, progressCallback,
                                     (data) => DelegateHelper.InvokeAction(finishedCallback, data as PureFileInfo),
                                     errorCallback);
            AddTask(downTask, priorityLevel, priority);
            return downTask.GUID;
        }

        #region IVLabResourceCore

        /// <summary>
        /// 修改资源核心中心的配置
        /// </summary>
        /// <param name="cfgPath">配置文件的路径.</param>
        public void UpdateConfig(string cfgPath)
        {
            // The order of steps matters. cfg must first reload from cfgPath; only then are its
            // paths valid for the registries and the platform core. Config.CfgFilePath is not
            // changed, so a later core built from Config would still read the old file.
            cfg.Refresh(cfgPath);
            EquipRegistry.Refresh(cfg.NewCompCfgPath, cfg.NewEquipCfgPath);
            EngineRegistry.Refresh(cfg.EngineMetaPath);

            // The platform core receives only the new service config path. The versions, language
            // and other values it was built with are not sent again.
            PlatCore.UpdateConfig(cfg.ServiceCfgPath);
        }

        /// <summary>
        /// 修改资源核心中心的播放器版本号
        /// </summary>
        /// <param name="playerVersion">播放器版本号.</param>
        public void UpdatePlayerVersion(string playerVersion)
        {
            // Config is written first, and the platform core then gets the value read back from
            // Config, so both hold the same version string.
            Config.PlayerVersion = playerVersion;

            PlatCore.UpdatePlayerVersion(Config.PlayerVersion);
        }

        /// <summary>
        /// 修改资源核心中心的引擎版本号
        /// </summary>
        /// <param name="engineVersion">引擎版本号.</param>
        public void UpdateEngineVersion(string engineVersion)
        {
            // Same two steps as the player version: Config is updated, then the platform core gets
            // the stored value.
            Config.EngineVersion = engineVersion;

            PlatCore.UpdateEngineVersion(Config.EngineVersion);
        }

        /// <summary>
        /// 切换资源核心中心的语言编码
        /// </summary>
        /// <returns><c>true</c>, if language was switched, <c>false</c> otherwise.</returns>
        /// <param name="languageCode">语言编码.</param>
        public bool SwitchLanguage(string languageCode)
        {
            // Config.SetLanguage decides whether the code is accepted. On false, nothing is
            // forwarded and the platform core keeps its current language.
            if (!Config.SetLanguage(languageCode))
            {
                return false;
            }

            // Sends Config.LanguageCode, not the argument, so the platform core gets the value as
            // SetLanguage stored it.
            PlatCore.SwitchLanguage(Config.LanguageCode);
            return true;
        }

        #endregion

        #region ModuleEquipment 获取装备与器材

        /// <summary>
        /// 向服务请求所有有效的装备与器材
        /// </summary>
        public string RequestAllEquipments(
            int priorityLevel,
            PeerPriority priority,
            int timeOut,
            ICollection<string> tags,
            string keyword,
            Action<ICollection<ModuleEquipmentData>> finishedCallback = null,
            Action<ErrorInfo> errorCallback = null
        )
        {
            // Nothing is checked here: tags and keyword go to the factory as given, null included.
            // The factory receives the priority values, and the same values are used again when
            // AddTask queues the task.
            var reqTask =
                ModuleEquipmentRequestTask.RequestAllEquipments(
                    this,
                    priorityLevel,
                    priority,
                    timeOut,
                    tags,
                    keyword,
                    (data) => DelegateHelper.InvokeAction(finishedCallback, data as ICollection<ModuleEquipmentData>),
                    errorCallback
                );

            AddTask(reqTask, priorityLevel, priority);

            return reqTask.GUID;
        }

        /// <summary>
        /// 根据指定页的大小向服务请求全部的有效装备与器材
        /// </summary>
        public string RequestAllEquipmentsByPage(
            int priorityLevel,
            PeerPriority priority,
            int timeOut,
            ICollection<string> tags,
            string keyword,
            uint pageIndex,
            uint pageSize,
            Action<ModuleEquipmentDataList> finishedCallback = null,
            Action<ErrorInfo> errorCallback = null
        )
        {
            // pageIndex and pageSize are unsigned, so a negative value cannot be passed. A zero
            // page size is not rejected here and goes to the task as given.
            var reqTask =
                ModuleEquipmentRequestTask.RequestAllEquipmentsByPage(
                    this,
                    priorityLevel,
                    priority,
                    timeOut,
                    tags,
                    keyword,
                    pageIndex,
                    pageSize,
                    (data) => DelegateHelper.InvokeAction(finishedCallback, data as ModuleEquipmentDataList),
                    errorCallback
                );

            AddTask(reqTask, priorityLevel, priority);

            return reqTask.GUID;
        }

        /// <summary>
        /// 向服务请求指定的装备与器材
        /// </summary>
        public string RequestEquipmentsByCodes(
            int priorityLevel,
            PeerPriority priority,
            int timeOut,
            ICollection<string> equipCodes,
            Action<ICollection<ModuleEquipmentData>> finishedCallback = null,
            Action<ErrorInfo> errorCallback = null
        )
        {
            // A null or empty collection is rejected first. Each code is then checked, and the
            // loop stops at the first null or empty one; for example, {"A", ""} fails on the
            // second item. In both cases the error callback runs before null is returned and no
            // task exists.
            if (equipCodes == null || equipCodes.Count <= 0)
            {
                ErrorInfo err =
                    new ErrorInfo(ErrorCode.InvalidParameter, "The equipCodes can not be null.");
                DelegateHelper.InvokeAction(errorCallback, err);
                return null;
            }
            foreach (var code in equipCodes)
            {
                if (string.IsNullOrEmpty(code))
                {
                    ErrorInfo err =
                        new ErrorInfo(ErrorCode.InvalidParameter, "The item of equipCodes can not be null.");
                    DelegateHelper.InvokeAction(errorCallback, err);
                    return null;
                }
            }
            // The code collection goes to the factory as given. Duplicate codes are not removed
            // here.
            var reqTask =
                ModuleEquipmentRequestTask.RequestEquipmentsByCodes(
                    this,
                    priorityLevel,
                    priority,
                    timeOut,
                    equipCodes,
                    (data) => DelegateHelper.InvokeAction(finishedCallback, data as ICollection<ModuleEquipmentData>),
                    errorCallback
                );

            AddTask(reqTask, priorityLevel, priority);

            return reqTask.GUID;
        }

        /// <summary>
        /// 向服务请求指定分类的装备与器材
        /// </summary>
        public string RequestClassifyEquipments(
            int priorityLevel,
            PeerPriority priority,
            int timeOut,
            ICollection<string> classificates,
            Action<ICollection<ModuleEquipmentData>> finishedCallback = null,
            Action<ErrorInfo> errorCallback = null
        )
        {
            // Same two-stage check as the by-codes request, applied to the classification names:
            // the collection first, then each name.
            if (classificates == null || classificates.Count <= 0)
            {
                ErrorInfo err =
                    new ErrorInfo(ErrorCode.InvalidParameter, "The equipCodes can not be null.");
                DelegateHelper.InvokeAction(errorCallback, err);
                return null;
            }
            foreach (var code in classificates)
            {
                if (string.IsNullOrEmpty(code))
                {
                    ErrorInfo err =
                        new ErrorInfo(ErrorCode.InvalidParameter, "The item of classificates can not be null.");
                    DelegateHelper.InvokeAction(errorCallback, err);
                    return null;
                }
            }
            var reqTask =
                ModuleEquipmentRequestTask.RequestClassifyEquipments(
                    this,
                    priorityLevel,
                    priority,
                    timeOut,
                    classificates,
                    (data) => DelegateHelper.InvokeAction(finishedCallback, data as ICollection<ModuleEquipmentData>),
                    errorCallback
                );

            AddTask(reqTask, priorityLevel, priority);

            return reqTask.GUID;
        }

        /// <summary>
        /// 获取本地已缓存的全部有效装备与器材
        /// 需要先调用请求接口从服务请求
        /// </summary>
        public ICollection<ModuleEquipmentData> GetAllEquipments()
        {
            // Reads the platform core's local data synchronously. No task is created and nothing
            // is queued.
            return PlatCore.GetAllEquipments();
        }

        /// <summary>
        /// 获取本地已缓存的指定分类装备与器材
        /// 需要先调用请求接口从服务请求
        /// </summary>
        public ICollection<ModuleEquipmentData> GetClassifiedEquipments(string classificate)
        {
            // Looks up a single classification in the platform core's local data.
            return PlatCore.GetClassifiedEquipments(classificate);
        }

        /// <summary>
        /// 获取本地已缓存的指定分类集合下的装备与器材
        /// 需要先调用请求接口从服务请求
        /// </summary>
        public ICollection<ModuleEquipmentData> GetClassifiedEquipments(ICollection<string> classificates)
        {
            // Takes a set of classifications and forwards the whole collection in one call,
            // without checking it.
            return PlatCore.GetClassifiedEquipments(classificates);
        }

        /// <summary>
        /// 根据节点 code 获取本地已缓存的装备与器材信息
        /// </summary>
        public ICollection<ModuleEquipmentData> GetEquipmentsByCodes(ICollection<string> equipCodes)
        {
            // Looks up several equipment codes at once in the platform core's local data. No
            // argument check is made here.
            return PlatCore.GetEquipmentsByCodes(equipCodes);
        }

        /// <summary>
        /// 根据节点 code 获取本地已缓存的装备与器材信息
        /// </summary>
        public ModuleEquipmentData GetEquipmentByCode(string equipCode)
        {
            // Looks up one equipment code in the platform core's local data.
            return PlatCore.GetEquipmentByCode(equipCode);
        }

        /// <summary>
        /// 根据节点 id 获取本地已缓存的装备与器材信息
        /// 请使用 GetEquipmentByCode 代替
        /// </summary>
        [Obsolete("Only work for Module101 platform.")]
        public ModuleEquipmentData GetEquipmentByID(int equipID)
        {
            // Two-step lookup. The platform core first maps the numeric ID to an equipment code,
            // and that code is then passed to GetEquipmentByCode.
            var equipCode = PlatCore.GetEquipCodeByID(equipID);
            return PlatCore.GetEquipmentByCode(equipCode);
        }

        /// <summary>
        /// 获取装备与器材的元数据
        /// </summary>
        public AbstractEquipmentMetaData GetEquipmentMetaDataByCode(string equipCode)
        {
            // Returns the abstract metadata for a code from the platform core, not the
            // ModuleEquipmentData record.
            return PlatCore.GetEquipmentMetaDataByCode(equipCode);
        }

        /// <summary>
        /// 获取装备与器材的元数据
        /// 请使用 GetEquipmentMetaDataByCode 代替
        /// </summary>
        [Obsolete("Only work for Module101 platform.")]
        public AbstractEquipmentMetaData GetEquipmentMetaDataByID(int equipID)
        {
            // Same ID-to-code mapping as GetEquipmentByID, followed by the metadata lookup.
            var equipCode = PlatCore.GetEquipCodeByID(equipID);
            return PlatCore.GetEquipmentMetaDataByCode(equipCode);
        }

        #endregion

        #region ModuleComponent 获取模型构件

        /// <summary>
        /// 向服务请求所有的需要初始化的构件
        /// </summary>
        public string RequestAllComponents(
            int priorityLevel,
            PeerPriority priority,
            int timeOut,
            string classificate,
            Action<ICollection<ModuleComponentData>> finishedCallback = null,
            Action<ErrorInfo> errorCallback = null
        )
        {
            // classificate is not checked here, unlike in DownloadComponentsByClassify, so a null
            // or empty value goes to the factory as given.
            var reqTask =
                ModuleComponentRequestTask.RequestAllComponents(
                    this,
                    priorityLevel,
                    priority,
                    timeOut,
                    classificate,
                    (data) => DelegateHelper.InvokeAction(finishedCallback, data as ICollection<ModuleComponentData>),
                    errorCallback
                );

            AddTask(reqTask, priorityLevel, priority);

            return reqTask.GUID;
        }

        /// <summary>
        /// 根据指定页的大小向服务请求全部需要初始化的构件
        /// </summary>
        public string RequestAllComponentsByPage(
            int priorityLevel,
            PeerPriority priority,
            int timeOut,
            string classificate,
            uint pageIndex,
            uint pageSize,
            Action<ModuleComponentDataList> finishedCallback = null,
            Action<ErrorInfo> errorCallback = null
        )
        {
            // Paged form of the request above. The page values are passed through unchecked, and
            // the result is cast to ModuleComponentDataList.
            var reqTask =
                ModuleComponentRequestTask.RequestAllComponentsByPage(
                    this,
                    priorityLevel,
                    priority,
                    timeOut,
                    classificate,
                    pageIndex,
                    pageSize,
                    (data) => DelegateHelper.InvokeAction(finishedCallback, data as ModuleComponentDataList),
                    errorCallback
                );

            AddTask(reqTask, priorityLevel, priority);

            return reqTask.GUID;
        }

        /// <summary>
        /// 向服务请求指定的构件
        /// </summary>
        public string RequestComponentsByCodes(
            int priorityLevel,
            PeerPriority priority,
            int timeOut,
            ICollection<string> compCodes,
            Action<ICollection<ModuleComponentData>> finishedCallback = null,
            Action<ErrorInfo> errorCallback = null
        )
        {
            // Same validation as the other by-codes requests: first the collection, then each
            // code.
            if (compCodes == null || compCodes.Count <= 0)
            {
                ErrorInfo err =
                    new ErrorInfo(ErrorCode.InvalidParameter, "The compCodes can not be null.");
                DelegateHelper.InvokeAction(errorCallback, err);
                return null;
            }
            foreach (var code in compCodes)
            {
                if (string.IsNullOrEmpty(code))
                {
                    ErrorInfo err =
                        new ErrorInfo(ErrorCode.InvalidParameter, "The item of compCodes can not be null.");
                    DelegateHelper.InvokeAction(errorCallback, err);
                    return null;
                }
            }
            // The codes go to the factory as given. DownloadComponentsByCodes builds the same
            // request with null callbacks as input for its download task.
            var reqTask =
                ModuleComponentRequestTask.RequestComponentsByCodes(
                    this,
                    priorityLevel,
                    priority,
                    timeOut,
                    compCodes,
                    (data) => DelegateHelper.InvokeAction(finishedCallback, data as ICollection<ModuleComponentData>),
                    errorCallback
                );

            AddTask(reqTask, priorityLevel, priority);

            return reqTask.GUID;
        }

        /// <summary>
        /// 获取本地已缓存的全部模型构件
        /// 需要先调用请求接口从服务请求
        /// </summary>
        public ICollection<ModuleComponentData> GetAllComponents()
        {
            // Synchronous read of the platform core's local component data.
            return PlatCore.GetAllComponents();
        }

        /// <summary>
        /// 获取本地已缓存的指定分类的模型构件
        /// 需要先调用请求接口从服务请求
        /// </summary>
        public ICollection<ModuleComponentData> GetClassifiedComponent(string classificate)
        {
            // Forwards to the platform core's GetClassifiedComponents, which has a plural name.
            return PlatCore.GetClassifiedComponents(classificate);
        }

        /// <summary>
        /// 根据节点 code 获取本地已缓存的模型构件信息
        /// </summary>
        public ICollection<ModuleComponentData> GetComponentsByCodes(ICollection<string> compCodes)
        {
            // Forwards the code collection to the platform core without checking it.
            return PlatCore.GetComponentsByCodes(compCodes);
        }

        /// <summary>
        /// 根据节点 code 获取本地已缓存的模型构件信息
        /// </summary>
        public ModuleComponentData GetComponentByCode(string compCode)
        {
            // Single-code lookup in the platform core's local component data.
            return PlatCore.GetComponentByCode(compCode);
        }

        /// <summary>
        /// 根据节点 id 获取本地已缓存的模型构件信息
        /// 请使用 GetComponentByCode 代替
        /// </summary>
        [Obsolete("Only work for Module101 platform.")]
        public ModuleComponentData GetComponentByID(int compID)
        {
            // The ID is mapped through the platform core's GetEquipCodeByID, and the resulting
            // code is then looked up among the components.
            var compCode = PlatCore.GetEquipCodeByID(compID);
            return PlatCore.GetComponentByCode(compCode);
        }

        #endregion

        #region ModuleResource 获取模型贴图资源

        /// <summary>
        /// 向服务请求指定类型的所有贴图等资源
        /// </summary>
        public string RequestAllResources(
            int priorityLevel,
            PeerPriority priority,
            int timeOut,
            string resType,
            Action<ICollection<ModuleResourceData>> finishedCallback = null,
            Action<ErrorInfo> errorCallback = null
        )
        {
            // Unlike the equipment and component requests, the resource type is required here. An
            // empty type is rejected before any task exists.
            if (string.IsNullOrEmpty(resType))
            {
                ErrorInfo err =
                    new ErrorInfo(ErrorCode.InvalidParameter, "The resType can not be null.");
                DelegateHelper.InvokeAction(errorCallback, err);
                return null;
            }
            var reqTask =
                ModuleResourceRequestTask.RequestAllResources(
                    this,
                    priorityLevel,
                    priority,
                    timeOut,
                    resType,
                    (data) => DelegateHelper.InvokeAction(finishedCallback, data as ICollection<ModuleResourceData>),
                    errorCallback
                );

            AddTask(reqTask, priorityLevel, priority);

            return reqTask.GUID;
        }

        /// <summary>
        /// 根据指定页的大小向服务请求全部指定类型的的贴图等资源结果
        /// </summary>
        public string RequestAllResourcesByPage(
            int priorityLevel,
            PeerPriority priority,
            int timeOut,
            string resType,
            uint pageIndex,
            uint pageSize,
            Action<ModuleResourceDataList> finishedCallback = null,
            Action<ErrorInfo> errorCallback = null
        )
        {
            // Same resType check as the non-paged request. The page values are passed through
            // unchecked.
            if (string.IsNullOrEmpty(resType))
            {
                ErrorInfo err =
                    new ErrorInfo(ErrorCode.InvalidParameter, "The resType can not be null.");
                DelegateHelper.InvokeAction(errorCallback, err);
                return null;
            }
            var reqTask =
                ModuleResourceRequestTask.RequestAllResourcesByPage(
                    this,
                    priorityLevel,
                    priority,
                    timeOut,
                    resType,
                    pageIndex,
                    pageSize,
                    (data) => DelegateHelper.InvokeAction(finishedCallback, data as ModuleResourceDataList),
                    errorCallback
                );

            AddTask(reqTask, priorityLevel, priority);

            return reqTask.GUID;
        }

        /// <summary>
        /// 向服务请求指定的贴图等资源
        /// </summary>
        public string RequestResourcesByCodes(
            int priorityLevel,
            PeerPriority priority,
            int timeOut,
            ICollection<string> resCodes,
            Action<ICollection<ModuleResourceData>> finishedCallback = null,
            Action<ErrorInfo> errorCallback = null
        )
        {
            // The collection, then each code, must be non-empty before the request task is built.
            if (resCodes == null || resCodes.Count <= 0)
            {
                ErrorInfo err =
                    new ErrorInfo(ErrorCode.InvalidParameter, "The resCodes can not be null.");
                DelegateHelper.InvokeAction(errorCallback, err);
                return null;
            }
            foreach (var code in resCodes)
            {
                if (string.IsNullOrEmpty(code))
                {
                    ErrorInfo err =
                        new ErrorInfo(ErrorCode.InvalidParameter, "The item of resCodes can not be null.");
                    DelegateHelper.InvokeAction(errorCallback, err);
                    return null;
                }
            }
            var reqTask =
                ModuleResourceRequestTask.RequestResourcesByCodes(
                    this,
                    priorityLevel,
                    priority,
                    timeOut,
                    resCodes,
                    (data) => DelegateHelper.InvokeAction(finishedCallback, data as ICollection<ModuleResourceData>),
                    errorCallback
                );

            AddTask(reqTask, priorityLevel, priority);

            return reqTask.GUID;
        }

        /// <summary>
        /// 向服务请求指定的贴图等资源
        /// </summary>
        public string RequestResourceByCodeForVersion(
            int priorityLevel,
            PeerPriority priority,
            int timeOut,
            string resCode,
            string version,
            Action<ModuleResourceData> finishedCallback = null,
            Action<ErrorInfo> errorCallback = null
        )
        {
            // Both the code and the version must be non-empty. The code is checked first, so when
            // both are empty only the code error is reported.
            if (string.IsNullOrEmpty(resCode))
            {
                ErrorInfo err =
                    new ErrorInfo(ErrorCode.InvalidParameter, "The resCode can not be null.");
                DelegateHelper.InvokeAction(errorCallback, err);
                return null;
            }
            if (string.IsNullOrEmpty(version))
            {
                ErrorInfo err =
                    new ErrorInfo(ErrorCode.InvalidParameter, "The version can not be null.");
                DelegateHelper.InvokeAction(errorCallback, err);
                return null;
            }
            // The single result is cast to ModuleResourceData, not to a collection.
            var reqTask =
                ModuleResourceRequestTask.RequestResourceByCodeForVersion(
                    this,
                    priorityLevel,
                    priority,
                    timeOut,
                    resCode,
                    version,
                    (data) => DelegateHelper.InvokeAction(finishedCallback, data as ModuleResourceData),
                    errorCallback
                );

            AddTask(reqTask, priorityLevel, priority);

            return reqTask.GUID;
        }

        /// <summary>
        /// 向服务请求指定的贴图等资源
        /// </summary>
        public string RequestResourcesByCodesForVersion(
            int priorityLevel,
            PeerPriority priority,
            int timeOut,
            ICollection<ResourceResItem> requestItems,
            Action<ICollection<ModuleResourceData>> finishedCallback = null,
            Action<ErrorInfo> errorCallback = null
        )
        {
            // A null or empty collection is rejected first. Each item is then checked for null and
            // with its own CheckValid, and the first item that fails stops the loop.
            if (requestItems == null || requestItems.Count <= 0)
            {
                ErrorInfo err =
                    new ErrorInfo(ErrorCode.InvalidParameter, "The requestItems can not be null.");
                DelegateHelper.InvokeAction(errorCallback, err);
                return null;
            }
            foreach (var reqItem in requestItems)
            {
                if (reqItem == null || !reqItem.CheckValid())
                {
                    ErrorInfo err =
                        new ErrorInfo(ErrorCode.InvalidParameter, "The item of requestItems can not be null.");
                    DelegateHelper.InvokeAction(errorCallback, err);
                    return null;
                }
            }
            var reqTask =
                ModuleResourceRequestTask.RequestResourcesByCodesForVersion(
                    this,
                    priorityLevel,
                    priority,
                    timeOut,
                    requestItems,
                    (data) => DelegateHelper.InvokeAction(finishedCallback, data as ICollection<ModuleResourceData>),
                    errorCallback
                );

            AddTask(reqTask, priorityLevel, priority);

            return reqTask.GUID;
        }

        /// <summary>
        /// 获取本地已缓存的全部贴图等资源
        /// 需要先调用请求接口从服务请求
        /// </summary>
        public ICollection<ModuleResourceData> GetAllResources()
        {
            // Synchronous read of the platform core's local resource data.
            return PlatCore.GetAllResources();
        }

        /// <summary>
        /// 根据节点 code 获取本地已缓存的贴图等资源信息
        /// </summary>
        public ICollection<ModuleResourceData> GetResourcesByCodes(ICollection<string> resCodes)
        {
            // Forwards the code collection to the platform core without checking it.
            return PlatCore.GetResourcesByCodes(resCodes);
        }

        /// <summary>
        /// 根据节点 code 获取本地已缓存的贴图等资源信息
        /// </summary>
        public ModuleResourceData GetResourceByCode(string resCode)
        {
            // Single-code lookup in the platform core's local resource data.
            return PlatCore.GetResourceByCode(resCode);
        }

        #endregion

        #region ModuleInstallation 获取工艺流程

        /// <summary>
        /// 向服务请求所有有效的工艺流程
        /// </summary>
        public string RequestAllInstallations(
            int priorityLevel,
            PeerPriority priority,
            int timeOut,
            ICollection<string> tags,
            string keyword,
            Action<ICollection<ModuleInstallationData>> finishedCallback = null,
            Action<ErrorInfo> errorCallback = null
        )
        {
            // As with equipment, tags and keyword are not checked and may be null.
            var reqTask =
                ModuleInstallationRequestTask.RequestAllInstallations(
                    this,
                    priorityLevel,
                    priority,
                    timeOut,
                    tags,
                    keyword,
                    (data) => DelegateHelper.InvokeAction(finishedCallback, data as ICollection<ModuleInstallationData>),
                    errorCallback
                );

            AddTask(reqTask, priorityLevel, priority);

            return reqTask.GUID;
        }

        /// <summary>
        /// 根据指定页的大小向服务请求全部的有效工艺流程
        /// </summary>
        public string RequestAllInstallationsByPage(
            int priorityLevel,
            PeerPriority priority,
            int timeOut,
            ICollection<string> tags,
            string keyword,
            uint pageIndex,
            uint pageSize,
            Action<ModuleInstallationDataList> finishedCallback = null,
            Action<ErrorInfo> errorCallback = null
        )
        {
            // Paged form. The result is cast to ModuleInstallationDataList.
            var reqTask =
                ModuleInstallationRequestTask.RequestAllInstallationsByPage(
                    this,
                    priorityLevel,
                    priority,
                    timeOut,
                    tags,
                    keyword,
                    pageIndex,
                    pageSize,
                    (data) => DelegateHelper.InvokeAction(finishedCallback, data as ModuleInstallationDataList),
                    errorCallback
                );

            AddTask(reqTask, priorityLevel, priority);

            return reqTask.GUID;
        }

        /// <summary>
        /// 向服务请求指定的工艺流程
        /// </summary>
        public string RequestInstallationsByCodes(
            int priorityLevel,
            PeerPriority priority,
            int timeOut,
            ICollection<string> installCodes,
            Action<ICollection<ModuleInstallationData>> finishedCallback = null,
            Action<ErrorInfo> errorCallback = null
        )
        {
            // Codes are checked as a whole and then item by item before the request task is
            // created.
            if (installCodes == null || installCodes.Count <= 0)
            {
                ErrorInfo err =
                    new ErrorInfo(ErrorCode.InvalidParameter, "The installCodes can not be null.");
                DelegateHelper.InvokeAction(errorCallback, err);
                return null;
            }
            foreach (var code in installCodes)
            {
                if (string.IsNullOrEmpty(code))
                {
                    ErrorInfo err =
                        new ErrorInfo(ErrorCode.InvalidParameter, "The item of installCodes can not be null.");
                    DelegateHelper.InvokeAction(errorCallback, err);
                    return null;
                }
            }
            var reqTask =
                ModuleInstallationRequestTask.RequestInstallationsByCodes(
                    this,
                    priorityLevel,
                    priority,
                    timeOut,
                    installCodes,
                    (data) => DelegateHelper.InvokeAction(finishedCallback, data as ICollection<ModuleInstallationData>),
                    errorCallback
                );

            AddTask(reqTask, priorityLevel, priority);

            return reqTask.GUID;
        }

        #endregion

        #region ModuleDrug 获取药品事件

        /// <summary>
        /// 向服务请求所有有效的药品
        /// </summary>
        public string RequestAllDrugs(
            int priorityLevel,
            PeerPriority priority,
            int timeOut,
            ICollection<string> tags,
            string keyword,
            Action<ICollection<ModuleDrugData>> finishedCallback = null,
            Action<ErrorInfo> errorCallback = null
        )
        {
            // Tags and keyword go to the factory unchecked, as in the equipment and installation
            // requests.
            var reqTask =
                ModuleDrugRequestTask.RequestAllDrugs(
                    this,
                    priorityLevel,
                    priority,
                    timeOut,
                    tags,
                    keyword,
                    (data) => DelegateHelper.InvokeAction(finishedCallback, data as ICollection<ModuleDrugData>),
                    errorCallback
                );

            AddTask(reqTask, priorityLevel, priority);

            return reqTask.GUID;
        }

        /// <summary>
        /// 根据指定页的大小向服务请求全部的有效药品
        /// </summary>
        public string RequestAllDrugsByPage(
            int priorityLevel,
            PeerPriority priority,
            int timeOut,
            ICollection<string> tags,
            string keyword,
            uint pageIndex,
            uint pageSize,
            Action<ModuleDrugDataList> finishedCallback = null,
            Action<ErrorInfo> errorCallback = null
        )
        {
            // Paged drug request. The page values are not checked here.
            var reqTask =
                ModuleDrugRequestTask.RequestAllDrugsByPage(
                    this,
                    priorityLevel,
                    priority,
                    timeOut,
                    tags,
                    keyword,
                    pageIndex,
                    pageSize,
                    (data) => DelegateHelper.InvokeAction(finishedCallback, data as ModuleDrugDataList),
                    errorCallback
                );

            AddTask(reqTask, priorityLevel, priority);

            return reqTask.GUID;
        }

        /// <summary>
        /// 向服务请求指定的药品
        /// </summary>
        public string RequestDrugsByCodes(
            int priorityLevel,
            PeerPriority priority,
            int timeOut,
            ICollection<string> drugCodes,
            Action<ICollection<ModuleDrugData>> finishedCallback = null,
            Action<ErrorInfo> errorCallback = null
        )
        {
            // The same null, empty and per-item checks as the other by-codes requests.
            if (drugCodes == null || drugCodes.Count <= 0)
            {
                ErrorInfo err =
                    new ErrorInfo(ErrorCode.InvalidParameter, "The drugCodes can not be null.");
                DelegateHelper.InvokeAction(errorCallback, err);
                return null;
            }
            foreach (var code in drugCodes)
            {
                if (string.IsNullOrEmpty(code))
                {
                    ErrorInfo err =
                        new ErrorInfo(ErrorCode.InvalidParameter, "The item of drugCodes can not be null.");
                    DelegateHelper.InvokeAction(errorCallback, err);
                    return null;
                }
            }
            var reqTask =
                ModuleDrugRequestTask.RequestDrugsByCodes(
                    this,
                    priorityLevel,
                    priority,
                    timeOut,
                    drugCodes,
                    (data) => DelegateHelper.InvokeAction(finishedCallback, data as ICollection<ModuleDrugData>),
                    errorCallback
                );

            AddTask(reqTask, priorityLevel, priority);

            return reqTask.GUID;
        }

        /// <summary>
        /// 获取本地已缓存的全部药品
        /// 需要先调用请求接口从服务请求
        /// </summary>
        public ICollection<ModuleDrugData> GetAllDrugs()
        {
            // Synchronous read of the platform core's local drug data.
            return PlatCore.GetAllDrugs();
        }

        /// <summary>
        /// 获取本地已缓存的指定分类药品
        /// 需要先调用请求接口从服务请求
        /// </summary>
        public ICollection<ModuleDrugData> GetClassifiedDrugs(string classificate)
        {
            // Single-classification lookup, forwarded without a check.
            return PlatCore.GetClassifiedDrugs(classificate);
        }

        /// <summary>
        /// 根据节点 code 获取本地已缓存的药品信息
        /// </summary>
        public ICollection<ModuleDrugData> GetDrugsByCodes(ICollection<string> drugCodes)
        {
            // Forwards the code collection to the platform core without checking it.
            return PlatCore.GetDrugsByCodes(drugCodes);
        }

        /// <summary>
        /// 根据节点 code 获取本地已缓存的药品信息
        /// </summary>
        public ModuleDrugData GetDrugByCode(string drugCode)
        {
            // Single-code lookup in the platform core's local drug data.
            return PlatCore.GetDrugByCode(drugCode);
        }

        #endregion

        #region ModuleConfig 获取系统配置

        /// <summary>
        /// 向服务请求所有有效的配置
        /// </summary>
        public string RequestAllConfigs(
            int priorityLevel,
            PeerPriority priority,
            int timeOut,
            Action<ICollection<ModuleConfigData>> finishedCallback = null,
            Action<ErrorInfo> errorCallback = null
        )
        {
            // Takes no filter arguments, so there is nothing to check and a task is always built
            // and queued.
            var reqTask =
                ModuleConfigRequestTask.RequestAllConfigs(
                    this,
                    priorityLevel,
                    priority,
                    timeOut,
                    (data) => DelegateHelper.InvokeAction(finishedCallback, data as ICollection<ModuleConfigData>),
                    errorCallback
                );

            AddTask(reqTask, priorityLevel, priority);

            return reqTask.GUID;
        }

        /// <summary>
        /// 根据指定页的大小向服务请求全部的有效配置
        /// </summary>
        public string RequestAllConfigsByPage(
            int priorityLevel,
            PeerPriority priority,
            int timeOut,
            uint pageIndex,
            uint pageSize,
            Action<ModuleConfigDataList> finishedCallback = null,
            Action<ErrorInfo> errorCallback = null
        )
        {
            // Paged config request. The page values are not checked here.
            var reqTask =
                ModuleConfigRequestTask.RequestAllConfigsByPage(
                    this,
                    priorityLevel,
                    priority,
                    timeOut,
                    pageIndex,
                    pageSize,
                    (data) => DelegateHelper.InvokeAction(finishedCallback, data as ModuleConfigDataList),
                    errorCallback
                );

            AddTask(reqTask, priorityLevel, priority);

            return reqTask.GUID;
        }

        /// <summary>
        /// 向服务请求指定的系统配置
        /// </summary>
        public string RequestConfigByCode(
            int priorityLevel,
            PeerPriority priority,
            int timeOut,
            string configCode,
            Action<ICollection<ModuleConfigData>> finishedCallback = null,
            Action<ErrorInfo> errorCallback = null
        )
        {
            // Takes one code, but the finished callback receives a collection of ModuleConfigData.
            if (string.IsNullOrEmpty(configCode))
            {
                ErrorInfo err =
                    new ErrorInfo(ErrorCode.InvalidParameter, "The configCode can not be null.");
                DelegateHelper.InvokeAction(errorCallback, err);
                return null;
            }
            var reqTask =
                ModuleConfigRequestTask.RequestConfigByCode(
                    this,
                    priorityLevel,
                    priority,
                    timeOut,
                    configCode,
                    (data) => DelegateHelper.InvokeAction(finishedCallback, data as ICollection<ModuleConfigData>),
                    errorCallback
                );

            AddTask(reqTask, priorityLevel, priority);

            return reqTask.GUID;
        }

        /// <summary>
        /// 获取本地已缓存的全部配置
        /// 需要先调用请求接口从服务请求
        /// </summary>
        public ICollection<ModuleConfigData> GetAllConfigs()
        {
            // Synchronous read of the platform core's local config data.
            return PlatCore.GetAllConfigs();
        }

        /// <summary>
        /// 根据节点 code 获取本地已缓存的配置信息
        /// </summary>
        public ICollection<ModuleConfigData> GetConfigsByCodes(ICollection<string> configCodes)
        {
            // Forwards the code collection to the platform core without checking it.
            return PlatCore.GetConfigsByCodes(configCodes);
        }

        /// <summary>
        /// 根据节点 code 获取本地已缓存的配置信息
        /// </summary>
        public ModuleConfigData GetConfigByCode(string configCode)
        {
            // Single-code lookup in the platform core's local config data.
            return PlatCore.GetConfigByCode(configCode);
        }

        #endregion

        /// <summary>
        /// 向服务请求的资源集合
        /// resCodes 和 drugCodes 不能皆为空
        /// </summary>
        public string RequestVagueResByCodes(
            int priorityLevel,
            PeerPriority priority,
            int timeOut,
            ICollection<string> resCodes,
            ICollection<string> drugCodes,
            Action<ModuleResourcesData> finishedCallback = null,
            Action<ErrorInfo> errorCallback = null
        )
        {
            // A list counts as empty when it is null or has Count 0. The call fails only when both
            // lists are empty, so one list is enough; for example, resCodes null with drugCodes
            // {"D"} passes.
            bool resEmptyFlag = resCodes == null || resCodes.Count == 0;
            bool drugEmptyFlag = drugCodes == null || drugCodes.Count == 0;

            if (resEmptyFlag && drugEmptyFlag)
            {
                ErrorInfo err =
                    new ErrorInfo(ErrorCode.InvalidParameter, "The resCodes and drugCodes can not be all null.");
                DelegateHelper.InvokeAction(errorCallback, err);
                return null;
            }

            // Items are only checked in a list that has entries, so an empty list skips its loop.
            if (!resEmptyFlag)
            {
                foreach (var code in resCodes)
                {
                    if (string.IsNullOrEmpty(code))
                    {
                        ErrorInfo err =
                            new ErrorInfo(ErrorCode.InvalidParameter, "The item of resCodes can not be null.");
                        DelegateHelper.InvokeAction(errorCallback, err);
                        return null;
                    }
                }
            }
            if (!drugEmptyFlag)
            {
                foreach (var code in drugCodes)
                {
                    if (string.IsNullOrEmpty(code))
                    {
                        ErrorInfo err =
                            new ErrorInfo(ErrorCode.InvalidParameter, "The item of drugCodes can not be null.");
                        DelegateHelper.InvokeAction(errorCallback, err);
                        return null;
                    }
                }
            }

            // Both lists go to the task as given, so either may be null. The argument before the
            // finished callback is passed as null.
            var reqTask =
                new ModuleResRequestTask(
                    this,
                    priorityLevel,
                    priority,
                    timeOut,
                    resCodes,
                    drugCodes,
                    null,
                    (data) => DelegateHelper.InvokeAction(finishedCallback, data as ModuleResourcesData),
                    errorCallback
                );

            AddTask(reqTask, priorityLevel, priority);

            return reqTask.GUID;
        }

        #region 国际化

        /// <summary>
        /// 向服务请求指定语言编码的已缓存语言包
        /// </summary>
        public string RequestLanguagePkg(
            int priorityLevel,
            PeerPriority priority,
            int timeOut,
            LanguageResItem langResItem,
            Action<ModuleLanguagePkgData> finishedCallback = null,
            Action<ErrorInfo> errorCallback = null
        )
        {
            // A single item must be non-null and pass its own CheckValid.
            if (langResItem == null || !langResItem.CheckValid())
            {
                ErrorInfo err =
                    new ErrorInfo(ErrorCode.InvalidParameter, "The langResItem can not be null or invalid.");
                DelegateHelper.InvokeAction(errorCallback, err);
                return null;
            }
            var reqTask =
                ModuleLanguageRequestTask.RequestLanguagePkg(
                    this,
                    priorityLevel,
                    priority,
                    timeOut,
                    langResItem,
                    (data) => DelegateHelper.InvokeAction(finishedCallback, data as ModuleLanguagePkgData),
                    errorCallback
                );

            // The result is cast to ModuleLanguagePkgData before the caller's callback runs.
            AddTask(reqTask, priorityLevel, priority);

            return reqTask.GUID;
        }

        /// <summary>
        /// 向服务请求指定语言编码的已缓存语言包集合
        /// </summary>
        public string RequestLanguagePkgs(
            int priorityLevel,
            PeerPriority priority,
            int timeOut,
            ICollection<LanguageResItem> langResItems,
            Action<ICollection<ModuleLanguagePkgData>> finishedCallback = null,
            Action<ErrorInfo> errorCallback = null
        )
        {
            // A null or empty collection is rejected, then each item is checked for null and with
            // CheckValid.
            if (langResItems == null || langResItems.Count <= 0)
            {
                ErrorInfo err =
                    new ErrorInfo(ErrorCode.InvalidParameter, "The langResItems can not be null.");
                DelegateHelper.InvokeAction(errorCallback, err);
                return null;
            }
            foreach (var langResItem in langResItems)
            {
                if (langResItem == null || !langResItem.CheckValid())
                {
                    ErrorInfo err =
                        new ErrorInfo(ErrorCode.InvalidParameter, "The item of langResItems can not be null or invalid.");
                    DelegateHelper.InvokeAction(errorCallback, err);
                    return null;
                }
            }
            var reqTask =
                ModuleLanguageRequestTask.RequestLanguagePkgs(
                    this,
                    priorityLevel,
                    priority,
                    timeOut,
                    langResItems,
                    (data) => DelegateHelper.InvokeAction(finishedCallback, data as ICollection<ModuleLanguagePkgData>),
                    errorCallback
                );

            AddTask(reqTask, priorityLevel, priority);

            return reqTask.GUID;
        }

        /// <summary>
        /// 获取指定语言编码的已缓存语言包
        /// 需要先调用请求接口从服务请求
        /// </summary>
        public ModuleLanguagePkgData GetLanguagePkg(string code)
        {
            // Synchronous lookup of a package that the platform core already holds.
            return PlatCore.GetLanguagePkg(code);
        }

        #endregion

        #region 下载模型

        /// <summary>
        /// 向服务请求装配绘制模型构件
        /// <para>强调: 最好一次性传入一章节的编码列表集合</para>
        /// </summary>
        public string DownloadComponentsByCodes(
            int priorityLevel,
            PeerPriority priority,
            int timeOut,
            ICollection<string> cmpCodes,
            Action<float> progressCallback = null,
            Action<List<ComponentInfo>> finishedCallback = null,
            Action<ErrorInfo> errorCallback = null
        )
        {
            // The collection, then each code, must be non-empty before any task is built.
            if (cmpCodes == null || cmpCodes.Count <= 0)
            {
                ErrorInfo err =
                    new ErrorInfo(ErrorCode.InvalidParameter, "The cmpCodes can not be null or empty.");
                DelegateHelper.InvokeAction(errorCallback, err);
                return null;
            }
            foreach (var code in cmpCodes)
            {
                if (string.IsNullOrEmpty(code))
                {
                    ErrorInfo err =
                        new ErrorInfo(ErrorCode.InvalidParameter, "The item of cmpCodes can not be null.");
                    DelegateHelper.InvokeAction(errorCallback, err);
                    return null;
                }
            }
            // The request task gets null callbacks because it only feeds the download task below.
            var reqTask =
                ModuleComponentRequestTask.RequestComponentsByCodes(
                    this,
                    priorityLevel,
                    priority,
                    timeOut,
                    cmpCodes,
                    null,
                    null
                );

            // The download task gets both the request task and the original codes, and saves under
            // Config.ResourcePath.
            var downTask =
                new ComponentsDownTask(
                    this,
                    reqTask,
                    cmpCodes,
                    timeOut,
                    Config.ResourcePath,
                    progressCallback,
                    (data) => DelegateHelper.InvokeAction(finishedCallback, data as List<ComponentInfo>),
                    errorCallback
                );

            AddTask(downTask, priorityLevel, priority);

            return downTask.GUID;
        }

        /// <summary>
        /// 向服务请求装配绘制模型构件
        /// <para>强调: 最好一次性传入一章节的编码列表集合</para>
        /// </summary>
        public string DownloadComponentsByClassify(
            int priorityLevel,
            PeerPriority priority,
            int timeOut,
            string cmpClassify,
            Action<float> progressCallback = null,
            Action<List<ComponentInfo>> finishedCallback = null,
            Action<ErrorInfo> errorCallback = null
        )
        {
            // An empty classification is rejected before either download path is chosen.
            if (string.IsNullOrEmpty(cmpClassify))
            {
                ErrorInfo err =
                    new ErrorInfo(ErrorCode.InvalidParameter, "The cmpClassify can not be null.");
                DelegateHelper.InvokeAction(errorCallback, err);
                return null;
            }

            // Stays null unless the CORE branch builds a composite; the null check below then
            // falls back to the plain download. For example, "CORE" with no engine dependencies
            // (null or Count 0) takes the plain path.
            ITask downTask = null;
            // Exact, case-sensitive comparison, so "core" takes the plain path.
            if (cmpClassify == "CORE")
            {
                //纯资源的中心构件
                var engDependencies = EngineRegistry.Dependencies;
                if (engDependencies != null && engDependencies.Count > 0)
                {
                    // The inner request and download tasks get null callbacks. Progress,
                    // completion and errors are reported only through the composite task built
                    // below.
                    var reqTask =
                        ModuleComponentRequestTask.RequestAllComponents(
                            this,
                            priorityLevel,
                            priority,
                            timeOut,
                            cmpClassify,
                            null,
                            null
                        );

                    // Null is passed where the codes would go, so this task takes all components
                    // returned by the request for CORE.
                    var cmpDownTask =
                        new ComponentsDownTask(
                            this,
                            reqTask,
                            null,
                            timeOut,
                            Config.ResourcePath,
                            null,
                            null,
                            null
                        );

                    // Downloads the engine registry's dependencies directly. It needs no request
                    // task and takes no callbacks.
                    var depDownTask =
                        new ModuleDepDownTask(
                            this,
                            engDependencies,
                            timeOut,
                            Config.ResourcePath
                        );

                    // Runs both child tasks under one GUID and one progress callback. The finished
                    // lambda reads the composite's result as a List<object> of child results and
                    // merges them into a single component list.
                    downTask =
                        new CompositeTask(
                            this,
                            new List<ITask>() { cmpDownTask, depDownTask },
                            progressCallback,
                            (info) =>
                            {
                                var cmpInfos = new List<ComponentInfo>();
                                var infoList = info as List<object>;
                                // If the result is not a List<object>, cmpInfos stays empty and
                                // the caller still gets an empty list, not null.
                                if (infoList != null)
                                {
                                    foreach (var infoIt in infoList)
                                    {
                                        //执行 cmpDownTask(ComponentsDownTask) 返回的对象为 List<ComponentInfo>
                                        var childCmpInfos = infoIt as List<ComponentInfo>;
                                        // A child result that is a List<ComponentInfo> is added
                                        // whole. Anything else is tried as a dependency result
                                        // next.
                                        if (childCmpInfos != null)
                                        {
                                            cmpInfos.AddRange(childCmpInfos);
                                        }
                                        else
                                        {
                                            //执行 depDownTask(ModuleDepDownTask) 返回的对象为 ModuleResDepDownInfo 
                                            var depResDownInfo = infoIt as ModuleResDepDownInfo;
                                            // A result that is neither type is skipped.
                                            if (depResDownInfo != null)
                                            {
                                                // The dependency result is wrapped as a
                                                // ComponentInfo whose code is the engine registry's
                                                // resource code, so the caller gets one uniform
                                                // list. For example, two component entries plus one
                                                // dependency result give three entries.
                                                var depCmpInfo =
                                                    new ComponentInfo()
                                                    {
                                                        code = EngineRegistry.ResourceCode,
                                                        depResInfo = depResDownInfo.depResInfo,
                                                    };
                                                cmpInfos.Add(depCmpInfo);
                                            }
                                        }
                                    }
                                }
                                DelegateHelper.InvokeAction(finishedCallback, cmpInfos);
                            },
                            errorCallback
                        );
                }
            }

            //通常章节构件
            if (downTask == null)
            {
                // Plain path, for any other classification or for CORE without engine
                // dependencies. The classification is requested with null callbacks.
                var reqTask =
                    ModuleComponentRequestTask.RequestAllComponents(
                        this,
                        priorityLevel,
                        priority,
                        timeOut,
                        cmpClassify,
                        null,
                        null
                    );

                // Null is passed for the codes, so the download takes whatever the classification
                // request returns.
                downTask =
                    new ComponentsDownTask(
                        this,
                        reqTask,
                        null,
                        timeOut,
                        Config.ResourcePath,
                        progressCallback,
                        (data) => DelegateHelper.InvokeAction(finishedCallback, data as List<ComponentInfo>),
                        errorCallback
                    );
            }

            // Both branches leave downTask set, so the GUID belongs either to the composite or to
            // the plain download task.
            AddTask(downTask, priorityLevel, priority);

            return downTask.GUID;
        }

        /// <summary>
        /// 下载纯构件并装配绘制模型构件
        /// <para>强调: 最好一次性传入一章节的编码列表集合</para>
        /// </summary>
        public string DownloadPureComponentsByDatas(
            int priorityLevel,
            PeerPriority priority,
            int timeOut,
            ICollection<ModuleComponentData> cmpDatas,
            Action<float> progressCallback = null,
            Action<List<ComponentInfo>> finishedCallback = null,
            Action<ErrorInfo> errorCallback = null
        )
        {
            // Items are only checked for null. No request task is built, because the caller
            // already holds the component data.
            if (cmpDatas == null || cmpDatas.Count <= 0)
            {
                ErrorInfo err =
                    new ErrorInfo(ErrorCode.InvalidParameter, "The cmpDatas can not be null.");
                DelegateHelper.InvokeAction(errorCallback, err);
                return null;
            }
            foreach (var cmpData in cmpDatas)
            {
                if (cmpData == null)
                {
                    ErrorInfo err =
                        new ErrorInfo(ErrorCode.InvalidParameter, "The item of cmpDatas can not be null.");
                    DelegateHelper.InvokeAction(errorCallback, err);
                    return null;
                }
            }

            // The download works straight from the supplied data records and saves under
            // Config.ResourcePath.
            var downTask =
                new PureComponentsDownTask(
                    this,
                    cmpDatas,
                    timeOut,
                    Config.ResourcePath,
                    progressCallback,
                    (data) => DelegateHelper.InvokeAction(finishedCallback, data as List<ComponentInfo>),
                    errorCallback
                );

            AddTask(downTask, priorityLevel, priority);

            return downTask.GUID;
        }

        #endregion

        #region 下载装备

        /// <summary>
        /// 向服务请求异步设置设备，物品
        /// <para>强调: 最好一次性传入一实验室的编码列表集合</para>
        /// </summary>
        public string DownloadEquipmentsByCodes(
            int priorityLevel,
            PeerPriority priority,
            int timeOut,
            ICollection<string> equipCodes,
            Action<float> progressCallback = null,
            Action<List<EquipmentInfo>> finishedCallback = null,
            Action<ErrorInfo> errorCallback = null
        )
        {
            // Forwards to the directory overload with Config.ResourcePath as the target.
            return DownloadEquipmentsByCodesToDir(
                priorityLevel,
                priority,
                timeOut,
                equipCodes,
                Config.ResourcePath,
                progressCallback,
                finishedCallback,
                errorCallback
            );
        }

        /// <summary>
        /// 向服务请求异步设置设备，物品
        /// <para>强调: 最好一次性传入一实验室的编码列表集合</para>
        /// </summary>
        public string DownloadEquipmentsByCodesToDir(
            int priorityLevel,
            PeerPriority priority,
            int timeOut,
            ICollection<string> equipCodes,
            string storeDir,
            Action<float> progressCallback = null,
            Action<List<EquipmentInfo>> finishedCallback = null,
            Action<ErrorInfo> errorCallback = null
        )
        {
            // The codes are checked before storeDir, so with both invalid only the codes error is
            // reported.
            if (equipCodes == null || equipCodes.Count <= 0)
            {
                ErrorInfo err =
                    new ErrorInfo(ErrorCode.InvalidParameter, "The equipCodes can not be null.");
                DelegateHelper.InvokeAction(errorCallback, err);
                return null;
            }
            foreach (var code in equipCodes)
            {
                if (string.IsNullOrEmpty(code))
                {
                    ErrorInfo err =
                        new ErrorInfo(ErrorCode.InvalidParameter, "The item of equipCodes can not be null.");
                    DelegateHelper.InvokeAction(errorCallback, err);
                    return null;
                }
            }
            if (string.IsNullOrEmpty(storeDir))
            {
                ErrorInfo err =
                    new ErrorInfo(ErrorCode.InvalidParameter, "The storeDir can not be null.");
                DelegateHelper.InvokeAction(errorCallback, err);
                return null;
            }

            // Adds a slash unless the path already ends with one of either kind. For example,
            // "D:/res" becomes "D:/res/", while a path ending in a backslash is left as it is.
            if (!storeDir.EndsWith("/") && !storeDir.EndsWith("\\"))
            {
                storeDir += "/";
            }

            // Request task with null callbacks, used only as the input of the download task built
            // next.
            var reqTask =
                ModuleEquipmentRequestTask.RequestEquipmentsByCodes(
                    this,
                    priorityLevel,
                    priority,
                    timeOut,
                    equipCodes,
                    null,
                    null
                );

            // The required count passed here is the number of requested codes. The classify
            // download in DownloadEquipmentsByClassifies passes 0 because the result count is
            // not known in advance.
            var downTask =
                CreateEquipmentsDownTask(
                    reqTask,
                    equipCodes.Count,
                    timeOut,
                    storeDir,
                    progressCallback,
                    (data) => DelegateHelper.InvokeAction(finishedCallback, data as List<EquipmentInfo>),
                    errorCallback
                );

            // Queues the platform-specific download task, whose GUID is returned.
            AddTask(downTask, priorityLevel, priority);

            return downTask.GUID;
        }

        /// <summary>
        /// 向服务请求异步设置设备，物品
        /// <para>强调: 最好一次性传入一实验室的编码列表集合</para>
        /// </summary>
        public string DownloadEquipmentsByClassifies(
            int priorityLevel,
            PeerPriority priority,
            int timeOut,
            ICollection<string> equipClassifies,
            Action<float> progressCallback = null,
            Action<List<EquipmentInfo>> finishedCallback = null,
            Action<ErrorInfo> errorCallback = null
        )
        {
            // There is no storeDir parameter; files always go to Config.ResourcePath.
            if (equipClassifies == null || equipClassifies.Count <= 0)
            {
                ErrorInfo err =
                    new ErrorInfo(ErrorCode.InvalidParameter, "The equipClassifies can not be null.");
                DelegateHelper.InvokeAction(errorCallback, err);
                return null;
            }
            foreach (var val in equipClassifies)
            {
                if (string.IsNullOrEmpty(val))
                {
                    ErrorInfo err =
                        new ErrorInfo(ErrorCode.InvalidParameter, "The item of equipClassifies can not be null.");
                    DelegateHelper.InvokeAction(errorCallback, err);
                    return null;
                }
            }

            var reqTask =
                ModuleEquipmentRequestTask.RequestClassifyEquipments(
                    this,
                    priorityLevel,
                    priority,
                    timeOut,
                    equipClassifies,
                    null,
                    null
                );

            var downTask =
                CreateEquipmentsDownTask(
                    reqTask,
                    0,
                    timeOut,
                    Config.ResourcePath,
                    progressCallback,
                    (data) => DelegateHelper.InvokeAction(finishedCallback, data as List<EquipmentInfo>),
                    errorCallback
                );

            AddTask(downTask, priorityLevel, priority);

            return downTask.GUID;
        }

        /// <summary>
        /// 下载纯装备并设置设备，物品
        /// <para>强调: 最好一次性传入一实验室的编码列表集合</para>
        /// </summary>
        public string DownloadPureEquipmentsByDatas(
            int priorityLevel,
            PeerPriority priority,
            int timeOut,
            ICollection<ModuleEquipmentData> equipDatas,
            Action<float> progressCallback = null,
            Action<List<EquipmentInfo>> finishedCallback = null,
            Action<ErrorInfo> errorCallback = null
        )
        {
            // A negative priorityLevel throws ArgumentException before any other check, while the
            // later checks report through the error callback. This method and
            // DownloadPureDrugsByDatas are the only methods here that check priorityLevel.
            if (priorityLevel < 0)
            {
                throw new ArgumentException("The priorityLevel can not less than 0.");
            }
            // Only null items are rejected; the contents of each record are not checked.
            if (equipDatas == null || equipDatas.Count <= 0)
            {
                ErrorInfo err =
                    new ErrorInfo(ErrorCode.InvalidParameter, "The equipDatas can not be null.");
                DelegateHelper.InvokeAction(errorCallback, err);
                return null;
            }
            foreach (var data in equipDatas)
            {
                if (data == null)
                {
                    ErrorInfo err =
                        new ErrorInfo(ErrorCode.InvalidParameter, "The item of equipDatas can not be null.");
                    DelegateHelper.InvokeAction(errorCallback, err);
                    return null;
                }
            }

            // No request task is needed, because the download works from the supplied equipment
            // records.
            var downTask =
                new PureEquipmentsDownTask(
                    this,
                    equipDatas,
                    timeOut,
                    Config.ResourcePath,
                    progressCallback,
                    (data) => DelegateHelper.InvokeAction(finishedCallback, data as List<EquipmentInfo>),
                    errorCallback
                );

            AddTask(downTask, priorityLevel, priority);

            return downTask.GUID;
        }

        /// <summary>
        /// 根据平台类型不同创建不同的装备集合下载的任务
        /// </summary>
        private ITask CreateEquipmentsDownTask(
            ITask requestTask,
            int requireCount,
            int timeOut,
            string storeDir,
            Action<float> progressCallback = null,
            Action<object> finishedCallback = null,
            Action<ErrorInfo> errorCallback = null
        )
        {
            // Both platform branches pass requestTask through and give null for the codes
            // argument, together with the caller's storeDir and callbacks.
            ITask downTask = null;
            // The download task type depends on the service platform: Module101 uses
            // EquipmentsDownTask and ModuleRaldeDor uses ElementsDownTask. Any other value leaves
            // downTask null.
            switch (Config.ServicePlatform)
            {
                case ServicePlatform.Module101:
                    downTask =
                        new EquipmentsDownTask(
                            this,
                            requestTask,
                            null,
                            timeOut,
                            storeDir,
                            progressCallback,
                            finishedCallback,
                            errorCallback
                        );
                    break;
                case ServicePlatform.ModuleRaldeDor:
                    downTask =
                        new ElementsDownTask(
                            this,
                            requestTask,
                            null,
                            timeOut,
                            storeDir,
                            progressCallback,
                            finishedCallback,
                            errorCallback
                        );
                    break;
            }
            return downTask;
        }

        #endregion

        #region 下载药品

        /// <summary>
        /// 向服务下载指定的药品
        /// </summary>
        public string DownloadDrugsByCodes(
            int priorityLevel,
            PeerPriority priority,
            int timeOut,
            ICollection<string> drugCodes,
            Action<float> progressCallback = null,
            Action<List<DrugResInfo>> finishedCallback = null,
            Action<ErrorInfo> errorCallback = null
        )
        {
            // The collection, then each code, must be non-empty.
            if (drugCodes == null || drugCodes.Count <= 0)
            {
                ErrorInfo err =
                    new ErrorInfo(ErrorCode.InvalidParameter, "The drugCodes can not be null.");
                DelegateHelper.InvokeAction(errorCallback, err);
                return null;
            }
            foreach (var code in drugCodes)
            {
                if (string.IsNullOrEmpty(code))
                {
                    ErrorInfo err =
                        new ErrorInfo(ErrorCode.InvalidParameter, "The item of drugCodes can not be null.");
                    DelegateHelper.InvokeAction(errorCallback, err);
                    return null;
                }
            }
            var reqTask =
                ModuleDrugRequestTask.RequestDrugsByCodes(
                    this,
                    priorityLevel,
                    priority,
                    timeOut,
                    drugCodes,
                    null,
                    null
                );
            // DrugsDownTask gets the request task and the original drug codes.
            var downTask =
                new DrugsDownTask(
                    this,
                    reqTask,
                    drugCodes,
                    timeOut,
                    Config.ResourcePath,
                    progressCallback,
                    (data) => DelegateHelper.InvokeAction(finishedCallback, data as List<DrugResInfo>),
                    errorCallback
                );

            AddTask(downTask, priorityLevel, priority);

            return downTask.GUID;
        }

        /// <summary>
        /// 向服务下载指定的药品
        /// </summary>
        public string DownloadPureDrugsByDatas(
            int priorityLevel,
            PeerPriority priority,
            int timeOut,
            ICollection<ModuleDrugData> drugDatas,
            Action<float> progressCallback = null,
            Action<List<DrugResInfo>> finishedCallback = null,
            Action<ErrorInfo> errorCallback = null
        )
        {
            // Same early ArgumentException for a negative priorityLevel as
            // DownloadPureEquipmentsByDatas, thrown before the data checks.
            if (priorityLevel < 0)
            {
                throw new ArgumentException("The priorityLevel can not less than 0.");
            }
            if (drugDatas == null || drugDatas.Count <= 0)
            {
                ErrorInfo err =
                    new ErrorInfo(ErrorCode.InvalidParameter, "The drugDatas can not be null.");
                DelegateHelper.InvokeAction(errorCallback, err);
                return null;
            }
            foreach (var data in drugDatas)
            {
                if (data == null)
                {
                    ErrorInfo err =
                        new ErrorInfo(ErrorCode.InvalidParameter, "The item of drugDatas can not be null.");
                    DelegateHelper.InvokeAction(errorCallback, err);
                    return null;
                }
            }

            // Downloads from the supplied drug records without a request task.
            var downTask =
                new PureDrugsDownTask(
                    this,
                    drugDatas,
                    timeOut,
                    Config.ResourcePath,
                    progressCallback,
                    (data) => DelegateHelper.InvokeAction(finishedCallback, data as List<DrugResInfo>),
                    errorCallback
                );

            AddTask(downTask, priorityLevel, priority);

            return downTask.GUID;
        }

        #endregion

        #region 下载工艺

        /// <summary>
        /// 向服务下载指定的工艺
        /// </summary>
        public string DownloadInstallationsByCodes(
            int priorityLevel,
            PeerPriority priority,
            int timeOut,
            ICollection<string> instCodes,
            Action<float> progressCallback = null,
            Action<List<InstallationInfo>> finishedCallback = null,
            Action<ErrorInfo> errorCallback = null
        )
        {
            // The collection, then each code, must be non-empty.
            if (instCodes == null || instCodes.Count <= 0)
            {
                ErrorInfo err =
                    new ErrorInfo(ErrorCode.InvalidParameter, "The instCodes can not be null.");
                DelegateHelper.InvokeAction(errorCallback, err);
                return null;
            }
            foreach (var code in instCodes)
            {
                if (string.IsNullOrEmpty(code))
                {
                    ErrorInfo err =
                        new ErrorInfo(ErrorCode.InvalidParameter, "The item of instCodes can not be null.");
                    DelegateHelper.InvokeAction(errorCallback, err);
                    return null;
                }
            }
            var reqTask =
                ModuleInstallationRequestTask.RequestInstallationsByCodes(
                    this,
                    priorityLevel,
                    priority,
                    timeOut,
                    instCodes,
                    null,
                    null
                );
            // InstallationsDownTask gets the request task and the original installation codes.
            var downTask =
                new InstallationsDownTask(
                    this,
                    reqTask,
                    instCodes,
                    timeOut,
                    Config.ResourcePath,
                    progressCallback,
                    (data) => DelegateHelper.InvokeAction(finishedCallback, data as List<InstallationInfo>),
                    errorCallback
                );

            AddTask(downTask, priorityLevel, priority);

            return downTask.GUID;
        }

        #endregion

        #region 下载配置

        /// <summary>
        /// 向服务下载全部的有效配置
        /// </summary>
        public string DownloadAllConfigs(
            int priorityLevel,
            PeerPriority priority,
            int timeOut,
            Action<float> progressCallback = null,
            Action<List<ConfigResInfo>> finishedCallback = null,
            Action<ErrorInfo> errorCallback = null
        )
        {
            // Takes no filter, so there is nothing to check. The request for all configs gets null
            // callbacks and only feeds the download task.
            var reqTask =
                ModuleConfigRequestTask.RequestAllConfigs(
                    this,
                    priorityLevel,
                    priority,
                    timeOut,
                    null,
                    null
                );
            // Null is passed in place of a code list, unlike DownloadConfigsByCodes.
            var downTask =
                new ConfigsDownTask(
                    this,
                    reqTask,
                    null,
                    timeOut,
                    Config.ResourcePath,
                    progressCallback,
                    (data) => DelegateHelper.InvokeAction(finishedCallback, data as List<ConfigResInfo>),
                    errorCallback
                );

            AddTask(downTask, priorityLevel, priority);

            return downTask.GUID;
        }

        /// <summary>
        /// 向服务下载指定节点 code 的配置
        /// </summary>
        public string DownloadConfigsByCodes(
            int priorityLevel,
            PeerPriority priority,
            int timeOut,
            ICollection<string> configCodes,
            Action<float> progressCallback = null,
            Action<List<ConfigResInfo>> finishedCallback = null,
            Action<ErrorInfo> errorCallback = null
        )
        {
            if (configCodes == null || configCodes.Count <= 0)
            {
                ErrorInfo err =
                    new ErrorInfo(ErrorCode.InvalidParameter, "The configCodes can not be null.");
                DelegateHelper.InvokeAction(errorCallback, err);
                return null;
            }
            foreach (var code in configCodes)
            {
                if (string.IsNullOrEmpty(code))
                {
                    ErrorInfo err =
                        new ErrorInfo(ErrorCode.InvalidParameter, "The item of configCodes can not be null.");
                    DelegateHelper.InvokeAction(errorCallback, err);
                    return null;
                }
            }

            // There is no single request for several codes here. Each code gets its own
            // RequestConfigByCode task, and they are grouped in a composite with no callbacks. For
            // example, {"a", "b"} gives a composite of two request tasks, and the composite is the
            // request the download consumes.
            CompositeTask reqTask = new CompositeTask(this, null, null, null);
            foreach (var code in configCodes)
            {
                var rqCfgTask =
                    ModuleConfigRequestTask.RequestConfigByCode(
                        this,
                        priorityLevel,
                        priority,
                        timeOut,
                        code,
                        null,
                        null
                    );
                // The child request tasks are not queued on their own; only the download task
                // below is added to the manager.
                reqTask.AddTask(rqCfgTask);
            }

            // The download task also receives the original codes alongside the composite request.
            var downTask =
                new ConfigsDownTask(
                    this,
                    reqTask,
                    configCodes,
                    timeOut,
                    Config.ResourcePath,
                    progressCallback,
                    (data) => DelegateHelper.InvokeAction(finishedCallback, data as List<ConfigResInfo>),
                    errorCallback
                );

            AddTask(downTask, priorityLevel, priority);

            return downTask.GUID;
        }

        #endregion

        #region 下载资源

        /// <summary>
        /// 向服务下载指定的贴图等资源
        /// </summary>
        public string DownloadResourcesByCodes(
            int priorityLevel,
            PeerPriority priority,
            int timeOut,
            ICollection<string> resCodes,
            Action<float> progressCallback = null,
            Action<List<ResourceInfo>> finishedCallback = null,
            Action<ErrorInfo> errorCallback = null
        )
        {
            // The collection, then each code, must be non-empty before the request task is built.
            if (resCodes == null || resCodes.Count <= 0)
            {
                ErrorInfo err =
                    new ErrorInfo(ErrorCode.InvalidParameter, "The resCodes can not be null.");
                DelegateHelper.InvokeAction(errorCallback, err);
                return null;
            }
            foreach (var code in resCodes)
            {
                if (string.IsNullOrEmpty(code))
                {
                    ErrorInfo err =
                        new ErrorInfo(ErrorCode.InvalidParameter, "The item of resCodes can not be null.");
                    DelegateHelper.InvokeAction(errorCallback, err);
                    return null;
                }
            }

            var reqTask =
                ModuleResourceRequestTask.RequestResourcesByCodes(
                    this,
                    priorityLevel,
                    priority,
                    timeOut,
                    resCodes,
                    null,
                    null
                );
            // ResourcesDownTask gets the request task and the original resource codes.
            var downTask =
                new ResourcesDownTask(
                    this,
                    reqTask,
                    resCodes,
                    timeOut,
                    Config.ResourcePath,
                    progressCallback,
                    (data) => DelegateHelper.InvokeAction(finishedCallback, data as List<ResourceInfo>),
                    errorCallback
                );

            AddTask(downTask, priorityLevel, priority);

            return downTask.GUID;
        }

        /// <summary>
        /// 向服务下载指定的贴图等资源
        /// </summary>
        public string DownloadPureResourcesByDatas(
            int priorityLevel,
            PeerPriority priority,
            int timeOut,
            ICollection<ModuleResourceData> resDatas,
            Action<float> progressCallback = null,
            Action<List<ResourceInfo>> finishedCallback = null,
            Action<ErrorInfo> errorCallback = null
        )
        {
            // Only null items are rejected; no request is made, since the caller holds the
            // resource data.
            if (resDatas == null || resDatas.Count <= 0)
            {
                ErrorInfo err =
                    new ErrorInfo(ErrorCode.InvalidParameter, "The resDatas can not be null.");
                DelegateHelper.InvokeAction(errorCallback, err);
                return null;
            }
            foreach (var data in resDatas)
            {
                if (data == null)
                {
                    ErrorInfo err =
                        new ErrorInfo(ErrorCode.InvalidParameter, "The item of resDatas can not be null.");
                    DelegateHelper.InvokeAction(errorCallback, err);
                    return null;
                }
            }

            var downTask =
                new PureResourcesDownTask(
                    this,
                    resDatas,
                    timeOut,
                    Config.ResourcePath,
                    progressCallback,
                    (data) => DelegateHelper.InvokeAction(finishedCallback, data as List<ResourceInfo>),
                    errorCallback
                );

            AddTask(downTask, priorityLevel, priority);

            return downTask.GUID;
        }

        /// <summary>
        /// 向服务请求指定的贴图等资源
        /// </summary>
        public string DownloadResourceByCodeForVersion(
            int priorityLevel,
            PeerPriority priority,
            int timeOut,
            string resCode,
            string version,
            Action<float> progressCallback = null,
            Action<ResourceInfo> finishedCallback = null,
            Action<ErrorInfo> errorCallback = null
        )
        {
            // Same order as the versioned request: the code is checked first, then the version.
            if (string.IsNullOrEmpty(resCode))
            {
                ErrorInfo err =
                    new ErrorInfo(ErrorCode.InvalidParameter, "The resCode can not be null.");
                DelegateHelper.InvokeAction(errorCallback, err);
                return null;
            }
            if (string.IsNullOrEmpty(version))
            {
                ErrorInfo err =
                    new ErrorInfo(ErrorCode.InvalidParameter, "The version can not be null.");
                DelegateHelper.InvokeAction(errorCallback, err);
                return null;
            }

            var reqTask =
                ModuleResourceRequestTask.RequestResourceByCodeForVersion(
                    this,
                    priorityLevel,
                    priority,
                    timeOut,
                    resCode,
                    version,
                    null,
                    null
                );
            // The single code is wrapped in a one-element array, and the finished lambda passes
            // the first element of the result list to the caller.
            var downTask =
                new ResourcesDownTask(
                    this,
                    reqTask,
                    new string[] { resCode },
                    timeOut,
                    Config.ResourcePath,
                    progressCallback,
                    (data) => DelegateHelper.InvokeAction(finishedCallback, (data as List<ResourceInfo>)[0]),
                    errorCallback
                );

            AddTask(downTask, priorityLevel, priority);

            return downTask.GUID;
        }

        /// <summary>
        /// 向服务请求指定的贴图等资源
        /// </summary>
        public string DownloadResourcesByCodesForVersion(
            int priorityLevel,
            PeerPriority priority,
            int timeOut,
            ICollection<ResourceResItem> requestItems,
            Action<float> progressCallback = null,
            Action<List<ResourceInfo>> finishedCallback = null,
            Action<ErrorInfo> errorCallback = null
        )
        {
            // Items are checked for null and with their own CheckValid, stopping at the first
            // failure.
            if (requestItems == null || requestItems.Count <= 0)
            {
                ErrorInfo err =
                    new ErrorInfo(ErrorCode.InvalidParameter, "The requestItems can not be null.");
                DelegateHelper.InvokeAction(errorCallback, err);
                return null;
            }
            foreach (var reqItem in requestItems)
            {
                if (reqItem == null || !reqItem.CheckValid())
                {
                    ErrorInfo err =
                        new ErrorInfo(ErrorCode.InvalidParameter, "The item of requestItems can not be null or invalid.");
                    DelegateHelper.InvokeAction(errorCallback, err);
                    return null;
                }
            }

            var reqTask =
                ModuleResourceRequestTask.RequestResourcesByCodesForVersion(
                    this,
                    priorityLevel,
                    priority,
                    timeOut,
                    requestItems,
                    null,
                    null
                );
            // This download task gets the request items themselves rather than plain code strings.
            var downTask =
                new ResourcesDownTask(
                    this,
                    reqTask,
                    requestItems,
                    timeOut,
                    Config.ResourcePath,
                    progressCallback,
                    (data) => DelegateHelper.InvokeAction(finishedCallback, data as List<ResourceInfo>),
                    errorCallback
                );

            AddTask(downTask, priorityLevel, priority);

            return downTask.GUID;
        }

        #endregion

        #region 课程课件

        /// <summary>
        /// 下载课程课件
        /// </summary>
        public string DownloadCourseware(
            int priorityLevel,
            PeerPriority priority,
            int timeOut,
            string url,
            string saveFile,
            Action<float> progressCallback = null,
            Action<CoursewareInfo> finishedCallback = null,
            Action<ErrorInfo> errorCallback = null
        )
        {
            // The explicit null fills md5Hash, so the overload that takes saveFile is called with
            // no hash.
            return DownloadCourseware(priorityLevel, priority, timeOut, url, saveFile, null, progressCallback, finishedCallback, errorCallback);
        }

        /// <summary>
        /// 下载课程课件
        /// </summary>
        public string DownloadCourseware(
            int priorityLevel,
            PeerPriority priority,
            int timeOut,
            string url,
            string saveFile,
            string md5Hash = null,
            Action<float> progressCallback = null,
            Action<CoursewareInfo> finishedCallback = null,
            Action<ErrorInfo> errorCallback = null
        )
        {
            // Same checks and order as DownloadPureFile: url first, then saveFile.
            if (string.IsNullOrEmpty(url))
            {
                ErrorInfo err = new ErrorInfo(ErrorCode.InvalidParameter, "The url can not less than 0.");
                DelegateHelper.InvokeAction(errorCallback, err);
                return null;
            }
            if (string.IsNullOrEmpty(saveFile))
            {
                ErrorInfo err = new ErrorInfo(ErrorCode.InvalidParameter, "The saveFile can not less than 0.");
                DelegateHelper.InvokeAction(errorCallback, err);
                return null;
            }
            // The file is saved at exactly saveFile. The result is cast to CoursewareInfo before
            // the caller's callback runs.
            CoursewareDownTask downTask =
                new CoursewareDownTask(this, url, timeOut, saveFile, md5Hash, progressCallback,
                                       (data) => DelegateHelper.InvokeAction(finishedCallback, data as CoursewareInfo),
                                       errorCallback);
            AddTask(downTask, priorityLevel, priority);
            return downTask.GUID;
        }

        /// <summary>
        /// 下载课程课件
        /// </summary>
        public string DownloadCourseware(
            int priorityLevel,
            PeerPriority priority,
            int timeOut,
            string url,
            string saveDir,
            string fileName = null,
            string md5Hash = null,
            Action<float> progressCallback = null,
            Action<CoursewareInfo> finishedCallback = null,
            Action<ErrorInfo> errorCallback = null
        )
        {
            // url is checked before saveDir. fileName and md5Hash may both be null.
            if (string.IsNullOrEmpty(url))
            {
                ErrorInfo err = new ErrorInfo(ErrorCode.InvalidParameter, "The url can not less than 0.");
                DelegateHelper.InvokeAction(errorCallback, err);
                return null;
            }
            if (string.IsNullOrEmpty(saveDir))
            {
                ErrorInfo err = new ErrorInfo(ErrorCode.InvalidParameter, "The saveDir can not less than 0.");
                DelegateHelper.InvokeAction(errorCallback, err);
                return null;
            }

            // The key is derived from the URL by MD5Utility, so the same URL gives the same key
            // each time. It is used either as the file name or as a subfolder below.
            var md5Key = MD5Utility.GetNormalizeMD5Hash(url);
            // With no fileName, the file is named after the key plus the URL's extension and
            // placed directly in saveDir. For example, a URL ending in ".zip" gives "<key>.zip".
            if (string.IsNullOrEmpty(fileName))
            {
                var extName = Path.GetExtension(url);
                // A URL with no extension gets RaldeDorElemenetHelper.LabExt instead.
                if (string.IsNullOrEmpty(extName))
                {
                    extName = RaldeDorElemenetHelper.LabExt;
                }
                fileName = string.Format("{0}{1}", md5Key, extName);
            }
            else
            { 
                // This only runs when a fileName is given. For example, saveDir "D:/cw" with
                // fileName "a.lab" gives saveDir "D:/cw/<key>/", and saveFile below joins it as
                // "D:/cw/<key>//a.lab".
                saveDir += string.Format("/{0}/", md5Key);
            }

            // Always joins with a slash. Without fileName, saveDir "D:/cw" gives
            // "D:/cw/<key>.zip".
            var saveFile = string.Format("{0}/{1}", saveDir, fileName);
            CoursewareDownTask downTask =
                new CoursewareDownTask(this, url, timeOut, saveFile, md5Hash, progressCallback,
                                       (data) => DelegateHelper.InvokeAction(finishedCallback, data as CoursewareInfo),
                                       errorCallback);
            AddTask(downTask, priorityLevel, priority);
            return downTask.GUID;
        }

        #endregion

        /// <summary>
        /// 下载课程的所有相关资源
        /// </summary>
        public string DownloadDepResForCourse(
            int priorityLevel,
            PeerPriority priority,
            int timeOut,
            string coursePath,
            Action<float> progressCallback = null,
            Action<ModuleDepResDownInfo> finishedCallback = null,
            Action<ErrorInfo> errorCallback = null
        )
        {
            // An empty path goes to the error callback. A path that names no existing file throws
            // FileNotFoundException, unlike the other course methods, which report a missing file
            // through the callback.
            if (string.IsNullOrEmpty(coursePath))
            {
                ErrorInfo err =
                    new ErrorInfo(ErrorCode.InvalidParameter, "The coursePath can not be null.");
                DelegateHelper.InvokeAction(errorCallback, err);
                return null;
            }
            if (!File.Exists(coursePath))
            {
                throw new FileNotFoundException(coursePath);
            }

            ITask downTask = null;
            // Module101 requests the course resources and downloads them as module resources.
            // Every other service platform value takes the elements path below.
            if (Config.ServicePlatform == ServicePlatform.Module101)
            {
                var reqTask = new CourseResourcesRequestTask(
                    this,
                    coursePath,
                    timeOut,
                    null,
                    null);

                downTask =
                    new ModuleResDownTask(
                        this,
                        reqTask,
                        null,
                        timeOut,
                        Config.ResourcePath,
                        progressCallback,
                        (data) =>
                        {
                            ModuleDepResDownInfo res = data as ModuleDepResDownInfo;
                            DelegateHelper.InvokeAction(finishedCallback, res);
                        },
                        errorCallback
                    );
            }
            else
            {
                // Elements path: the course's elements are requested with null callbacks and
                // downloaded by ElementsDownTask.
                var reqTask = new CourseElementsRequestTask(
                    this,
                    coursePath,
                    timeOut,
                    null,
                    null);

                downTask =
                    new ElementsDownTask(
                        this,
                        reqTask,
                        null,
                        timeOut,
                        Config.ResourcePath,
                        progressCallback,
                        (data) =>
                        {
                            ModuleDepResDownInfo res = new ModuleDepResDownInfo();
                            // The elements download yields a List<EquipmentInfo>, so it is wrapped
                            // in a new ModuleDepResDownInfo. Both branches then give the caller
                            // the same type.
                            res.AppendInfos(data as List<EquipmentInfo>);
                            DelegateHelper.InvokeAction(finishedCallback, res);
                        },
                        errorCallback
                    );
            }

            AddTask(downTask, priorityLevel, priority);

            return downTask.GUID;
        }

        /// <summary>
        /// 向服务请求指定资源相关的资源集合
        /// resCodes 和 drugCodes 不能皆为空
        /// </summary>
        public string DownloadVagueResByCodes(
            int priorityLevel,
            PeerPriority priority,
            int timeOut,
            ICollection<string> resCodes,
            ICollection<string> drugCodes,
            Action<float> progressCallback = null,
            Action<ModuleDepResDownInfo> finishedCallback = null,
            Action<ErrorInfo> errorCallback = null
        )
        {
            // Forwards to the directory overload with Config.ResourcePath as the target.
            return DownloadVagueResByCodesToDir(priorityLevel, priority, timeOut, resCodes, drugCodes, Config.ResourcePath, progressCallback, finishedCallback, errorCallback);
        }

        /// <summary>
        /// 向服务请求指定资源相关的资源集合
        /// resCodes 和 drugCodes 不能皆为空
        /// </summary>
        public string DownloadVagueResByCodesToDir(
            int priorityLevel,
            PeerPriority priority,
            int timeOut,
            ICollection<string> resCodes,
            ICollection<string> drugCodes,
            string storeDir,
            Action<float> progressCallback = null,
            Action<ModuleDepResDownInfo> finishedCallback = null,
            Action<ErrorInfo> errorCallback = null
        )
        {
            // Same emptiness rule as RequestVagueResByCodes: the call fails only when both lists
            // are null or empty.
            bool resEmptyFlag = resCodes == null || resCodes.Count == 0;
            bool drugEmptyFlag = drugCodes == null || drugCodes.Count == 0;

            if (resEmptyFlag && drugEmptyFlag)
            {
                ErrorInfo err =
                    new ErrorInfo(ErrorCode.InvalidParameter, "The resCodes and drugCodes can not be all null.");
                DelegateHelper.InvokeAction(errorCallback, err);
                return null;
            }

            if (!resEmptyFlag)
            {
                foreach (var code in resCodes)
                {
                    if (string.IsNullOrEmpty(code))
                    {
                        ErrorInfo err =
                            new ErrorInfo(ErrorCode.InvalidParameter, "The item of resCodes can not be null.");
                        DelegateHelper.InvokeAction(errorCallback, err);
                        return null;
                    }
                }
            }
            if (!drugEmptyFlag)
            {
                foreach (var code in drugCodes)
                {
                    if (string.IsNullOrEmpty(code))
                    {
                        ErrorInfo err =
                            new ErrorInfo(ErrorCode.InvalidParameter, "The item of drugCodes can not be null.");
                        DelegateHelper.InvokeAction(errorCallback, err);
                        return null;
                    }
                }
            }

            // storeDir is checked after both code lists, so code errors are reported first.
            if (string.IsNullOrEmpty(storeDir))
            {
                ErrorInfo err =
                    new ErrorInfo(ErrorCode.InvalidParameter, "The storeDir can not be null.");
                DelegateHelper.InvokeAction(errorCallback, err);
                return null;
            }

            // Adds a slash unless the path already ends with a forward or back slash.
            if (!storeDir.EndsWith("/") && !storeDir.EndsWith("\\"))
            {
                storeDir += "/";
            }

            // requestCodes joins both lists, resource codes first; for example, {"R1"} and {"D1",
            // "D2"} give {"R1", "D1", "D2"}. Duplicates across the lists are kept. The request
            // task still receives the two lists separately.
            List<string> requestCodes = new List<string>();
            if (!resEmptyFlag)
            {
                requestCodes.AddRange(resCodes);
            }
            if (!drugEmptyFlag)
            {
                requestCodes.AddRange(drugCodes);
            }

            // All three trailing arguments are null: the same argument that RequestVagueResByCodes
            // leaves null, plus both callbacks.
            var reqTask =
                new ModuleResRequestTask(
                    this,
                    priorityLevel,
                    priority,
                    timeOut,
                    resCodes,
                    drugCodes,
                    null,
                    null,
                    null
                );

            // The download task gets the merged code list and the normalized storeDir, and it
            // carries the caller's callbacks.
            var downTask =
                new ModuleResDownTask(
                    this,
                    reqTask,
                    requestCodes,
                    timeOut,
                    storeDir,
                    progressCallback,
                    (data) =>
                    {
                        ModuleDepResDownInfo res = data as ModuleDepResDownInfo;
                        DelegateHelper.InvokeAction(finishedCallback, res);
                    },
                    errorCallback
                );

            AddTask(downTask, priorityLevel, priority);

            return downTask.GUID;
        }

        /// <summary>
        /// 向服务请求国际化语言包
        /// </summary>
        public string DownloadLanguagePkg(
            int priorityLevel,
            PeerPriority priority,
            int timeOut,
            LanguageResItem langResItem,
            Action<float> progressCallback = null,
            Action<LanguagePkgInfo> finishedCallback = null,
            Action<ErrorInfo> errorCallback = null
        )
        {
            // A single item must be non-null and pass CheckValid before any task exists.
            if (langResItem == null || !langResItem.CheckValid())
            {
                ErrorInfo err =
                    new ErrorInfo(ErrorCode.InvalidParameter, "The langResItem can not be null or invalid.");
                DelegateHelper.InvokeAction(errorCallback, err);
                return null;
            }
            var reqTask =
                ModuleLanguageRequestTask.RequestLanguagePkg(
                    this,
                    priorityLevel,
                    priority,
                    timeOut,
                    langResItem,
                    null,
                    null
                );

            // The single item is wrapped in a one-element array, so the same task type serves both
            // single and multiple package downloads.
            var downTask =
                new LangPkgsDownTask(
                    this,
                    reqTask,
                    new LanguageResItem[] { langResItem },
                    timeOut,
                    Config.ResourcePath,
                    progressCallback,
                    (data) =>
                    {
                        // Takes the first package from the result collection through its
                        // enumerator. A null or empty result gives the caller null instead of
                        // throwing.
                        LanguagePkgInfo info = null;
                        var pkgInfos = data as ICollection<LanguagePkgInfo>;
                        if (pkgInfos != null && pkgInfos.Count > 0)
                        {
                            var enumerator = pkgInfos.GetEnumerator();
                            if (enumerator != null && enumerator.MoveNext())
                            {
                                info = enumerator.Current;
                            }
                        }
                        DelegateHelper.InvokeAction(finishedCallback, info);
                    },
                    errorCallback
                );

            AddTask(downTask, priorityLevel, priority);

            return downTask.GUID;
        }

        /// <summary>
        /// 向服务请求国际化语言包集合
        /// </summary>
        public string DownloadLanguagePkgs(
            int priorityLevel,
            PeerPriority priority,
            int timeOut,
            ICollection<LanguageResItem> langResItems,
            Action<float> progressCallback = null,
            Action<ICollection<LanguagePkgInfo>> finishedCallback = null,
            Action<ErrorInfo> errorCallback = null
        )
        {
            // A null or empty collection is rejected, then each item is checked for null and with
            // CheckValid.
            if (langResItems == null || langResItems.Count <= 0)
            {
                ErrorInfo err =
                    new ErrorInfo(ErrorCode.InvalidParameter, "The langResItems can not be null.");
                DelegateHelper.InvokeAction(errorCallback, err);
                return null;
            }
            foreach (var langResItem in langResItems)
            {
                if (langResItem == null || !langResItem.CheckValid())
                {
                    ErrorInfo err =
                        new ErrorInfo(ErrorCode.InvalidParameter, "The item of langResItems can not be null or invalid.");
                    DelegateHelper.InvokeAction(errorCallback, err);
                    return null;
                }
            }
            var reqTask =
                ModuleLanguageRequestTask.RequestLanguagePkgs(
                    this,
                    priorityLevel,
                    priority,
                    timeOut,
                    langResItems,
                    null,
                    null
                );

            // The download task gets the request task and the original items. Its result is cast
            // to a collection of LanguagePkgInfo.
            var downTask =
                new LangPkgsDownTask(
                    this,
                    reqTask,
                    langResItems,
                    timeOut,
                    Config.ResourcePath,
                    progressCallback,
                    (data) => DelegateHelper.InvokeAction(finishedCallback, data as ICollection<LanguagePkgInfo>),
                    errorCallback
                );

            AddTask(downTask, priorityLevel, priority);

            return downTask.GUID;
        }

        #region  Task Manager Functions

        /// <summary>
        /// Returns 0 when there is no task manager. The setter ignores values of 0 or less, so
        /// setting -1 leaves the current count unchanged.
        /// </summary>
        public int MaxRunCount
        {
            get
            {
                if (TaskMr == null)
                {
                    return 0;
                }
                return TaskMr.MaxRunCount;
            }
            set
            {
                if (TaskMr == null || value <= 0)
                {
                    return;
                }
                TaskMr.MaxRunCount = value;
            }
        }

        /// <summary>
        /// Returns false when there is no task manager, and the setter then does nothing.
        /// </summary>
        public bool AutoResumeTask
        {
            get
            {
                if (TaskMr == null)
                {
                    return false;
                }
                return TaskMr.AutoResumeTask;
            }
            set
            {
                if (TaskMr == null)
                {
                    return;
                }
                TaskMr.AutoResumeTask = value;
            }
        }

        /// <summary>
        /// Same rule as MaxRunCount: the getter returns 0 without a manager, and the setter ignores
        /// values of 0 or less.
        /// </summary>
        public int AutoResumeTaskTimes
        {
            get
            {
                if (TaskMr == null)
                {
                    return 0;
                }
                return TaskMr.AutoResumeTaskTimes;
            }
            set
            {
                if (TaskMr == null || value <= 0)
                {
                    return;
                }
                TaskMr.AutoResumeTaskTimes = value;
            }
        }

        /// <summary>
        /// Every Request and Download method in this class queues its task through this method. It
        /// returns false when there is no task manager and otherwise passes on the manager's
        /// result.
        /// </summary>
        public bool AddTask(ITask task, int priorityLevel, PeerPriority priority)
        {
            if (TaskMr == null)
            {
                return false;
            }
            return TaskMr.AddTask(task, priorityLevel, priority);
        }

        /// <summary>
        /// Pauses one task by the GUID that a Request or Download method returned.
        /// </summary>
        public bool PauseTask(string taskID)
        {
            if (TaskMr == null)
            {
                return false;
            }
            return TaskMr.PauseTask(taskID);
        }

        /// <summary>
        /// Pauses the tasks queued at one priority level.
        /// </summary>
        public bool PauseTasks(int priorityLevel)
        {
            if (TaskMr == null)
            {
                return false;
            }
            return TaskMr.PauseTasks(priorityLevel);
        }

        /// <summary>
        /// Pauses all tasks in the manager.
        /// </summary>
        public bool PauseTasks()
        {
            if (TaskMr == null)
            {
                return false;
            }
            return TaskMr.PauseTasks();
        }

        /// <summary>
        /// Resumes one task by its GUID.
        /// </summary>
        public bool ResumeTask(string taskID)
        {
            if (TaskMr == null)
            {
                return false;
            }
            return TaskMr.ResumeTask(taskID);
        }

        /// <summary>
        /// Resumes the tasks at one priority level.
        /// </summary>
        public bool ResumeTasks(int priorityLevel)
        {
            if (TaskMr == null)
            {
                return false;
            }
            return TaskMr.ResumeTasks(priorityLevel);
        }

        /// <summary>
        /// Resumes all tasks in the manager.
        /// </summary>
        public bool ResumeTasks()
        {
            if (TaskMr == null)
            {
                return false;
            }
            return TaskMr.ResumeTasks();
        }

        /// <summary>
        /// Removes one task by its GUID.
        /// </summary>
        public bool RemoveTask(string taskID)
        {
            if (TaskMr == null)
            {
                return false;
            }
            return TaskMr.RemoveTask(taskID);
        }

        /// <summary>
        /// Removes the tasks at one priority level.
        /// </summary>
        public bool RemoveTasks(int priorityLevel)
        {
            if (TaskMr == null)
            {
                return false;
            }
            return TaskMr.RemoveTasks(priorityLevel);
        }

        /// <summary>
        /// Removes all tasks from the manager.
        /// </summary>
        public bool RemoveTasks()
        {
            if (TaskMr == null)
            {
                return false;
            }
            return TaskMr.RemoveTasks();
        }

        /// <summary>
        /// Attaches further callbacks to a queued task by GUID. The type argument is passed on to
        /// the manager together with the typed finished callback.
        /// </summary>
        public bool AddCallbackToTask<T>(
            string taskID,
            Action<float> progressCallback = null,
            Action<T> finishedCallback = null,
            Action<ErrorInfo> errorCallback = null
        )
        {
            if (TaskMr == null)
            {
                return false;
            }
            return TaskMr.AddCallbackToTask(taskID, progressCallback, finishedCallback, errorCallback);
        }

        /// <summary>
        /// Detaches callbacks from a task. The same type argument and delegate instances must be
        /// used as when they were added.
        /// </summary>
        public bool RemoveCallbackFromTask<T>(
            string taskID,
            Action<float> progressCallback = null,
            Action<T> finishedCallback = null,
            Action<ErrorInfo> errorCallback = null
        )
        {
            if (TaskMr == null)
            {
                return false;
            }
            return TaskMr.RemoveCallbackFromTask(taskID, progressCallback, finishedCallback, errorCallback);
        }

        /// <summary>
        /// The callback receives a collection of task IDs. With no task manager, the registration
        /// is dropped without any error.
        /// </summary>
        public void RegisterRemoveTaskCallback(Action<ICollection<string>> callback)
        {
            if (TaskMr == null)
            {
                return;
            }

            TaskMr.RegisterRemoveTaskCallback(callback);
        }

        /// <summary>
        /// Mirror of the registration above. It does nothing when there is no task manager.
        /// </summary>
        public void UnregisterRemoveTaskCallback(Action<ICollection<string>> callback)
        {
            if (TaskMr == null)
            {
                return;
            }

            TaskMr.UnregisterRemoveTaskCallback(callback);
        }

        /// <summary>
        /// Changes a queued task's priority level and peer priority by GUID.
        /// </summary>
        public bool SetTaskPriority(string taskID, int priorityLevel, PeerPriority priority)
        {
            if (TaskMr == null)
            {
                return false;
            }
            return TaskMr.SetTaskPriority(taskID, priorityLevel, priority);
        }

        /// <summary>
        /// Asks the manager whether a task in error can be resumed. It returns false when there is
        /// no task manager.
        /// </summary>
        public bool CheckErrorTaskCanResume(string taskID)
        {
            if (TaskMr == null)
            {
                return false;
            }
            return TaskMr.CheckErrorTaskCanResume(taskID);
        }

        #endregion

    }
}
