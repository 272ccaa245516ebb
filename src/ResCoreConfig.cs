/*
 * Holds the settings of the resource center: config, cache and resource paths, versions, language,
 * quality, service platform, run mode and application tag. The constructors and both Refresh
 * methods store values through the ten-argument Refresh, which fills in a default config path,
 * adds a trailing separator to the resource path and maps language codes. The public constructor
 * stores its arguments without validation; Refresh(ResCoreConfig) first runs CheckParamsIsValid on
 * the incoming config and copies nothing if it fails. Validation can create the resource and share
 * cache folders on disk.
 */
using System;
using System.IO;
using VLabPlatform;

namespace VLabResource
{
    /// <summary>
    /// 资源中心配置类
    /// </summary>
    public class ResCoreConfig
    {
        /// <summary>
        /// 简体中文语言代码
        /// </summary>
        public const string LANG_CODE_ZH_CN = "zh_CN";
        /// <summary>
        /// ar_EG is rewritten to ar_SA by CorrectLanguageCode; no other code is changed.
        /// </summary>
        private const string LANG_CODE_AR_EG = "ar_EG";
        private const string LANG_CODE_AR_SA = "ar_SA";

        /// <summary>
        /// 资源中心配置文件存储路径
        /// </summary>
        public string CfgFilePath { get; protected set; }

        /// <summary>
        /// 分享缓存路径
        /// </summary>
        public string ShareCachePath { get; protected set; }

        /// <summary>
        /// 资源存储路径（末尾含分隔符）
        /// </summary>
        public string ResourcePath { get; protected set; }

        /// <summary>
        /// 播放器版本号
        /// </summary>
        public string PlayerVersion { get; protected internal set; }

        /// <summary>
        /// 引擎版本号
        /// </summary>
        public string EngineVersion { get; protected internal set; }

        /// <summary>
        /// 语言代码
        /// </summary>
        public string LanguageCode { get; protected set; }

        /// <summary>
        /// 资源质量
        /// </summary>
        public int ResourceQuality { get; protected set; }

        /// <summary>
        /// 云平台不同环境
        /// </summary>
        public ServicePlatform ServicePlatform { get; protected set; }

        /// <summary>
        /// 运行方式
        /// </summary>
        public RunTimeMode RunTimeMode { get; protected set; }

        /// <summary>
        /// 应用名称
        /// </summary>
        public string ApplicationTag { get; protected set; }

        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="cfgFilePath">配置文件路径</param>
        /// <param name="shareCachePath">分享缓存路径</param>
        /// <param name="resourcePath">资源存储路径</param>
        /// <param name="playerVersion">播放器版本号</param>
        /// <param name="engineVersion">引擎版本号</param>
        /// <param name="languageCode">语言代码</param>
        /// <param name="servicePlatform">云平台</param>
        /// <param name="runTimeMode">运行方式</param>
        /// <param name="applicationTag">应用名称</param>
        /// <param name="resourceQuality">资源质量</param>
        public ResCoreConfig(string cfgFilePath, string shareCachePath, string resourcePath, string playerVersion, string engineVersion, string languageCode = LANG_CODE_ZH_CN, ServicePlatform servicePlatform = ServicePlatform.ModuleRaldeDor, RunTimeMode runTimeMode = RunTimeMode.Player, string applicationTag = null, int resourceQuality = 5)
        {
            // No validation here: empty paths or versions are stored as given and are only caught
            // when CheckParamsIsValid runs on this object.
            Refresh(cfgFilePath, shareCachePath, resourcePath, playerVersion, engineVersion, languageCode, servicePlatform, runTimeMode, applicationTag, resourceQuality);
        }

        /// <summary>
        /// 刷新配置项
        /// </summary>
        /// <param name="cfgFilePath"></param>
        /// <param name="shareCachePath"></param>
        /// <param name="resourcePath"></param>
        /// <param name="playerVersion"></param>
        /// <param name="engineVersion"></param>
        /// <param name="languageCode"></param>
        /// <param name="servicePlatform"></param>
        protected void Refresh(string cfgFilePath, string shareCachePath, string resourcePath, string playerVersion, string engineVersion, string languageCode, ServicePlatform servicePlatform, RunTimeMode runTimeMode, string applicationTag, int resourceQuality = 5)
        {
            if (string.IsNullOrEmpty(cfgFilePath))
            {
                // Default path: the application base folder plus "/Config/". The format adds a
                // slash without checking whether the base folder already ends with a separator.
                cfgFilePath = string.Format("{0}/Config/", AppDomain.CurrentDomain.BaseDirectory);
            }
            if (!string.IsNullOrEmpty(resourcePath))
            {
                // E.g. "D:/Res" becomes "D:/Res/", while "D:\Res\" is kept; a null or empty path
                // is stored unchanged and later fails CheckParamsIsValid.
                if (!resourcePath.EndsWith("/") && !resourcePath.EndsWith("\\"))
                {
                    resourcePath += '/';
                }
            }

            CfgFilePath = cfgFilePath;
            ShareCachePath = shareCachePath;
            ResourcePath = resourcePath;
            PlayerVersion = playerVersion;
            EngineVersion = engineVersion;
            // CorrectLanguageCode is applied on every store; applying it to an already mapped code
            // leaves it as is.
            LanguageCode = CorrectLanguageCode(languageCode);
            ServicePlatform = servicePlatform;
            RunTimeMode = runTimeMode;
            ApplicationTag = applicationTag;
            ResourceQuality = resourceQuality;
        }
        /// <summary>
        /// If config is null or invalid, Refresh returns false and the new instance keeps default
        /// values: null strings, quality 0 and the enums' default values.
        /// </summary>
        protected internal ResCoreConfig(ResCoreConfig config)
        {
            Refresh(config);
        }

        /// <summary>
        /// 刷新配置
        /// </summary>
        /// <param name="config"></param>
        protected internal bool Refresh(ResCoreConfig config)
        {
            // Validation runs on the incoming config, not on this one, and may create its folders;
            // on failure this instance keeps all of its current values.
            if (null == config || !config.CheckParamsIsValid())
            {
                LogUtility.LogWarning("[ResCenterConfig] Refresh config error: The newConfig is null or invalid.");
                return false;
            }

            //如果检测没有问题则直接刷新
            Refresh(config.CfgFilePath, config.ShareCachePath, config.ResourcePath, config.PlayerVersion, config.EngineVersion, config.LanguageCode, config.ServicePlatform, config.RunTimeMode, config.ApplicationTag, config.ResourceQuality);

            return true;
        }

        /// <summary>
        /// 检查参数是否有效
        /// </summary>
        protected internal bool CheckParamsIsValid()
        {
            // Checks run in a fixed order and stop at the first problem, logging one warning for
            // it.
            if (string.IsNullOrEmpty(CfgFilePath))
            {
                LogUtility.LogWarning("[ResCenterConfig] CheckParamsIsValid: The CfgFilePath is null or empty.");
                return false;
            }

            if (string.IsNullOrEmpty(ResourcePath))
            {
                LogUtility.LogWarning("[ResCenterConfig] CheckParamsIsValid: The ResourceCachePath is null or empty.");
                return false;
            }

            Exception error;
            // Besides checking, this creates the resource folder when it does not exist yet.
            if (!CheckDirectory(ResourcePath, out error))
            {
                // error is non-null here because CheckDirectory sets it whenever it returns false.
                LogUtility.LogWarning("[ResCenterConfig] CheckParamsIsValid: {0}\r\n{1}", error.Message, error.StackTrace);
                return false;
            }
            // 分享缓存路径可以为空
            if (!string.IsNullOrEmpty(ShareCachePath) && !CheckDirectory(ShareCachePath, out error))
            {
                // A non-empty share cache path is created if missing, like the resource folder.
                LogUtility.LogWarning("[ResCenterConfig] CheckParamsIsValid: {0}\r\n{1}", error.Message, error.StackTrace);
                return false;
            }
            // Versions and language code only need to be non-empty; their format is not checked.
            if (string.IsNullOrEmpty(PlayerVersion) || string.IsNullOrEmpty(EngineVersion) || string.IsNullOrEmpty(LanguageCode))
            {
                LogUtility.LogWarning("[ResCenterConfig] CheckParamsIsValid: The PlayerVersion or EngineVersion or LanguageCode is null or empty.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// 设置语言
        /// </summary>
        /// <param name="languageCode"></param>
        protected internal bool SetLanguage(string languageCode)
        {
            // Null or empty is rejected with a warning and leaves LanguageCode unchanged; any
            // other string is accepted after mapping.
            if (string.IsNullOrEmpty(languageCode))
            {
                LogUtility.LogWarning("[ResCenterConfig] SwitchLanguage error: The languageCode is null or empty.");
                return false;
            }

            LanguageCode = CorrectLanguageCode(languageCode);
            return true;
        }

        /// <summary>
        /// 语言代码修正
        /// </summary>
        /// <param name="languageCode"></param>
        protected string CorrectLanguageCode(string languageCode)
        {
            //按照平台的要求转换
            if (languageCode == LANG_CODE_AR_EG)
            {
                // Exact, case-sensitive match: "ar_EG" becomes "ar_SA", while "ar_eg" or null pass
                // through unchanged.
                languageCode = LANG_CODE_AR_SA;
            }

            return languageCode;
        }

        /// <summary>
        /// 检查文件夹
        /// </summary>
        protected bool CheckDirectory(string dir, out Exception error)
        {
            error = null;

            // An existing folder passes without further checks; only a missing one is created.
            if (!Directory.Exists(dir))
            {
                try
                {
                    Directory.CreateDirectory(dir);
                }
                catch (Exception ex)
                {
                    // The exception is handed back instead of logged, so the caller decides how to
                    // report it.
                    error = ex;
                    return false;
                }
            }

            return true;
        }
    }
}
