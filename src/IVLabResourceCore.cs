/*
 * Serves as the public entry point of the resource module. Request members fetch metadata for
 * equipment, components, resources, installations, drugs, configs and language packages. Download
 * members fetch files and report a float progress. Get members return metadata directly, with no
 * timeout or callback. Every callback-based member first takes an int priority level, a
 * PeerPriority and an int timeout, returns a string, and reports through optional callbacks that
 * default to null: a finished callback typed to its result and an Action<ErrorInfo> for errors.
 * Configuration, language switching and a task-scheduling group modelled on ITaskManager complete
 * the interface.
 */
using System;
using System.Collections.Generic;
using VLabInterface;
using VLabPlatform;
using VLab.WebRquest;

namespace VLabResource
{
	public interface IVLabResourceCore
	{
		#region 统一打包资源下载

		/// <summary>
		/// Works as the synchronous counterpart of the check below: it answers at once with a bool
		/// and takes only the course path, with no priority, timeout or callbacks.
		/// </summary>
		bool CheckAllResForCourseIntact(string coursePath);

		/// <summary>
		/// Reports through an Action&lt;bool&gt; rather than a data object, and unlike the download
		/// members it has no progress callback.
		/// </summary>
		string CheckAllResForCourseUpdate(int priorityLevel,
										  PeerPriority priority,
										  int timeOut,
										  string coursePath,
										  Action<bool> finishedCallback = null,
										  Action<ErrorInfo> errorCallback = null);

		/// <summary>
		/// Finishes with ModuleDepResDownInfo, the same result type as DownloadDepResForCourse and
		/// both DownloadVagueRes members, so one finished callback fits all of them.
		/// </summary>
		string DownloadAllResForCourse(int priorityLevel,
									   PeerPriority priority,
									   int timeOut,
									   string coursePath,
									   Action<float> progressCallback = null,
									   Action<ModuleDepResDownInfo> finishedCallback = null,
									   Action<ErrorInfo> errorCallback = null);

		/// <summary>
		/// Takes a raw URL and a target file instead of codes; md5Hash is optional, defaults to
		/// null and can be left out.
		/// </summary>
		string DownloadPureFile(int priorityLevel,
								PeerPriority priority,
								int timeOut,
								string url,
								string saveFile,
								string md5Hash = null,
								Action<float> progressCallback = null,
								Action<PureFileInfo> finishedCallback = null,
								Action<ErrorInfo> errorCallback = null);
		#endregion

		#region 实验项目元信息

		#region parameter is Codes

		/// <summary>
		/// Narrows the listing by a tag collection and a keyword, and reports an ICollection of
		/// ModuleEquipmentData, the same type that GetAllEquipments returns.
		/// </summary>
		string RequestAllEquipments(int priorityLevel,
									PeerPriority priority,
									int timeOut,
									ICollection<string> tags,
									string keyword,
									Action<ICollection<ModuleEquipmentData>> finishedCallback = null,
									Action<ErrorInfo> errorCallback = null);

		/// <summary>
		/// Works as the paged form of the call above: pageIndex and pageSize are uint, so negative
		/// values cannot be passed, and the result comes wrapped in ModuleEquipmentDataList.
		/// </summary>
		string RequestAllEquipmentsByPage(int priorityLevel,
										  PeerPriority priority,
										  int timeOut,
										  ICollection<string> tags,
										  string keyword,
										  uint pageIndex,
										  uint pageSize,
										  Action<ModuleEquipmentDataList> finishedCallback = null,
										  Action<ErrorInfo> errorCallback = null);

		/// <summary>
		/// Takes the same ICollection&lt;string&gt; of equipment codes that GetEquipmentsByCodes
		/// and DownloadEquipmentsByCodes take.
		/// </summary>
		string RequestEquipmentsByCodes(int priorityLevel,
										PeerPriority priority,
										int timeOut,
										ICollection<string> equipCodes,
										Action<ICollection<ModuleEquipmentData>> finishedCallback = null,
										Action<ErrorInfo> errorCallback = null);

		/// <summary>
		/// Accepts a collection of classification strings, like the collection overload of
		/// GetClassifiedEquipments.
		/// </summary>
		string RequestClassifyEquipments(int priorityLevel,
										 PeerPriority priority,
										 int timeOut,
										 ICollection<string> classificates,
										 Action<ICollection<ModuleEquipmentData>> finishedCallback = null,
										 Action<ErrorInfo> errorCallback = null);

		/// <summary>
		/// The Get members return their data directly; they take no priority, timeout or callback
		/// and have no way to report an ErrorInfo.
		/// </summary>
		ICollection<ModuleEquipmentData> GetAllEquipments();
		ICollection<ModuleEquipmentData> GetClassifiedEquipments(string classificate);
		ICollection<ModuleEquipmentData> GetClassifiedEquipments(ICollection<string> classificates);
		ICollection<ModuleEquipmentData> GetEquipmentsByCodes(ICollection<string> equipCodes);
		ModuleEquipmentData GetEquipmentByCode(string equipCode);

		/// <summary>
		/// Marked Obsolete without the error flag, so calls still compile but raise a warning with
		/// the Module101 message; GetEquipmentByCode is not marked obsolete.
		/// </summary>
		[Obsolete("Only work for Module101 platform.")]
		ModuleEquipmentData GetEquipmentByID(int equipID);

		/// <summary>
		/// Returns AbstractEquipmentMetaData rather than ModuleEquipmentData; its ID-based twin
		/// below is obsolete, like GetEquipmentByID.
		/// </summary>
		AbstractEquipmentMetaData GetEquipmentMetaDataByCode(string equipCode);
		[Obsolete("Only work for Module101 platform.")]
		AbstractEquipmentMetaData GetEquipmentMetaDataByID(int equipID);

		/// <summary>
		/// Filters components by a single classificate string, not by the tags and keyword used for
		/// equipment.
		/// </summary>
		string RequestAllComponents(int priorityLevel,
									PeerPriority priority,
									int timeOut,
									string classificate,
									Action<ICollection<ModuleComponentData>> finishedCallback = null,
									Action<ErrorInfo> errorCallback = null);

		/// <summary>
		/// Pages like the equipment listing, with uint page arguments and a ModuleComponentDataList
		/// result.
		/// </summary>
		string RequestAllComponentsByPage(int priorityLevel,
										  PeerPriority priority,
										  int timeOut,
										  string classificate,
										  uint pageIndex,
										  uint pageSize,
										  Action<ModuleComponentDataList> finishedCallback = null,
										  Action<ErrorInfo> errorCallback = null);

		string RequestComponentsByCodes(int priorityLevel,
										PeerPriority priority,
										int timeOut,
										ICollection<string> compCodes,
										Action<ICollection<ModuleComponentData>> finishedCallback = null,
										Action<ErrorInfo> errorCallback = null);

		ICollection<ModuleComponentData> GetAllComponents();
		/// <summary>
		/// Returns a collection for one classification; unlike equipment, components have no
		/// overload that takes several classifications.
		/// </summary>
		ICollection<ModuleComponentData> GetClassifiedComponent(string classificate);
		ICollection<ModuleComponentData> GetComponentsByCodes(ICollection<string> compCodes);
		ModuleComponentData GetComponentByCode(string compCode);
		/// <summary>
		/// Obsolete for the same Module101-only reason as the equipment ID lookups.
		/// </summary>
		[Obsolete("Only work for Module101 platform.")]
		ModuleComponentData GetComponentByID(int compID);

		/// <summary>
		/// Filters resources by a resType string rather than by classification, tags or keyword.
		/// </summary>
		string RequestAllResources(int priorityLevel,
								   PeerPriority priority,
								   int timeOut,
								   string resType,
								   Action<ICollection<ModuleResourceData>> finishedCallback = null,
								   Action<ErrorInfo> errorCallback = null);

		string RequestAllResourcesByPage(int priorityLevel,
										 PeerPriority priority,
										 int timeOut,
										 string resType,
										 uint pageIndex,
										 uint pageSize,
										 Action<ModuleResourceDataList> finishedCallback = null,
										 Action<ErrorInfo> errorCallback = null);

		string RequestResourcesByCodes(int priorityLevel,
									   PeerPriority priority,
									   int timeOut,
									   ICollection<string> resCodes,
									   Action<ICollection<ModuleResourceData>> finishedCallback = null,
									   Action<ErrorInfo> errorCallback = null);

		/// <summary>
		/// Asks for one resource code at one version string and reports a single
		/// ModuleResourceData, not a collection.
		/// </summary>
		string RequestResourceByCodeForVersion(int priorityLevel,
											   PeerPriority priority,
											   int timeOut,
											   string resCode,
											   string version,
											   Action<ModuleResourceData> finishedCallback = null,
											   Action<ErrorInfo> errorCallback = null);

		/// <summary>
		/// Works as the batch form of the versioned request: it takes ResourceResItem entries and
		/// reports a collection.
		/// </summary>
		string RequestResourcesByCodesForVersion(int priorityLevel,
												 PeerPriority priority,
												 int timeOut,
												 ICollection<ResourceResItem> requestItems,
												 Action<ICollection<ModuleResourceData>> finishedCallback = null,
												 Action<ErrorInfo> errorCallback = null);
		/// <summary>
		/// Resources offer lookups by code but, unlike equipment, components and drugs, no lookup
		/// by classification.
		/// </summary>
		ICollection<ModuleResourceData> GetAllResources();
		ICollection<ModuleResourceData> GetResourcesByCodes(ICollection<string> resCodes);
		ModuleResourceData GetResourceByCode(string resCode);

		/// <summary>
		/// Filters by tags and keyword like equipment; installations have no Get members in this
		/// interface, so their metadata is reachable here only through the Request callbacks.
		/// </summary>
		string RequestAllInstallations(int priorityLevel,
									   PeerPriority priority,
									   int timeOut,
									   ICollection<string> tags,
									   string keyword,
									   Action<ICollection<ModuleInstallationData>> finishedCallback = null,
									   Action<ErrorInfo> errorCallback = null);

		/// <summary>
		/// Paged form with uint page arguments and a ModuleInstallationDataList result.
		/// </summary>
		string RequestAllInstallationsByPage(int priorityLevel,
											 PeerPriority priority,
											 int timeOut,
											 ICollection<string> tags,
											 string keyword,
											 uint pageIndex,
											 uint pageSize,
											 Action<ModuleInstallationDataList> finishedCallback = null,
											 Action<ErrorInfo> errorCallback = null);

		string RequestInstallationsByCodes(int priorityLevel,
										   PeerPriority priority,
										   int timeOut,
										   ICollection<string> installCodes,
										   Action<ICollection<ModuleInstallationData>> finishedCallback = null,
										   Action<ErrorInfo> errorCallback = null);

		string RequestAllDrugs(int priorityLevel,
							   PeerPriority priority,
							   int timeOut,
							   ICollection<string> tags,
							   string keyword,
							   Action<ICollection<ModuleDrugData>> finishedCallback = null,
							   Action<ErrorInfo> errorCallback = null);

		string RequestAllDrugsByPage(int priorityLevel,
									 PeerPriority priority,
									 int timeOut,
									 ICollection<string> tags,
									 string keyword,
									 uint pageIndex,
									 uint pageSize,
									 Action<ModuleDrugDataList> finishedCallback = null,
									 Action<ErrorInfo> errorCallback = null);

		/// <summary>
		/// Looks drugs up by code; the matching downloads are DownloadDrugsByCodes and
		/// DownloadPureDrugsByDatas.
		/// </summary>
		string RequestDrugsByCodes(int priorityLevel,
												PeerPriority priority,
												int timeOut,
												ICollection<string> drugCodes,
												Action<ICollection<ModuleDrugData>> finishedCallback = null,
												Action<ErrorInfo> errorCallback = null);
		ICollection<ModuleDrugData> GetAllDrugs();
		ICollection<ModuleDrugData> GetClassifiedDrugs(string classificate);
		ICollection<ModuleDrugData> GetDrugsByCodes(ICollection<string> drugCodes);
		ModuleDrugData GetDrugByCode(string drugCode);

		/// <summary>
		/// Configs take no filter; the paged variant below adds only uint page arguments.
		/// </summary>
		string RequestAllConfigs(int priorityLevel,
								 PeerPriority priority,
								 int timeOut,
								 Action<ICollection<ModuleConfigData>> finishedCallback = null,
								 Action<ErrorInfo> errorCallback = null);

		string RequestAllConfigsByPage(int priorityLevel,
									   PeerPriority priority,
									   int timeOut,
									   uint pageIndex,
									   uint pageSize,
									   Action<ModuleConfigDataList> finishedCallback = null,
									   Action<ErrorInfo> errorCallback = null);

		/// <summary>
		/// Takes a single configCode but reports an ICollection of ModuleConfigData, so callers
		/// read the result from a collection.
		/// </summary>
		string RequestConfigByCode(int priorityLevel,
								   PeerPriority priority,
								   int timeOut,
								   string configCode,
								   Action<ICollection<ModuleConfigData>> finishedCallback = null,
								   Action<ErrorInfo> errorCallback = null);
		ICollection<ModuleConfigData> GetAllConfigs();
		ICollection<ModuleConfigData> GetConfigsByCodes(ICollection<string> configCodes);
		ModuleConfigData GetConfigByCode(string configCode);

		/// <summary>
		/// Combines two code lists, resource codes and drug codes, into one request whose finished
		/// callback receives a single ModuleResourcesData.
		/// </summary>
		string RequestVagueResByCodes(int priorityLevel,
									  PeerPriority priority,
									  int timeOut,
									  ICollection<string> resCodes,
									  ICollection<string> drugCodes,
									  Action<ModuleResourcesData> finishedCallback = null,
									  Action<ErrorInfo> errorCallback = null);

		/// <summary>
		/// Selects a package through a LanguageResItem; the plural form below takes a collection
		/// and reports a collection of ModuleLanguagePkgData.
		/// </summary>
		string RequestLanguagePkg(int priorityLevel,
								  PeerPriority priority,
								  int timeOut,
								  LanguageResItem langResItem,
								  Action<ModuleLanguagePkgData> finishedCallback = null,
								  Action<ErrorInfo> errorCallback = null);

		string RequestLanguagePkgs(int priorityLevel,
								   PeerPriority priority,
								   int timeOut,
								   ICollection<LanguageResItem> langResItems,
								   Action<ICollection<ModuleLanguagePkgData>> finishedCallback = null,
								   Action<ErrorInfo> errorCallback = null);

		/// <summary>
		/// Looks a package up by a plain code string rather than by a LanguageResItem.
		/// </summary>
		ModuleLanguagePkgData GetLanguagePkg(string code);
		#endregion

		#endregion

		#region 资源文件下载
		#region parameter is Codes

		/// <summary>
		/// The Download members report progress as a float through progressCallback and finish with
		/// a List rather than an ICollection; here the List holds ComponentInfo.
		/// </summary>
		string DownloadComponentsByCodes(int priorityLevel,
										 PeerPriority priority,
										 int timeOut,
										 ICollection<string> cmpCodes,
										 Action<float> progressCallback = null,
										 Action<List<ComponentInfo>> finishedCallback = null,
										 Action<ErrorInfo> errorCallback = null);

		/// <summary>
		/// Takes one classification string; the equipment counterpart below takes a collection of
		/// classifications.
		/// </summary>
		string DownloadComponentsByClassify(int priorityLevel,
											PeerPriority priority,
											int timeOut,
											string cmpClassify,
											Action<float> progressCallback = null,
											Action<List<ComponentInfo>> finishedCallback = null,
											Action<ErrorInfo> errorCallback = null);

		/// <summary>
		/// The Pure...ByDatas members take metadata objects of the kind the Request and Get members
		/// return, so a download can start from data already fetched instead of from codes.
		/// </summary>
		string DownloadPureComponentsByDatas(int priorityLevel,
											 PeerPriority priority,
											 int timeOut,
											 ICollection<ModuleComponentData> cmpDatas,
											 Action<float> progressCallback = null,
											 Action<List<ComponentInfo>> finishedCallback = null,
											 Action<ErrorInfo> errorCallback = null);

		string DownloadEquipmentsByCodes(int priorityLevel,
										 PeerPriority priority,
										 int timeOut,
										 ICollection<string> equipCodes,
										 Action<float> progressCallback = null,
										 Action<List<EquipmentInfo>> finishedCallback = null,
										 Action<ErrorInfo> errorCallback = null);

		/// <summary>
		/// Same signature as DownloadEquipmentsByCodes plus a storeDir string;
		/// DownloadVagueResByCodesToDir adds storeDir in the same way.
		/// </summary>
		string DownloadEquipmentsByCodesToDir(int priorityLevel,
											  PeerPriority priority,
											  int timeOut,
											  ICollection<string> equipCodes,
											  string storeDir,
											  Action<float> progressCallback = null,
											  Action<List<EquipmentInfo>> finishedCallback = null,
											  Action<ErrorInfo> errorCallback = null);

		string DownloadEquipmentsByClassifies(int priorityLevel,
											  PeerPriority priority,
											  int timeOut,
											  ICollection<string> equipClassifies,
											  Action<float> progressCallback = null,
											  Action<List<EquipmentInfo>> finishedCallback = null,
											  Action<ErrorInfo> errorCallback = null);

		string DownloadPureEquipmentsByDatas(int priorityLevel,
											 PeerPriority priority,
											 int timeOut,
											 ICollection<ModuleEquipmentData> equipDatas,
											 Action<float> progressCallback = null,
											 Action<List<EquipmentInfo>> finishedCallback = null,
											 Action<ErrorInfo> errorCallback = null);

		/// <summary>
		/// Drugs can be downloaded only by code or by data, and both forms finish with a List of
		/// DrugResInfo.
		/// </summary>
		string DownloadDrugsByCodes(int priorityLevel,
									PeerPriority priority,
									int timeOut,
									ICollection<string> drugCodes,
									Action<float> progressCallback = null,
									Action<List<DrugResInfo>> finishedCallback = null,
									Action<ErrorInfo> errorCallback = null);

		string DownloadPureDrugsByDatas(int priorityLevel,
										PeerPriority priority,
										int timeOut,
										ICollection<ModuleDrugData> drugDatas,
										Action<float> progressCallback = null,
										Action<List<DrugResInfo>> finishedCallback = null,
										Action<ErrorInfo> errorCallback = null);

		/// <summary>
		/// Installations can be downloaded only by code; there is no by-data or by-classification
		/// form.
		/// </summary>
		string DownloadInstallationsByCodes(int priorityLevel,
											PeerPriority priority,
											int timeOut,
											ICollection<string> instCodes,
											Action<float> progressCallback = null,
											Action<List<InstallationInfo>> finishedCallback = null,
											Action<ErrorInfo> errorCallback = null);

		/// <summary>
		/// Takes no code filter; DownloadConfigsByCodes below limits the download to given codes,
		/// and both finish with a List of ConfigResInfo.
		/// </summary>
		string DownloadAllConfigs(int priorityLevel,
								  PeerPriority priority,
								  int timeOut,
								  Action<float> progressCallback = null,
								  Action<List<ConfigResInfo>> finishedCallback = null,
								  Action<ErrorInfo> errorCallback = null);

		string DownloadConfigsByCodes(int priorityLevel,
									  PeerPriority priority,
									  int timeOut,
									  ICollection<string> configCodes,
									  Action<float> progressCallback = null,
									  Action<List<ConfigResInfo>> finishedCallback = null,
									  Action<ErrorInfo> errorCallback = null);

		string DownloadResourcesByCodes(int priorityLevel,
										PeerPriority priority,
										int timeOut,
										ICollection<string> resCodes,
										Action<float> progressCallback = null,
										Action<List<ResourceInfo>> finishedCallback = null,
										Action<ErrorInfo> errorCallback = null);

		string DownloadPureResourcesByDatas(int priorityLevel,
											PeerPriority priority,
											int timeOut,
											ICollection<ModuleResourceData> resDatas,
											Action<float> progressCallback = null,
											Action<List<ResourceInfo>> finishedCallback = null,
											Action<ErrorInfo> errorCallback = null);

		/// <summary>
		/// Downloads a single resource at a version and finishes with one ResourceInfo; the batch
		/// form below takes ResourceResItem entries and finishes with a List.
		/// </summary>
		string DownloadResourceByCodeForVersion(int priorityLevel,
												PeerPriority priority,
												int timeOut,
												string resCode,
												string version,
												Action<float> progressCallback = null,
												Action<ResourceInfo> finishedCallback = null,
												Action<ErrorInfo> errorCallback = null);

		string DownloadResourcesByCodesForVersion(int priorityLevel,
												  PeerPriority priority,
												  int timeOut,
												  ICollection<ResourceResItem> requestItems,
												  Action<float> progressCallback = null,
												  Action<List<ResourceInfo>> finishedCallback = null,
												  Action<ErrorInfo> errorCallback = null);
		#endregion

		#region parameter is Customization
		/// <summary>
		/// This overload has no md5Hash; after the three scheduling arguments come the URL and the
		/// save file.
		/// </summary>
		string DownloadCourseware(int priorityLevel,
								  PeerPriority priority,
								  int timeOut,
								  string url,
								  string saveFile,
								  Action<float> progressCallback = null,
								  Action<CoursewareInfo> finishedCallback = null,
								  Action<ErrorInfo> errorCallback = null);

		/// <summary>
		/// Adds an optional md5Hash after saveFile; all three overloads begin with url followed by
		/// another string, so named arguments keep a call on the intended overload.
		/// </summary>
		string DownloadCourseware(int priorityLevel,
								  PeerPriority priority,
								  int timeOut,
								  string url,
								  string saveFile,
								  string md5Hash = null,
								  Action<float> progressCallback = null,
								  Action<CoursewareInfo> finishedCallback = null,
								  Action<ErrorInfo> errorCallback = null);

		/// <summary>
		/// Splits the target into saveDir and an optional fileName, so the sixth positional
		/// argument here is a file name, whereas in the overload above it is an MD5 hash.
		/// </summary>
		string DownloadCourseware(int priorityLevel,
								  PeerPriority priority,
								  int timeOut,
								  string url,
								  string saveDir,
								  string fileName = null,
								  string md5Hash = null,
								  Action<float> progressCallback = null,
								  Action<CoursewareInfo> finishedCallback = null,
								  Action<ErrorInfo> errorCallback = null);

		string DownloadDepResForCourse(int priorityLevel,
									   PeerPriority priority,
									   int timeOut,
									   string coursePath,
									   Action<float> progressCallback = null,
									   Action<ModuleDepResDownInfo> finishedCallback = null,
									   Action<ErrorInfo> errorCallback = null);

		/// <summary>
		/// Works as the download form of RequestVagueResByCodes: it takes the same two code lists,
		/// adds progress, and finishes with ModuleDepResDownInfo instead of ModuleResourcesData.
		/// </summary>
		string DownloadVagueResByCodes(int priorityLevel,
									   PeerPriority priority,
									   int timeOut,
									   ICollection<string> resCodes,
									   ICollection<string> drugCodes,
									   Action<float> progressCallback = null,
									   Action<ModuleDepResDownInfo> finishedCallback = null,
									   Action<ErrorInfo> errorCallback = null);

		string DownloadVagueResByCodesToDir(int priorityLevel,
											PeerPriority priority,
											int timeOut,
											ICollection<string> resCodes,
											ICollection<string> drugCodes,
											string storeDir,
											Action<float> progressCallback = null,
											Action<ModuleDepResDownInfo> finishedCallback = null,
											Action<ErrorInfo> errorCallback = null);

		/// <summary>
		/// The single form finishes with one LanguagePkgInfo; the plural form takes a collection of
		/// LanguageResItem and finishes with a collection.
		/// </summary>
		string DownloadLanguagePkg(int priorityLevel,
								   PeerPriority priority,
								   int timeOut,
								   LanguageResItem langResItem,
								   Action<float> progressCallback = null,
								   Action<LanguagePkgInfo> finishedCallback = null,
								   Action<ErrorInfo> errorCallback = null);

		string DownloadLanguagePkgs(int priorityLevel,
									PeerPriority priority,
									int timeOut,
									ICollection<LanguageResItem> langResItems,
									Action<float> progressCallback = null,
									Action<ICollection<LanguagePkgInfo>> finishedCallback = null,
									Action<ErrorInfo> errorCallback = null);
		#endregion
		#endregion

		#region Configuration
		#region Configuration
		/// <summary>
		/// Config is read-only here; UpdateConfig takes a cfgPath string rather than a
		/// ResCoreConfig object.
		/// </summary>
		ResCoreConfig Config { get; }
		void UpdateConfig(string cfgPath);
		void UpdatePlayerVersion(string playerVersion);
		void UpdateEngineVersion(string engineVersion);
		/// <summary>
		/// The only member of this group that returns a value, a bool; the Update members return
		/// void.
		/// </summary>
		bool SwitchLanguage(string languageCode);

		#endregion

		#region Task scheduling
		/// <summary>
		/// Matches ITaskManager member for member, except that AutoResumeTask and
		/// AutoResumeTaskTimes are not exposed while MaxRunCount is.
		/// </summary>
		int MaxRunCount { get; set; }
		/// <summary>
		/// Accepts any ITask, so a caller-made task can be queued with the same int level and
		/// PeerPriority that the Request and Download members take.
		/// </summary>
		bool AddTask(ITask task, int priorityLevel, PeerPriority priority);
		bool PauseTask(string taskID);
		bool PauseTasks(int priorityLevel);
		bool PauseTasks();
		bool ResumeTask(string taskID);
		bool ResumeTasks(int priorityLevel);
		bool ResumeTasks();
		bool RemoveTask(string taskID);
		bool RemoveTasks(int priorityLevel);
		bool RemoveTasks();
		/// <summary>
		/// The generic T sets the type of the finished callback, which ITask's OnFinishedCallback
		/// event carries as an object.
		/// </summary>
		bool AddCallbackToTask<T>(string taskID, Action<float> progressCallback = null, Action<T> finishedCallback = null, Action<ErrorInfo> errorCallback = null);
		bool RemoveCallbackFromTask<T>(string taskID, Action<float> progressCallback = null, Action<T> finishedCallback = null, Action<ErrorInfo> errorCallback = null);
		void RegisterRemoveTaskCallback(Action<ICollection<string>> callback);
		void UnregisterRemoveTaskCallback(Action<ICollection<string>> callback);

		bool SetTaskPriority(string taskID, int priorityLevel, PeerPriority priority);

		bool CheckErrorTaskCanResume(string taskID);
		#endregion

		#endregion
	}
}
