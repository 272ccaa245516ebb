// Stand-in for the maker's VLabPlatform library, continued: the platform core, which answers the
// service requests from the module catalogue and keeps the records it answered. Written from the
// callers in src/; not the maker's code.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using VLabInterface;

namespace VLabPlatform
{
    /// <summary>
    /// Every request filters the catalogue by its arguments, caches the records it answers and calls
    /// back once before it returns: finished with the answer, unknown codes left out, or error when
    /// the service config or the catalogue cannot be read. The Get methods read only the cache.
    /// </summary>
    internal sealed class PlatformCore : IVLabPlatformCore
    {
        private const string Equipments = "equipments";
        private const string Components = "components";
        private const string Drugs = "drugs";
        private const string Configs = "configs";
        private const string Resources = "resources";
        private const string Installations = "installations";
        private const string LanguagePkgs = "languagePkgs";

        /// <summary>
        /// The record type of each kind; the kinds are also the catalogue's keys.
        /// </summary>
        private static readonly Dictionary<string, Type> kinds = new Dictionary<string, Type>()
        {
            { Equipments, typeof(ModuleEquipmentData) },
            { Components, typeof(ModuleComponentData) },
            { Drugs, typeof(ModuleDrugData) },
            { Configs, typeof(ModuleConfigData) },
            { Resources, typeof(ModuleResourceData) },
            { Installations, typeof(ModuleInstallationData) },
            { LanguagePkgs, typeof(ModuleLanguagePkgData) },
        };

        private readonly object locker = new object();
        private readonly string recordFile;
        private string serviceCfgPath;
        private string languageCode;

        /// <summary>
        /// Kind, then key: a language pack's key is "{code}|{language}", any other record's its code.
        /// </summary>
        private readonly Dictionary<string, Dictionary<string, ModuleRecord>> records = new Dictionary<string, Dictionary<string, ModuleRecord>>();

        public PlatformCore(PlatCoreConfig config)
        {
            serviceCfgPath = config.serviceCfgPath;
            languageCode = config.languageCode;
            recordFile = config.resourcePath + "ModuleRecords.json";
            if (File.Exists(recordFile))
            {
                var saved = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, JObject>>>(File.ReadAllText(recordFile));
                foreach (var kind in saved)
                {
                    foreach (var record in kind.Value)
                    {
                        var loaded = (ModuleRecord)record.Value.ToObject(kinds[kind.Key]);
                        loaded.core = this;
                        Records(kind.Key).Add(record.Key, loaded);
                    }
                }
            }
        }

        #region configuration

        public void UpdateConfig(string serviceCfgPath)
        {
            lock (locker)
            {
                this.serviceCfgPath = serviceCfgPath;
            }
        }

        /// <summary>
        /// The catalogue is not versioned by player or engine.
        /// </summary>
        public void UpdatePlayerVersion(string playerVersion)
        {
        }

        public void UpdateEngineVersion(string engineVersion)
        {
        }

        public void SwitchLanguage(string languageCode)
        {
            lock (locker)
            {
                this.languageCode = languageCode;
            }
        }

        #endregion

        #region cache reads

        public ICollection<ModuleEquipmentData> GetAllEquipments() => Cached<ModuleEquipmentData>(Equipments, record => true);

        public ICollection<ModuleEquipmentData> GetClassifiedEquipments(string classificate) => Cached<ModuleEquipmentData>(Equipments, record => record.item.classification == classificate);

        public ICollection<ModuleEquipmentData> GetClassifiedEquipments(ICollection<string> classificates) => Cached<ModuleEquipmentData>(Equipments, record => classificates != null && classificates.Contains(record.item.classification));

        public ICollection<ModuleEquipmentData> GetEquipmentsByCodes(ICollection<string> codes) => Cached<ModuleEquipmentData>(Equipments, record => codes != null && codes.Contains(record.Code));

        public ModuleEquipmentData GetEquipmentByCode(string code) => Get<ModuleEquipmentData>(Equipments, code);

        /// <summary>
        /// The numeric ids of equipments and components share one space.
        /// </summary>
        public string GetEquipCodeByID(int id) => Cached<ModuleRecord>(Equipments, record => record.item.id == id).Concat(Cached<ModuleRecord>(Components, record => record.item.id == id)).Select(record => record.Code).FirstOrDefault();

        public AbstractEquipmentMetaData GetEquipmentMetaDataByCode(string code) => GetEquipmentByCode(code)?.MetaData;

        public ICollection<ModuleComponentData> GetAllComponents() => Cached<ModuleComponentData>(Components, record => true);

        public ICollection<ModuleComponentData> GetClassifiedComponents(string classificate) => Cached<ModuleComponentData>(Components, record => record.item.classification == classificate);

        public ICollection<ModuleComponentData> GetComponentsByCodes(ICollection<string> codes) => Cached<ModuleComponentData>(Components, record => codes != null && codes.Contains(record.Code));

        public ModuleComponentData GetComponentByCode(string code) => Get<ModuleComponentData>(Components, code);

        public ICollection<ModuleResourceData> GetAllResources() => Cached<ModuleResourceData>(Resources, record => true);

        public ICollection<ModuleResourceData> GetResourcesByCodes(ICollection<string> codes) => Cached<ModuleResourceData>(Resources, record => codes != null && codes.Contains(record.Code));

        public ModuleResourceData GetResourceByCode(string code) => Get<ModuleResourceData>(Resources, code);

        public ICollection<ModuleDrugData> GetAllDrugs() => Cached<ModuleDrugData>(Drugs, record => true);

        public ICollection<ModuleDrugData> GetClassifiedDrugs(string classificate) => Cached<ModuleDrugData>(Drugs, record => record.item.classification == classificate);

        public ICollection<ModuleDrugData> GetDrugsByCodes(ICollection<string> codes) => Cached<ModuleDrugData>(Drugs, record => codes != null && codes.Contains(record.Code));

        public ModuleDrugData GetDrugByCode(string code) => Get<ModuleDrugData>(Drugs, code);

        public ICollection<ModuleConfigData> GetAllConfigs() => Cached<ModuleConfigData>(Configs, record => true);

        public ICollection<ModuleConfigData> GetConfigsByCodes(ICollection<string> codes) => Cached<ModuleConfigData>(Configs, record => codes != null && codes.Contains(record.Code));

        public ModuleConfigData GetConfigByCode(string code) => Get<ModuleConfigData>(Configs, code);

        public ModuleLanguagePkgData GetLanguagePkg(string code) => Get<ModuleLanguagePkgData>(LanguagePkgs, code + "|" + languageCode);

        #endregion

        #region service requests

        public void RequestAllEquipments(ICollection<string> tags, string keyword, int timeOut, int priorityLevel, Action<bool, ICollection<ModuleEquipmentData>> finishedCallback, Action<ErrorInfo> errorCallback)
            => Answer<ICollection<ModuleEquipmentData>>(() => Find<ModuleEquipmentData>(Equipments, item => Match(item, tags, keyword)), finishedCallback, errorCallback);

        public void RequestAllEquipmentsByPage(ICollection<string> tags, string keyword, uint pageIndex, uint pageSize, int timeOut, int priorityLevel, Action<bool, ModuleEquipmentDataList> finishedCallback, Action<ErrorInfo> errorCallback)
            => Answer(() => Page<ModuleEquipmentDataList, ModuleEquipmentData>(Find<ModuleEquipmentData>(Equipments, item => Match(item, tags, keyword)), pageIndex, pageSize), finishedCallback, errorCallback);

        public void RequestEquipmentsByCodes(ICollection<string> codes, int timeOut, int priorityLevel, Action<bool, ICollection<ModuleEquipmentData>> finishedCallback, Action<ErrorInfo> errorCallback)
            => Answer<ICollection<ModuleEquipmentData>>(() => Find<ModuleEquipmentData>(Equipments, item => codes.Contains(item.Code)), finishedCallback, errorCallback);

        public void RequestClassifyEquipments(ICollection<string> classificates, int timeOut, int priorityLevel, Action<bool, ICollection<ModuleEquipmentData>> finishedCallback, Action<ErrorInfo> errorCallback)
            => Answer<ICollection<ModuleEquipmentData>>(() => Find<ModuleEquipmentData>(Equipments, item => classificates.Contains(item.classification)), finishedCallback, errorCallback);

        /// <summary>
        /// An empty classification asks for every component.
        /// </summary>
        public void RequestAllComponents(string classificate, int timeOut, int priorityLevel, Action<bool, ICollection<ModuleComponentData>> finishedCallback, Action<ErrorInfo> errorCallback)
            => Answer<ICollection<ModuleComponentData>>(() => Find<ModuleComponentData>(Components, item => IsOf(item, classificate)), finishedCallback, errorCallback);

        public void RequestAllComponentsByPage(string classificate, uint pageIndex, uint pageSize, int timeOut, int priorityLevel, Action<bool, ModuleComponentDataList> finishedCallback, Action<ErrorInfo> errorCallback)
            => Answer(() => Page<ModuleComponentDataList, ModuleComponentData>(Find<ModuleComponentData>(Components, item => IsOf(item, classificate)), pageIndex, pageSize), finishedCallback, errorCallback);

        public void RequestComponentsByCodes(ICollection<string> codes, int timeOut, int priorityLevel, Action<bool, ICollection<ModuleComponentData>> finishedCallback, Action<ErrorInfo> errorCallback)
            => Answer<ICollection<ModuleComponentData>>(() => Find<ModuleComponentData>(Components, item => codes.Contains(item.Code)), finishedCallback, errorCallback);

        public void RequestAllResources(string resType, int timeOut, int priorityLevel, Action<bool, ICollection<ModuleResourceData>> finishedCallback, Action<ErrorInfo> errorCallback)
            => Answer<ICollection<ModuleResourceData>>(() => Find<ModuleResourceData>(Resources, item => item.ConcreteType == resType), finishedCallback, errorCallback);

        public void RequestAllResourcesByPage(string resType, uint pageIndex, uint pageSize, int timeOut, int priorityLevel, Action<bool, ModuleResourceDataList> finishedCallback, Action<ErrorInfo> errorCallback)
            => Answer(() => Page<ModuleResourceDataList, ModuleResourceData>(Find<ModuleResourceData>(Resources, item => item.ConcreteType == resType), pageIndex, pageSize), finishedCallback, errorCallback);

        public void RequestResourcesByCodes(ICollection<string> codes, int timeOut, int priorityLevel, Action<bool, ICollection<ModuleResourceData>> finishedCallback, Action<ErrorInfo> errorCallback)
            => Answer<ICollection<ModuleResourceData>>(() => Find<ModuleResourceData>(Resources, item => codes.Contains(item.Code)), finishedCallback, errorCallback);

        public void RequestResourceByCodeForVersion(string code, string version, int timeOut, int priorityLevel, Action<bool, ModuleResourceData> finishedCallback, Action<ErrorInfo> errorCallback)
            => Answer(() => Find<ModuleResourceData>(Resources, item => item.Code == code && item.Version == version).FirstOrDefault(), finishedCallback, errorCallback);

        /// <summary>
        /// An item without a version asks for the code at any version.
        /// </summary>
        public void RequestResourcesByCodesForVersion(ICollection<ResourceResItem> items, int timeOut, int priorityLevel, Action<bool, ICollection<ModuleResourceData>> finishedCallback, Action<ErrorInfo> errorCallback)
            => Answer<ICollection<ModuleResourceData>>(() => Find<ModuleResourceData>(Resources, item => items.Any(request => request.code == item.Code && (string.IsNullOrEmpty(request.version) || request.version == item.Version))), finishedCallback, errorCallback);

        public void RequestAllInstallations(ICollection<string> tags, string keyword, int timeOut, int priorityLevel, Action<bool, ICollection<ModuleInstallationData>> finishedCallback, Action<ErrorInfo> errorCallback)
            => Answer<ICollection<ModuleInstallationData>>(() => Find<ModuleInstallationData>(Installations, item => Match(item, tags, keyword)), finishedCallback, errorCallback);

        public void RequestAllInstallationsByPage(ICollection<string> tags, string keyword, uint pageIndex, uint pageSize, int timeOut, int priorityLevel, Action<bool, ModuleInstallationDataList> finishedCallback, Action<ErrorInfo> errorCallback)
            => Answer(() => Page<ModuleInstallationDataList, ModuleInstallationData>(Find<ModuleInstallationData>(Installations, item => Match(item, tags, keyword)), pageIndex, pageSize), finishedCallback, errorCallback);

        public void RequestInstallationsByCodes(ICollection<string> codes, int timeOut, int priorityLevel, Action<bool, ICollection<ModuleInstallationData>> finishedCallback, Action<ErrorInfo> errorCallback)
            => Answer<ICollection<ModuleInstallationData>>(() => Find<ModuleInstallationData>(Installations, item => codes.Contains(item.Code)), finishedCallback, errorCallback);

        public void RequestAllDrugs(ICollection<string> tags, string keyword, int timeOut, int priorityLevel, Action<bool, ICollection<ModuleDrugData>> finishedCallback, Action<ErrorInfo> errorCallback)
            => Answer<ICollection<ModuleDrugData>>(() => Find<ModuleDrugData>(Drugs, item => Match(item, tags, keyword)), finishedCallback, errorCallback);

        public void RequestAllDrugsByPage(ICollection<string> tags, string keyword, uint pageIndex, uint pageSize, int timeOut, int priorityLevel, Action<bool, ModuleDrugDataList> finishedCallback, Action<ErrorInfo> errorCallback)
            => Answer(() => Page<ModuleDrugDataList, ModuleDrugData>(Find<ModuleDrugData>(Drugs, item => Match(item, tags, keyword)), pageIndex, pageSize), finishedCallback, errorCallback);

        public void RequestDrugsByCodes(ICollection<string> codes, int timeOut, int priorityLevel, Action<bool, ICollection<ModuleDrugData>> finishedCallback, Action<ErrorInfo> errorCallback)
            => Answer<ICollection<ModuleDrugData>>(() => Find<ModuleDrugData>(Drugs, item => codes.Contains(item.Code)), finishedCallback, errorCallback);

        public void RequestAllConfigs(int timeOut, int priorityLevel, Action<bool, ICollection<ModuleConfigData>> finishedCallback, Action<ErrorInfo> errorCallback)
            => Answer<ICollection<ModuleConfigData>>(() => Find<ModuleConfigData>(Configs, item => true), finishedCallback, errorCallback);

        public void RequestAllConfigsByPage(uint pageIndex, uint pageSize, int timeOut, int priorityLevel, Action<bool, ModuleConfigDataList> finishedCallback, Action<ErrorInfo> errorCallback)
            => Answer(() => Page<ModuleConfigDataList, ModuleConfigData>(Find<ModuleConfigData>(Configs, item => true), pageIndex, pageSize), finishedCallback, errorCallback);

        public void RequestConfigByCode(string code, int timeOut, int priorityLevel, Action<bool, ICollection<ModuleConfigData>> finishedCallback, Action<ErrorInfo> errorCallback)
            => Answer<ICollection<ModuleConfigData>>(() => Find<ModuleConfigData>(Configs, item => item.Code == code), finishedCallback, errorCallback);

        /// <summary>
        /// Language packs are answered in the current language.
        /// </summary>
        public void RequestLanguagePkg(LanguageResItem request, int timeOut, int priorityLevel, Action<bool, ModuleLanguagePkgData> finishedCallback, Action<ErrorInfo> errorCallback)
            => Answer(() => Find<ModuleLanguagePkgData>(LanguagePkgs, item => IsPackOf(item, request)).FirstOrDefault(), finishedCallback, errorCallback);

        public void RequestLanguagePkgs(ICollection<LanguageResItem> requests, int timeOut, int priorityLevel, Action<bool, ICollection<ModuleLanguagePkgData>> finishedCallback, Action<ErrorInfo> errorCallback)
            => Answer<ICollection<ModuleLanguagePkgData>>(() => Find<ModuleLanguagePkgData>(LanguagePkgs, item => requests.Any(request => IsPackOf(item, request))), finishedCallback, errorCallback);

        #endregion

        /// <summary>
        /// Takes the online state as the local one once a task marks an intact record dirty.
        /// </summary>
        internal void OnRecordChanged(ModuleRecord record)
        {
            lock (locker)
            {
                if (!record.isIntact || !record.isMetaDirty)
                {
                    return;
                }
                record.LocalVersion = record.OnlineVersion;
                record.LocalReleaseNum = record.OnLineReleaseNum;
                record.LocalQuality = record.OnLineQuality;
                record.isMetaDirty = false;
                Save();
            }
        }

        private void Answer<T>(Func<T> query, Action<bool, T> finishedCallback, Action<ErrorInfo> errorCallback)
        {
            T answer;
            try
            {
                lock (locker)
                {
                    answer = query();
                    Save();
                }
            }
            catch (Exception ex)
            {
                errorCallback?.Invoke(new ErrorInfo(ErrorCode.ServerResponseError, ex.Message));
                return;
            }
            finishedCallback?.Invoke(true, answer);
        }

        /// <summary>
        /// The catalogue entries of a kind that pass the filter, as the cached records, each once.
        /// </summary>
        private List<T> Find<T>(string kind, Func<CatalogueItem, bool> filter) where T : ModuleRecord
        {
            List<CatalogueItem> items;
            ReadCatalogue().TryGetValue(kind, out items);
            var found = new List<T>();
            foreach (var item in (items ?? new List<CatalogueItem>()).Where(filter))
            {
                string key = kind == LanguagePkgs ? item.Code + "|" + item.language : item.Code;
                ModuleRecord record;
                if (!Records(kind).TryGetValue(key, out record))
                {
                    record = (ModuleRecord)Activator.CreateInstance(kinds[kind]);
                    record.core = this;
                    Records(kind).Add(key, record);
                }
                record.item = item;
                if (!found.Contains(record))
                {
                    found.Add((T)record);
                }
            }
            return found;
        }

        /// <summary>
        /// Package URLs that are not absolute are taken relative to the catalogue's folder.
        /// </summary>
        private Dictionary<string, List<CatalogueItem>> ReadCatalogue()
        {
            var services = JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(serviceCfgPath));
            string path = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(serviceCfgPath)), services["Catalogue"]);
            var catalogue = JsonConvert.DeserializeObject<Dictionary<string, List<CatalogueItem>>>(File.ReadAllText(path));
            Uri uri;
            foreach (var item in catalogue.Values.SelectMany(items => items))
            {
                if (!string.IsNullOrEmpty(item.PackageUrl) && !Uri.TryCreate(item.PackageUrl, UriKind.Absolute, out uri))
                {
                    item.PackageUrl = new Uri(Path.Combine(Path.GetDirectoryName(path), item.PackageUrl)).AbsoluteUri;
                }
            }
            return catalogue;
        }

        private List<T> Cached<T>(string kind, Func<T, bool> filter) where T : ModuleRecord
        {
            lock (locker)
            {
                return Records(kind).Values.Cast<T>().Where(filter).ToList();
            }
        }

        private T Get<T>(string kind, string key) where T : ModuleRecord
        {
            lock (locker)
            {
                ModuleRecord record = null;
                if (key != null)
                {
                    Records(kind).TryGetValue(key, out record);
                }
                return (T)record;
            }
        }

        private Dictionary<string, ModuleRecord> Records(string kind)
        {
            Dictionary<string, ModuleRecord> ofKind;
            if (!records.TryGetValue(kind, out ofKind))
            {
                ofKind = new Dictionary<string, ModuleRecord>();
                records.Add(kind, ofKind);
            }
            return ofKind;
        }

        private void Save()
        {
            File.WriteAllText(recordFile, JsonConvert.SerializeObject(records));
        }

        private bool IsPackOf(CatalogueItem item, LanguageResItem request)
        {
            return item.Code == request.code && item.language == languageCode && (string.IsNullOrEmpty(request.version) || request.version == item.Version);
        }

        private static bool IsOf(CatalogueItem item, string classificate)
        {
            return string.IsNullOrEmpty(classificate) || item.classification == classificate;
        }

        /// <summary>
        /// An entry matches when it has one of the tags, if any are given, and its code or name holds
        /// the keyword, if one is given.
        /// </summary>
        private static bool Match(CatalogueItem item, ICollection<string> tags, string keyword)
        {
            bool tagged = tags == null || tags.Count == 0 || (item.tags != null && tags.Any(item.tags.Contains));
            return tagged && (string.IsNullOrEmpty(keyword) || Holds(item.Code, keyword) || Holds(item.name, keyword));
        }

        private static bool Holds(string text, string part)
        {
            return text != null && text.IndexOf(part, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        private static TList Page<TList, T>(List<T> found, uint pageIndex, uint pageSize) where TList : ModuleDataPage<T>, new()
        {
            return new TList() { Items = found.Skip((int)(pageIndex * pageSize)).Take((int)pageSize).ToList() };
        }
    }
}
