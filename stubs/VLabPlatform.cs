// Stand-in for the maker's VLabPlatform library, the client of the lab platform's service. The
// service is replaced by a module catalogue: a JSON file named by the service config
// (ModuleServices.json, {"Catalogue": "<path>"}), read again on every request. What the requests
// answer is cached, with each record's local state, in ModuleRecords.json under the resource
// path. Written from the callers in src/; not the maker's code.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using LitJson;
using Newtonsoft.Json;
using VLab.WebRquest;
using VLabInterface;

namespace VLabPlatform.Single
{
    /// <summary>
    /// One lazily created instance per process, built through T's non-public constructor.
    /// </summary>
    public abstract class Singleton<T> : VLab.WebRquest.Single.Singleton<T> where T : class
    {
    }
}

namespace VLabPlatform
{
    public enum ServicePlatform
    {
        Module101,
        ModuleRaldeDor,
    }

    public enum RunTimeMode
    {
        Player,
    }

    public enum ModulePackageState
    {
        Outdated,
        Latest,
    }

    public static class PlatformHelper
    {
        /// <summary>
        /// Suffix of a module's unpack folder: {storeDir}{code}_pc.
        /// </summary>
        public static string PublishStandalone
        {
            get { return "_pc"; }
        }
    }

    public static class NMDrugLanguagePkgHelper
    {
        public static string GetLanguagePkgFile(string moduleDir, string languageCode)
        {
            return string.Format("{0}/Language/{1}.json", moduleDir, languageCode);
        }
    }

    #region dependencies

    public abstract class AbstractDependency
    {
        public string Code { get; protected set; }

        /// <summary>
        /// COMPONENT, EQUIPMENT, DRUG, EXP_INSTALLATION, CHEMICAL_CONFIG or RESOURCE.
        /// </summary>
        public string ResourceType { get; protected set; }

        public string Version { get; protected set; }
    }

    /// <summary>
    /// One item of a "Dependencies" array, as written in the catalogue and in EngineMeta.json.
    /// </summary>
    public class NewModuleDependencyItem
    {
        public string Code { get; set; }

        public string ResourceType { get; set; }

        public string Version { get; set; }

        public bool CheckIsValid()
        {
            return !string.IsNullOrEmpty(Code) && !string.IsNullOrEmpty(ResourceType);
        }
    }

    public class NewModuleDependency : AbstractDependency
    {
        public NewModuleDependency(NewModuleDependencyItem item)
        {
            Code = item.Code;
            ResourceType = item.ResourceType;
            Version = item.Version;
        }
    }

    #endregion

    #region package and meta descriptors

    // The catalogue's fields are set by JSON deserialization.
#pragma warning disable CS0649

    /// <summary>
    /// A module package as the catalogue lists it; PackageUrl is absolute once the catalogue is read.
    /// </summary>
    public abstract class AbstractModuleData
    {
        [JsonProperty("code")]
        public string Code { get; internal set; }

        [JsonProperty("version")]
        public string Version { get; internal set; }

        [JsonProperty("releaseNum")]
        public int ReleaseNum { get; internal set; }

        [JsonProperty("package")]
        public string PackageUrl { get; internal set; }

        [JsonProperty("dependencies")]
        internal List<NewModuleDependencyItem> dependencyItems;

        private List<AbstractDependency> dependencies;

        [JsonIgnore]
        public List<AbstractDependency> Dependencies
        {
            get
            {
                return dependencies ?? (dependencies = (dependencyItems ?? new List<NewModuleDependencyItem>())
                    .ConvertAll<AbstractDependency>(item => new NewModuleDependency(item)));
            }
        }
    }

    public abstract class AbstractResourceModuleData : AbstractModuleData
    {
        [JsonProperty("resourceType")]
        public string ConcreteType { get; internal set; }

        [JsonProperty("quality")]
        public int Quality { get; internal set; }
    }

    /// <summary>
    /// One catalogue entry, of any kind.
    /// </summary>
    internal sealed class CatalogueItem : AbstractResourceModuleData
    {
        [JsonProperty("name")]
        internal string name;

        [JsonProperty("classification")]
        internal string classification;

        [JsonProperty("tags")]
        internal List<string> tags;

        [JsonProperty("id")]
        internal int id;

        [JsonProperty("language")]
        internal string language;
    }

#pragma warning restore CS0649

    public abstract class AbstractLanguagePkgModuleData
    {
        internal CatalogueItem item;

        public string PackageUrl
        {
            get { return item.PackageUrl; }
        }

        public string Code
        {
            get { return item.Code; }
        }

        public string Version
        {
            get { return item.Version; }
        }

        public string LanguageCode
        {
            get { return item.language; }
        }
    }

    /// <summary>
    /// The meta data shares its dependency list with the module's package.
    /// </summary>
    public abstract class AbstractMetaData
    {
        internal CatalogueItem item;

        public List<AbstractDependency> Dependencies
        {
            get { return item.Dependencies; }
        }
    }

    public abstract class AbstractEquipmentMetaData : AbstractMetaData
    {
    }

    internal sealed class LanguagePkgModuleData : AbstractLanguagePkgModuleData
    {
    }

    internal sealed class ModuleMetaData : AbstractEquipmentMetaData
    {
    }

    #endregion

    #region module records

    /// <summary>
    /// A cached catalogue entry with the state of its local copy. When the record is intact and
    /// marked dirty, the core takes the online version, release number and quality as the local
    /// ones and saves the record file.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public abstract class ModuleRecord
    {
        [JsonProperty]
        internal CatalogueItem item;

        [JsonProperty]
        internal bool isIntact;

        internal bool isMetaDirty;

        internal PlatformCore core;

        public string Code
        {
            get { return item.Code; }
        }

        public string Name
        {
            get { return item.name; }
        }

        public string OnlineVersion
        {
            get { return item.Version; }
        }

        public int OnLineReleaseNum
        {
            get { return item.ReleaseNum; }
        }

        public int OnLineQuality
        {
            get { return item.Quality; }
        }

        [JsonProperty]
        public string LocalVersion { get; internal set; }

        [JsonProperty]
        public int LocalReleaseNum { get; internal set; }

        [JsonProperty]
        public int LocalQuality { get; internal set; }

        public bool IsIntact
        {
            get { return isIntact; }
            set
            {
                isIntact = value;
                core?.OnRecordChanged(this);
            }
        }

        public bool IsMetaDirty
        {
            get { return isMetaDirty; }
            set
            {
                isMetaDirty = value;
                core?.OnRecordChanged(this);
            }
        }

        public ModulePackageState PackageStatus
        {
            get
            {
                bool latest = isIntact && LocalVersion == OnlineVersion && LocalReleaseNum == OnLineReleaseNum && LocalQuality == OnLineQuality;
                return latest ? ModulePackageState.Latest : ModulePackageState.Outdated;
            }
        }
    }

    public class ModuleComponentData : ModuleRecord
    {
        public AbstractModuleData ModuleData
        {
            get { return item; }
        }

        public AbstractMetaData MetaData
        {
            get { return new ModuleMetaData() { item = item }; }
        }
    }

    public class ModuleEquipmentData : ModuleRecord
    {
        public AbstractModuleData ModuleData
        {
            get { return item; }
        }

        public AbstractEquipmentMetaData MetaData
        {
            get { return new ModuleMetaData() { item = item }; }
        }
    }

    public class ModuleDrugData : ModuleRecord
    {
        public AbstractModuleData ModuleData
        {
            get { return item; }
        }

        public AbstractMetaData MetaData
        {
            get { return new ModuleMetaData() { item = item }; }
        }
    }

    public class ModuleConfigData : ModuleRecord
    {
        public AbstractModuleData ModuleData
        {
            get { return item; }
        }
    }

    public class ModuleResourceData : ModuleRecord
    {
        public AbstractResourceModuleData ModuleData
        {
            get { return item; }
        }
    }

    public class ModuleInstallationData : ModuleRecord
    {
        public AbstractModuleData ModuleData
        {
            get { return item; }
        }
    }

    public class ModuleLanguagePkgData : ModuleRecord
    {
        public AbstractLanguagePkgModuleData ModuleData
        {
            get { return new LanguagePkgModuleData() { item = item }; }
        }

        public string LanguageCode
        {
            get { return item.language; }
        }
    }

    /// <summary>
    /// One page of a catalogue answer; pages are numbered from 0.
    /// </summary>
    public class ModuleDataPage<T>
    {
        public List<T> Items { get; internal set; }
    }

    public class ModuleEquipmentDataList : ModuleDataPage<ModuleEquipmentData> { }

    public class ModuleComponentDataList : ModuleDataPage<ModuleComponentData> { }

    public class ModuleResourceDataList : ModuleDataPage<ModuleResourceData> { }

    public class ModuleDrugDataList : ModuleDataPage<ModuleDrugData> { }

    public class ModuleConfigDataList : ModuleDataPage<ModuleConfigData> { }

    public class ModuleInstallationDataList : ModuleDataPage<ModuleInstallationData> { }

    #endregion

    #region request items

    public class LanguageResItem
    {
        public string code;
        public string version;

        public LanguageResItem(string code, string version)
        {
            this.code = code;
            this.version = version;
        }

        public bool CheckValid()
        {
            return !string.IsNullOrEmpty(code);
        }
    }

    public class ResourceResItem
    {
        public string code;
        public string version;

        public ResourceResItem(string code, string version)
        {
            this.code = code;
            this.version = version;
        }

        public bool CheckValid()
        {
            return !string.IsNullOrEmpty(code);
        }
    }

    #endregion

    /// <summary>
    /// Drug data of a lab file: Code from DrugABName, ContainerCode from InstrumnetId and
    /// DependentCodes from DependenceABName split on '|'. Data without a DrugABName is no drug.
    /// </summary>
    public abstract class AbstractDrugCfg
    {
        public string Code { get; private set; }

        public string ContainerCode { get; private set; }

        public IEnumerable<string> DependentCodes { get; private set; }

        public static AbstractDrugCfg Parse(JsonData json)
        {
            if (json == null || !json.IsObject)
            {
                return null;
            }
            var values = new Dictionary<string, string>();
            foreach (string key in json.Keys)
            {
                values[key] = json[key] == null ? null : json[key].ToString();
            }
            return Create(values);
        }

        public static AbstractDrugCfg Parse(string json)
        {
            try
            {
                return Parse(JsonMapper.ToObject(json));
            }
            catch (LitJson.JsonException)
            {
                return null;
            }
        }

        /// <summary>
        /// Reads the key = "value" pairs of a Lua table, or the "key": "value" pairs of JSON.
        /// </summary>
        public static AbstractDrugCfg ParseFromLuaData(string luaData)
        {
            var values = new Dictionary<string, string>();
            foreach (Match match in Regex.Matches(luaData ?? string.Empty, @"\[?""?(\w+)""?\]?\s*[:=]\s*""?([^"",}\r\n]*)""?"))
            {
                values[match.Groups[1].Value] = match.Groups[2].Value.Trim();
            }
            return Create(values);
        }

        private static AbstractDrugCfg Create(Dictionary<string, string> values)
        {
            string code, container, dependents;
            if (!values.TryGetValue("DrugABName", out code) || string.IsNullOrEmpty(code))
            {
                return null;
            }
            values.TryGetValue("InstrumnetId", out container);
            values.TryGetValue("DependenceABName", out dependents);
            return new DrugCfg()
            {
                Code = code,
                ContainerCode = container,
                DependentCodes = string.IsNullOrEmpty(dependents) ? null : dependents.Split('|'),
            };
        }

        private sealed class DrugCfg : AbstractDrugCfg
        {
        }
    }

    public class PlatCoreConfig
    {
        internal string serviceCfgPath;
        internal string resourcePath;
        internal string languageCode;

        /// <summary>
        /// The catalogue is not versioned by player or engine, and serves one quality per resource,
        /// so those arguments are not kept.
        /// </summary>
        public PlatCoreConfig(string serviceCfgPath, string resourcePath, string playerVersion, string engineVersion, string languageCode, ServicePlatform servicePlatform, RunTimeMode runTimeMode, int resourceQuality)
        {
            this.serviceCfgPath = serviceCfgPath;
            this.resourcePath = resourcePath;
            this.languageCode = languageCode;
        }
    }

    public static class VLabPlatformFactory
    {
        /// <summary>
        /// The catalogue is read from disk, so the web-request manager is not needed by the core.
        /// </summary>
        public static IVLabPlatformCore CreateCore(IWebRquestMrCore webRquestMr, PlatCoreConfig config)
        {
            return new PlatformCore(config);
        }
    }

    public interface IVLabPlatformCore
    {
        void UpdateConfig(string serviceCfgPath);
        void UpdatePlayerVersion(string playerVersion);
        void UpdateEngineVersion(string engineVersion);
        void SwitchLanguage(string languageCode);

        ICollection<ModuleEquipmentData> GetAllEquipments();
        ICollection<ModuleEquipmentData> GetClassifiedEquipments(string classificate);
        ICollection<ModuleEquipmentData> GetClassifiedEquipments(ICollection<string> classificates);
        ICollection<ModuleEquipmentData> GetEquipmentsByCodes(ICollection<string> codes);
        ModuleEquipmentData GetEquipmentByCode(string code);
        string GetEquipCodeByID(int id);
        AbstractEquipmentMetaData GetEquipmentMetaDataByCode(string code);
        ICollection<ModuleComponentData> GetAllComponents();
        ICollection<ModuleComponentData> GetClassifiedComponents(string classificate);
        ICollection<ModuleComponentData> GetComponentsByCodes(ICollection<string> codes);
        ModuleComponentData GetComponentByCode(string code);
        ICollection<ModuleResourceData> GetAllResources();
        ICollection<ModuleResourceData> GetResourcesByCodes(ICollection<string> codes);
        ModuleResourceData GetResourceByCode(string code);
        ICollection<ModuleDrugData> GetAllDrugs();
        ICollection<ModuleDrugData> GetClassifiedDrugs(string classificate);
        ICollection<ModuleDrugData> GetDrugsByCodes(ICollection<string> codes);
        ModuleDrugData GetDrugByCode(string code);
        ICollection<ModuleConfigData> GetAllConfigs();
        ICollection<ModuleConfigData> GetConfigsByCodes(ICollection<string> codes);
        ModuleConfigData GetConfigByCode(string code);
        ModuleLanguagePkgData GetLanguagePkg(string code);

        void RequestAllEquipments(ICollection<string> tags, string keyword, int timeOut, int priorityLevel, Action<bool, ICollection<ModuleEquipmentData>> finishedCallback, Action<ErrorInfo> errorCallback);
        void RequestAllEquipmentsByPage(ICollection<string> tags, string keyword, uint pageIndex, uint pageSize, int timeOut, int priorityLevel, Action<bool, ModuleEquipmentDataList> finishedCallback, Action<ErrorInfo> errorCallback);
        void RequestEquipmentsByCodes(ICollection<string> codes, int timeOut, int priorityLevel, Action<bool, ICollection<ModuleEquipmentData>> finishedCallback, Action<ErrorInfo> errorCallback);
        void RequestClassifyEquipments(ICollection<string> classificates, int timeOut, int priorityLevel, Action<bool, ICollection<ModuleEquipmentData>> finishedCallback, Action<ErrorInfo> errorCallback);
        void RequestAllComponents(string classificate, int timeOut, int priorityLevel, Action<bool, ICollection<ModuleComponentData>> finishedCallback, Action<ErrorInfo> errorCallback);
        void RequestAllComponentsByPage(string classificate, uint pageIndex, uint pageSize, int timeOut, int priorityLevel, Action<bool, ModuleComponentDataList> finishedCallback, Action<ErrorInfo> errorCallback);
        void RequestComponentsByCodes(ICollection<string> codes, int timeOut, int priorityLevel, Action<bool, ICollection<ModuleComponentData>> finishedCallback, Action<ErrorInfo> errorCallback);
        void RequestAllResources(string resType, int timeOut, int priorityLevel, Action<bool, ICollection<ModuleResourceData>> finishedCallback, Action<ErrorInfo> errorCallback);
        void RequestAllResourcesByPage(string resType, uint pageIndex, uint pageSize, int timeOut, int priorityLevel, Action<bool, ModuleResourceDataList> finishedCallback, Action<ErrorInfo> errorCallback);
        void RequestResourcesByCodes(ICollection<string> codes, int timeOut, int priorityLevel, Action<bool, ICollection<ModuleResourceData>> finishedCallback, Action<ErrorInfo> errorCallback);
        void RequestResourceByCodeForVersion(string code, string version, int timeOut, int priorityLevel, Action<bool, ModuleResourceData> finishedCallback, Action<ErrorInfo> errorCallback);
        void RequestResourcesByCodesForVersion(ICollection<ResourceResItem> items, int timeOut, int priorityLevel, Action<bool, ICollection<ModuleResourceData>> finishedCallback, Action<ErrorInfo> errorCallback);
        void RequestAllInstallations(ICollection<string> tags, string keyword, int timeOut, int priorityLevel, Action<bool, ICollection<ModuleInstallationData>> finishedCallback, Action<ErrorInfo> errorCallback);
        void RequestAllInstallationsByPage(ICollection<string> tags, string keyword, uint pageIndex, uint pageSize, int timeOut, int priorityLevel, Action<bool, ModuleInstallationDataList> finishedCallback, Action<ErrorInfo> errorCallback);
        void RequestInstallationsByCodes(ICollection<string> codes, int timeOut, int priorityLevel, Action<bool, ICollection<ModuleInstallationData>> finishedCallback, Action<ErrorInfo> errorCallback);
        void RequestAllDrugs(ICollection<string> tags, string keyword, int timeOut, int priorityLevel, Action<bool, ICollection<ModuleDrugData>> finishedCallback, Action<ErrorInfo> errorCallback);
        void RequestAllDrugsByPage(ICollection<string> tags, string keyword, uint pageIndex, uint pageSize, int timeOut, int priorityLevel, Action<bool, ModuleDrugDataList> finishedCallback, Action<ErrorInfo> errorCallback);
        void RequestDrugsByCodes(ICollection<string> codes, int timeOut, int priorityLevel, Action<bool, ICollection<ModuleDrugData>> finishedCallback, Action<ErrorInfo> errorCallback);
        void RequestAllConfigs(int timeOut, int priorityLevel, Action<bool, ICollection<ModuleConfigData>> finishedCallback, Action<ErrorInfo> errorCallback);
        void RequestAllConfigsByPage(uint pageIndex, uint pageSize, int timeOut, int priorityLevel, Action<bool, ModuleConfigDataList> finishedCallback, Action<ErrorInfo> errorCallback);
        void RequestConfigByCode(string code, int timeOut, int priorityLevel, Action<bool, ICollection<ModuleConfigData>> finishedCallback, Action<ErrorInfo> errorCallback);
        void RequestLanguagePkg(LanguageResItem item, int timeOut, int priorityLevel, Action<bool, ModuleLanguagePkgData> finishedCallback, Action<ErrorInfo> errorCallback);
        void RequestLanguagePkgs(ICollection<LanguageResItem> items, int timeOut, int priorityLevel, Action<bool, ICollection<ModuleLanguagePkgData>> finishedCallback, Action<ErrorInfo> errorCallback);
    }
}
