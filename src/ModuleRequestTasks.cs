/*
 * Wraps platform lookups for installations, components, configs and drugs as request tasks, one
 * class per kind of data. Because each constructor is protected, callers get a task from a static
 * factory, which picks one of three request modes (all, one page, or by code) and fills the
 * matching filter fields through an object initializer. Start later reads those fields, calls the
 * matching method on context.PlatCore with the base task's timeOut and priorityLevel, and passes
 * the reply to OnRequestFinished or the failure to OnRequestError. The reply callbacks log a
 * warning when no data came back and, for code lookups, name the requested codes that the reply
 * did not cover.
 */
using System;
using System.Collections.Generic;
using VLabPlatform;
using VLabInterface;

namespace VLabResource
{
    #region 平台资源任务拉取模块
    /// <summary>
    /// Request task for installation data; one instance performs exactly one of the three lookups
    /// chosen by its factory.
    /// </summary>
    internal class ModuleInstallationRequestTask : ExtMndRequestTask
    {
        /// <summary>
        /// Selects which PlatCore method Start calls. The field's default value 0 is
        /// RequestAllInstallations, but every factory sets the mode explicitly.
        /// </summary>
        protected enum ModuleRequestAPI
        {
            RequestAllInstallations = 0,
            RequestAllInstallationsByPage = 1,
            RequestInstallationsByCodes = 2,
        }

        /// <summary>
        /// Set once by a factory's object initializer and only read in Start; changing it after
        /// Start has run has no effect because isRequesting blocks a second dispatch.
        /// </summary>
        protected ModuleRequestAPI requestAPI;
        /// <summary>
        /// Used only in the ByPage mode and passed through unchanged; as uint they cannot be
        /// negative, and zero values are forwarded as they are.
        /// </summary>
        protected uint targetPageIndex;
        protected uint targetPageSize;
        /// <summary>
        /// Filter for the all and ByPage modes; it may be null, since it is forwarded without
        /// checks and only formatted into warnings.
        /// </summary>
        protected string targetKeyword;
        protected ICollection<string> targetTags;
        /// <summary>
        /// Used only in the ByCodes mode, both as the request argument and afterwards to work out
        /// which codes got no reply.
        /// </summary>
        protected ICollection<string> targetCodes;

        /// <summary>
        /// Returns true when the request was dispatched or is already under way, and false only if
        /// State reads Error once the dispatch call has returned. Start never sets Error itself, so
        /// that state must come from elsewhere, such as the base error handling.
        /// </summary>
        public override bool Start()
        {
            // Calling Start again while the task is Working does nothing, so the platform call
            // cannot be issued twice by repeated starts.
            if (State == TaskState.Working)
            {
                return true;
            }
            // State is set to Working before the isRequesting test, so a task that was stopped in
            // another state but still has a request in flight goes back to Working without a
            // second request.
            State = TaskState.Working;

            if (isRequesting)
            {
                return true;
            }

            // Marks the request as in flight before the platform call. A later Start, even after
            // State has changed, then returns early instead of sending the request again.
            isRequesting = true;

            // Only one branch runs per task. Each branch hands PlatCore a success lambda and the
            // base OnRequestError as the failure handler.
            switch (requestAPI)
            {
                case ModuleRequestAPI.RequestAllInstallations:
                    {
                        // The requestSucceed flag is not read. Whatever collection arrives, null
                        // or empty included, goes to OnRequestFinished after the optional warning.
                        context.PlatCore.RequestAllInstallations(targetTags, targetKeyword, timeOut, priorityLevel, (bool requestSucceed, ICollection<ModuleInstallationData> instDatas) => {

                            // A null and an empty reply are treated alike here: both only log, and
                            // neither is turned into an error.
                            if (instDatas == null || instDatas.Count == 0)
                            {
                                LogUtility.LogWarning("RequestAllInstallations No valid data was obtained；Request parameters：targetPlayerVersion-{0} targetEngineVersion-{1} targetTags-{2} targetKeyword-{3}", 
                                    context.Config.PlayerVersion, context.Config.EngineVersion, targetTags, targetKeyword);
                            }

                            // Runs on every success reply, so the finished callback may receive
                            // null or an empty collection and must cope with both.
                            OnRequestFinished(instDatas);
                        }, OnRequestError);
                    }
                    break;

                case ModuleRequestAPI.RequestAllInstallationsByPage:
                    {
                        // The paged reply is a ModuleInstallationDataList wrapper rather than a
                        // bare collection, so emptiness is tested on its Items.
                        context.PlatCore.RequestAllInstallationsByPage(targetTags, targetKeyword, targetPageIndex, targetPageSize, timeOut, priorityLevel, (bool requestSucceed, ModuleInstallationDataList instDatas) => {

                            // Checks the wrapper and then its Items in order, so a reply with null
                            // Items is caught before Count is read.
                            if (instDatas == null || instDatas.Items == null || instDatas.Items.Count == 0)
                            {
                                LogUtility.LogWarning("RequestAllInstallationsByPage No valid data was obtained；Request parameters：targetPlayerVersion-{0} targetEngineVersion-{1} targetTags-{2} targetKeyword-{3} targetPageIndex-{4} targetPageSize-{5}", 
                                    context.Config.PlayerVersion, context.Config.EngineVersion, targetTags, targetKeyword, targetPageIndex, targetPageSize);
                            }

                            // Passes the whole wrapper, not just Items, so the finished callback
                            // receives the list object and any other members it carries.
                            OnRequestFinished(instDatas);
                        }, OnRequestError);
                    }
                    break;

                case ModuleRequestAPI.RequestInstallationsByCodes:
                    {
                        // After a reply, the codes are compared with what came back so that codes
                        // with no result can be logged.
                        context.PlatCore.RequestInstallationsByCodes(targetCodes, timeOut, priorityLevel, (bool requestSucceed, ICollection<ModuleInstallationData> instDatas) => {

                            // An empty reply gets a single warning that lists every requested
                            // code, separated by spaces.
                            if (instDatas == null || instDatas.Count == 0)
                            {
                                // The codes are joined by plain concatenation, each followed by a
                                // space; for codes A and B the result is "A B ".
                                string codes = string.Empty;
                                foreach (string code in targetCodes)
                                {
                                    codes += code + " ";
                                }

                                LogUtility.LogWarning("RequestInstallationsByCodes No valid data was obtained；Request parameters：targetPlayerVersion-{0} targetEngineVersion-{1} targetCodes-{2}", 
                                    context.Config.PlayerVersion, context.Config.EngineVersion, codes);
                            }
                            else if (instDatas.Count < targetCodes.Count)
                            {
                                // Collects the distinct codes present in the reply. Reaching this
                                // point needs fewer items than requested codes, so duplicates in
                                // the reply can hide a missing code: asking for A and B and
                                // getting A twice gives 2, not less than 2, and logs nothing.
                                List<string> requestedCodes = new List<string>();
                                foreach (ModuleInstallationData data in instDatas)
                                {
                                    if (!requestedCodes.Contains(data.Code))
                                     {
                                        requestedCodes.Add(data.Code);
                                    }
                                }

                                // Worked case: requesting A, B and C and receiving items for A and
                                // C gives requestedCodes [A, C], so noResponseCodes becomes "B ".
                                // Replies that contain codes never asked for do not affect this
                                // list.
                                string noResponseCodes = string.Empty;
                                foreach (string code in targetCodes)
                                {
                                    if (!requestedCodes.Contains(code))
                                    {
                                        noResponseCodes += code + " ";
                                    }
                                }

                                LogUtility.LogWarning("RequestInstallationsByCodes expected resource information was not requested；Request parameters：targetPlayerVersion-{0} targetEngineVersion-{1} noResponseCodes-{2}", 
                                    context.Config.PlayerVersion, context.Config.EngineVersion, noResponseCodes);
                            }

                            // Runs for empty, partial and full replies alike; the code checks
                            // above only log and never alter the data passed on.
                            OnRequestFinished(instDatas);
                        }, OnRequestError);
                    }
                    break;

                // No mode matches here, so no request is sent, and isRequesting and Working stay
                // set.
                default:
                    break;
            }

            // Only an Error state already present when the dispatch call returns is reported here;
            // an error that arrives later through OnRequestError is not visible in this return
            // value.
            if (State == TaskState.Error)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Creates a task for every installation matching tags and keyword. The object initializer
        /// runs after the base constructor, so the fields are filled before the caller can start
        /// the task.
        /// </summary>
        public static ITask RequestAllInstallations(IVLabResContext context, int priorityLevel, PeerPriority priority, int timeOut, ICollection<string> tags, string keyword, Action<object> finishedCallback = null, Action<ErrorInfo> errorCallback = null)
        {
            return new ModuleInstallationRequestTask(context,priorityLevel,priority,timeOut,finishedCallback,errorCallback)
            {
                targetTags = tags,
                targetKeyword = keyword,
                requestAPI = ModuleRequestAPI.RequestAllInstallations
            };
        }

        /// <summary>
        /// Same as RequestAllInstallations plus page index and size, which go to PlatCore
        /// untouched; this class assigns no meaning to the index base or the size.
        /// </summary>
        public static ITask RequestAllInstallationsByPage(IVLabResContext context, int priorityLevel, PeerPriority priority, int timeOut, ICollection<string> tags, string keyword, uint pageIndex, uint pageSize, Action<object> finishedCallback = null, Action<ErrorInfo> errorCallback = null)
        {
            return new ModuleInstallationRequestTask(context, priorityLevel, priority, timeOut, finishedCallback,errorCallback)
            {
                targetTags = tags,
                targetKeyword = keyword,
                targetPageIndex = pageIndex,
                targetPageSize = pageSize,
                requestAPI = ModuleRequestAPI.RequestAllInstallationsByPage
            };
        }

        /// <summary>
        /// The installCodes collection is stored by reference, so changes the caller makes before
        /// the reply arrives affect which codes are reported as missing.
        /// </summary>
        public static ITask RequestInstallationsByCodes(IVLabResContext context,  int priorityLevel, PeerPriority priority, int timeOut, ICollection<string> installCodes, Action<object> finishedCallback = null, Action<ErrorInfo> errorCallback = null)
        {
            return new ModuleInstallationRequestTask(context, priorityLevel, priority, timeOut, finishedCallback, errorCallback)
            {
                targetCodes = installCodes,
                requestAPI = ModuleRequestAPI.RequestInstallationsByCodes
            };
        }

        /// <summary>
        /// Protected so that tasks are normally built through the factories above; priority goes
        /// only to the base, while Start sends priorityLevel to PlatCore.
        /// </summary>
        protected ModuleInstallationRequestTask(IVLabResContext context, int priorityLevel, PeerPriority priority, int timeOut, Action<object> finishedCallback = null, Action<ErrorInfo> errorCallback = null)
            :base(context, priorityLevel, priority, timeOut, finishedCallback,errorCallback)
        {
        }
    }

    // 请求任务：组件数据
    internal class ModuleComponentRequestTask : ExtMndRequestTask
    {
        /// <summary>
        /// Component modes, in the same order and with the same numbers as the installation modes;
        /// 0 is again the default for an unset field.
        /// </summary>
        protected enum ModuleRequestAPI
        {
            RequestAllComponents = 0,
            RequestAllComponentsByPage = 1,
            RequestComponentsByCodes = 2,
        }

        protected ModuleRequestAPI requestAPI;
        protected uint targetPageIndex;
        protected uint targetPageSize;
        /// <summary>
        /// Classification filter used by the all and ByPage component modes and copied into their
        /// warnings; the components have no tag or keyword filters.
        /// </summary>
        protected string targetClassificate;
        /// <summary>
        /// Read only in RequestComponentsByCodes, for the request and for the missing-code report.
        /// </summary>
        protected ICollection<string> targetCodes;

        /// <summary>
        /// Same guard sequence and return rules as the installation task: repeated starts while
        /// Working are no-ops, isRequesting blocks a second dispatch, and false comes only from an
        /// Error state seen right after dispatch.
        /// </summary>
        public override bool Start()
        {
            if (State == TaskState.Working)
            {
                return true;
            }
            State = TaskState.Working;

            if (isRequesting)
            {
                return true;
            }
            isRequesting = true;

            switch (requestAPI)
            {
                case ModuleRequestAPI.RequestAllComponents:
                    {
                        // The lambda ignores requestSucceed and always forwards cmpDatas, null or
                        // empty included.
                        context.PlatCore.RequestAllComponents(targetClassificate, timeOut, priorityLevel, (bool requestSucceed, ICollection<ModuleComponentData> cmpDatas) => {

                            if (cmpDatas == null || cmpDatas.Count == 0)
                            {
                                LogUtility.LogWarning("RequestAllComponents No valid data was obtained；Request parameters：targetPlayerVersion-{0} targetEngineVersion-{1} targetClassificate-{2}",
                                    context.Config.PlayerVersion, context.Config.EngineVersion, targetClassificate);
                            }

                            OnRequestFinished(cmpDatas);
                        }, OnRequestError);
                    }
                    break;

                case ModuleRequestAPI.RequestAllComponentsByPage:
                    {
                        // The paged reply is a ModuleComponentDataList; the warning tests its
                        // Items, and the wrapper itself goes on to OnRequestFinished.
                        context.PlatCore.RequestAllComponentsByPage(targetClassificate, targetPageIndex, targetPageSize, timeOut, priorityLevel, (bool requestSucceed, ModuleComponentDataList cmpDatas) => {

                            if (cmpDatas == null || cmpDatas.Items == null || cmpDatas.Items.Count == 0)
                            {
                                LogUtility.LogWarning("RequestAllComponentsByPage No valid data was obtained；Request parameters：targetPlayerVersion-{0} targetEngineVersion-{1} targetClassificate-{2} targetPageIndex-{3} targetPageSize-{4}",
                                    context.Config.PlayerVersion, context.Config.EngineVersion, targetClassificate, targetPageIndex, targetPageSize);
                            }

                            OnRequestFinished(cmpDatas);
                        }, OnRequestError);
                    }
                    break;

                case ModuleRequestAPI.RequestComponentsByCodes:
                    {
                        // Like the installation code lookup: an empty reply logs all requested
                        // codes, a reply shorter than the request logs the codes not present, and
                        // duplicate codes in a reply can mask a missing one.
                        context.PlatCore.RequestComponentsByCodes(targetCodes, timeOut, priorityLevel, (bool requestSucceed, ICollection<ModuleComponentData> cmpDatas) => {

                            if (cmpDatas == null || cmpDatas.Count == 0)
                            {
                                string codes = string.Empty;
                                foreach (string code in targetCodes)
                                {
                                    codes += code + " ";
                                }

                                LogUtility.LogWarning("RequestComponentsByCodes No valid data was obtained；Request parameters：targetPlayerVersion-{0} targetEngineVersion-{1} targetCodes-{2}",
                                    context.Config.PlayerVersion, context.Config.EngineVersion, codes);
                            }
                            else if (cmpDatas.Count < targetCodes.Count)
                            {
                                // Distinct codes of the returned components; Contains on a List is
                                // a linear scan, so this step grows with reply size times request
                                // size.
                                List<string> requestedCodes = new List<string>();
                                foreach (ModuleComponentData data in cmpDatas)
                                {
                                    if (!requestedCodes.Contains(data.Code))
                                    {
                                        requestedCodes.Add(data.Code);
                                    }
                                }

                                // Worked case: codes X and Y requested and only Y returned gives
                                // noResponseCodes "X ".
                                string noResponseCodes = string.Empty;
                                foreach (string code in targetCodes)
                                {
                                    if (!requestedCodes.Contains(code))
                                    {
                                        noResponseCodes += code + " ";
                                    }
                                }

                                LogUtility.LogWarning("RequestComponentsByCodes expected resource information was not requested；Request parameters：targetPlayerVersion-{0} targetEngineVersion-{1} noResponseCodes-{2}",
                                    context.Config.PlayerVersion, context.Config.EngineVersion, noResponseCodes);
                            }

                            // Called on every success path, after the logging above, with the
                            // reply unchanged.
                            OnRequestFinished(cmpDatas);
                        }, OnRequestError);
                    }
                    break;

                default:
                    break;
            }

            // The Error check sees only a state set before PlatCore returned; errors that come
            // later arrive only through OnRequestError.
            if (State == TaskState.Error)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Builds a task that fetches every component in one classification; the classification
        /// string is forwarded without checks.
        /// </summary>
        public static ITask RequestAllComponents(IVLabResContext context, int priorityLevel, PeerPriority priority, int timeOut, string classificate, Action<object> finishedCallback = null, Action<ErrorInfo> errorCallback = null)
        {
            return new ModuleComponentRequestTask(context, priorityLevel, priority, timeOut, finishedCallback, errorCallback)
            {
                targetClassificate = classificate,
                requestAPI = ModuleRequestAPI.RequestAllComponents
            };
        }

        /// <summary>
        /// Paged component request; page index and size are stored as given and sent only in the
        /// ByPage mode.
        /// </summary>
        public static ITask RequestAllComponentsByPage(IVLabResContext context, int priorityLevel, PeerPriority priority, int timeOut, string classificate, uint pageIndex, uint pageSize, Action<object> finishedCallback = null, Action<ErrorInfo> errorCallback = null)
        {
            return new ModuleComponentRequestTask(context, priorityLevel, priority, timeOut, finishedCallback, errorCallback)
            {
                targetClassificate = classificate,
                targetPageIndex = pageIndex,
                targetPageSize = pageSize,
                requestAPI = ModuleRequestAPI.RequestAllComponentsByPage
            };
        }

        /// <summary>
        /// compCodes is kept by reference and read again when the reply arrives, to find codes with
        /// no result.
        /// </summary>
        public static ITask RequestComponentsByCodes(IVLabResContext context, int priorityLevel, PeerPriority priority, int timeOut, ICollection<string> compCodes, Action<object> finishedCallback = null, Action<ErrorInfo> errorCallback = null)
        {
            return new ModuleComponentRequestTask(context, priorityLevel, priority, timeOut, finishedCallback, errorCallback)
            {
                targetCodes = compCodes,
                requestAPI = ModuleRequestAPI.RequestComponentsByCodes
            };
        }

        /// <summary>
        /// Protected so that component tasks are normally built through the factories above; all
        /// arguments go to the base constructor.
        /// </summary>
        protected ModuleComponentRequestTask(IVLabResContext context, int priorityLevel, PeerPriority priority, int timeOut, Action<object> finishedCallback = null, Action<ErrorInfo> errorCallback = null)
            : base(context, priorityLevel, priority, timeOut, finishedCallback, errorCallback)
        {
        }
    }

    // 请求任务：配置数据
    internal class ModuleConfigRequestTask : ExtMndRequestTask
    {
        /// <summary>
        /// Config modes. The code mode takes a single code rather than a collection, so its reply
        /// check has no missing-code step.
        /// </summary>
        protected enum ModuleRequestAPI
        {
            RequestAllConfigs = 0,
            RequestAllConfigsByPage = 1,
            RequestConfigByCode = 2,
        }

        protected ModuleRequestAPI requestAPI;
        /// <summary>
        /// Single config code used only by RequestConfigByCode; it is also the value logged under
        /// the targetCodes label.
        /// </summary>
        protected string targetCode;
        /// <summary>
        /// Page index and size are used only by the ByPage config mode; the other modes ignore
        /// them.
        /// </summary>
        protected uint targetPageIndex;
        protected uint targetPageSize;

        /// <summary>
        /// Same guard sequence and return rules as the other tasks. The config lookups take no
        /// filters beyond page values and a code.
        /// </summary>
        public override bool Start()
        {
            if (State == TaskState.Working)
            {
                return true;
            }
            State = TaskState.Working;

            if (isRequesting)
            {
                return true;
            }
            isRequesting = true;

            switch (requestAPI)
            {
                case ModuleRequestAPI.RequestAllConfigs:
                    {
                        // Takes no filter at all, only timeout, priority level and the two
                        // callbacks.
                        context.PlatCore.RequestAllConfigs(timeOut, priorityLevel, (bool requestSucceed, ICollection<ModuleConfigData> configDatas) => {

                            if (configDatas == null || configDatas.Count == 0)
                            {
                                LogUtility.LogWarning("RequestAllConfigs No valid data was obtained；Request parameters：targetPlayerVersion-{0} targetEngineVersion-{1}",
                                    context.Config.PlayerVersion, context.Config.EngineVersion);
                            }

                            OnRequestFinished(configDatas);
                        }, OnRequestError);
                    }
                    break;

                case ModuleRequestAPI.RequestAllConfigsByPage:
                    {
                        // The paged reply wrapper is checked through Items and then forwarded
                        // whole.
                        context.PlatCore.RequestAllConfigsByPage(targetPageIndex, targetPageSize, timeOut, priorityLevel, (bool requestSucceed, ModuleConfigDataList configDatas) => {

                            if (configDatas == null || configDatas.Items == null || configDatas.Items.Count == 0)
                            {
                                LogUtility.LogWarning("RequestAllConfigsByPage No valid data was obtained；Request parameters：targetPlayerVersion-{0} targetEngineVersion-{1} targetPageIndex-{2} targetPageSize-{3}",
                                    context.Config.PlayerVersion, context.Config.EngineVersion, targetPageIndex, targetPageSize);
                            }

                            OnRequestFinished(configDatas);
                        }, OnRequestError);
                    }
                    break;

                case ModuleRequestAPI.RequestConfigByCode:
                    {
                        // Although only one code is requested, the reply is a collection; only
                        // null or empty counts as no data, and extra items are not checked.
                        context.PlatCore.RequestConfigByCode(targetCode, timeOut, priorityLevel, (bool requestSucceed, ICollection<ModuleConfigData> configDatas) => {

                            if (configDatas == null || configDatas.Count == 0)
                            {
                                LogUtility.LogWarning("RequestConfigByCode No valid data was obtained；Request parameters：targetPlayerVersion-{0} targetEngineVersion-{1} targetCodes-{2}",
                                    context.Config.PlayerVersion, context.Config.EngineVersion, targetCode);
                            }

                            // Forwards the collection as received, null included, so a caller
                            // expecting one config must pick it from the collection itself.
                            OnRequestFinished(configDatas);
                        }, OnRequestError);
                    }
                    break;

                default:
                    break;
            }

            // As in the other tasks, false is returned only when State already reads Error once
            // the call to PlatCore returns.
            if (State == TaskState.Error)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Builds an unfiltered config request; with no other fields set, only requestAPI is filled
        /// in.
        /// </summary>
        public static ITask RequestAllConfigs(IVLabResContext context, int priorityLevel, PeerPriority priority, int timeOut, Action<object> finishedCallback = null, Action<ErrorInfo> errorCallback = null)
        {
            return new ModuleConfigRequestTask(context, priorityLevel, priority, timeOut, finishedCallback, errorCallback)
            {
                requestAPI = ModuleRequestAPI.RequestAllConfigs
            };
        }

        /// <summary>
        /// Paged config request; the page values are stored for Start and written to the warning on
        /// an empty page.
        /// </summary>
        public static ITask RequestAllConfigsByPage(IVLabResContext context, int priorityLevel, PeerPriority priority, int timeOut, uint pageIndex, uint pageSize, Action<object> finishedCallback = null, Action<ErrorInfo> errorCallback = null)
        {
            return new ModuleConfigRequestTask(context, priorityLevel, priority, timeOut, finishedCallback, errorCallback)
            {
                targetPageIndex = pageIndex,
                targetPageSize = pageSize,
                requestAPI = ModuleRequestAPI.RequestAllConfigsByPage
            };
        }

        /// <summary>
        /// configCode may be null; it is stored and forwarded unchecked.
        /// </summary>
        public static ITask RequestConfigByCode(IVLabResContext context, int priorityLevel, PeerPriority priority, int timeOut, string configCode, Action<object> finishedCallback = null, Action<ErrorInfo> errorCallback = null)
        {
            return new ModuleConfigRequestTask(context, priorityLevel, priority, timeOut, finishedCallback, errorCallback)
            {
                targetCode = configCode,
                requestAPI = ModuleRequestAPI.RequestConfigByCode
            };
        }

        /// <summary>
        /// Protected so that config tasks are normally built through the factories above; priority
        /// reaches only the base class.
        /// </summary>
        protected ModuleConfigRequestTask(IVLabResContext context, int priorityLevel, PeerPriority priority, int timeOut, Action<object> finishedCallback = null, Action<ErrorInfo> errorCallback = null)
           : base(context, priorityLevel, priority, timeOut, finishedCallback, errorCallback)
        {
        }
    }

    // 请求任务：药品数据
    internal class ModuleDrugRequestTask : ExtMndRequestTask
    {
        /// <summary>
        /// Drug modes, numbered like the others so that an unset field falls back to
        /// RequestAllDrugs.
        /// </summary>
        protected enum ModuleRequestAPI
        {
            RequestAllDrugs = 0,
            RequestAllDrugsByPage = 1,
            RequestDrugsByCodes = 2,
        }

        /// <summary>
        /// Fields mirror the installation task: tags and keyword for the all and ByPage modes, page
        /// values for ByPage, codes for ByCodes.
        /// </summary>
        protected ModuleRequestAPI requestAPI;
        protected uint targetPageIndex;
        protected uint targetPageSize;
        protected string targetKeyword;
        protected ICollection<string> targetTags;
        protected ICollection<string> targetCodes;

        /// <summary>
        /// Same Start contract as the installation task, with the drug methods of PlatCore.
        /// </summary>
        public override bool Start()
        {
            if (State == TaskState.Working)
            {
                return true;
            }
            State = TaskState.Working;

            if (isRequesting)
            {
                return true;
            }

            isRequesting = true;

            switch (requestAPI)
            {
                case ModuleRequestAPI.RequestAllDrugs:
                    {
                        // Tags and keyword go to PlatCore as given, and both are echoed in the
                        // warning when the reply is empty.
                        context.PlatCore.RequestAllDrugs(targetTags, targetKeyword, timeOut, priorityLevel, (bool requestSucceed, ICollection<ModuleDrugData> drugDatas) => {

                            if (drugDatas == null || drugDatas.Count == 0)
                            {
                                LogUtility.LogWarning("RequestAllDrugs No valid data was obtained；Request parameters：targetPlayerVersion-{0} targetEngineVersion-{1} targetTags-{2} targetKeyword-{3}",
                                    context.Config.PlayerVersion, context.Config.EngineVersion, targetTags, targetKeyword);
                            }

                            OnRequestFinished(drugDatas);
                        }, OnRequestError);
                    }
                    break;

                case ModuleRequestAPI.RequestAllDrugsByPage:
                    {
                        // Paged drug request; the reply's Items decide whether a warning is
                        // logged, and the wrapper is what gets forwarded.
                        context.PlatCore.RequestAllDrugsByPage(targetTags, targetKeyword, targetPageIndex, targetPageSize, timeOut, priorityLevel, (bool requestSucceed, ModuleDrugDataList drugDatas) => {

                            if (drugDatas == null || drugDatas.Items == null || drugDatas.Items.Count == 0)
                            {
                                LogUtility.LogWarning("RequestAllDrugsByPage No valid data was obtained；Request parameters：targetPlayerVersion-{0} targetEngineVersion-{1} targetTags-{2} targetKeyword-{3} targetPageIndex-{4} targetPageSize-{5}",
                                    context.Config.PlayerVersion, context.Config.EngineVersion, targetTags, targetKeyword, targetPageIndex, targetPageSize);
                            }

                            OnRequestFinished(drugDatas);
                        }, OnRequestError);
                    }
                    break;

                case ModuleRequestAPI.RequestDrugsByCodes:
                    {
                        // Reply handling matches the other code lookups: warn on an empty reply,
                        // name the missing codes on a short one, and always forward.
                        context.PlatCore.RequestDrugsByCodes(targetCodes, timeOut, priorityLevel, (bool requestSucceed, ICollection<ModuleDrugData> drugDatas) => {

                            if (drugDatas == null || drugDatas.Count == 0)
                            {
                                string codes = string.Empty;
                                foreach (string code in targetCodes)
                                {
                                    codes += code + " ";
                                }

                                LogUtility.LogWarning("RequestDrugsByCodes No valid data was obtained；Request parameters：targetPlayerVersion-{0} targetEngineVersion-{1} targetCodes-{2}",
                                    context.Config.PlayerVersion, context.Config.EngineVersion, codes);
                            }
                            else if (drugDatas.Count < targetCodes.Count)
                            {
                                // Builds the set of returned drug codes. A reply as long as the
                                // request, or longer, skips this step even when some codes are
                                // absent.
                                List<string> requestedCodes = new List<string>();
                                foreach (ModuleDrugData data in drugDatas)
                                {
                                    if (!requestedCodes.Contains(data.Code))
                                    {
                                        requestedCodes.Add(data.Code);
                                    }
                                }

                                // For codes D1, D2 and D3 requested and D1 and D3 returned,
                                // noResponseCodes ends as "D2 ".
                                string noResponseCodes = string.Empty;
                                foreach (string code in targetCodes)
                                {
                                    if (!requestedCodes.Contains(code))
                                    {
                                        noResponseCodes += code + " ";
                                    }
                                }

                                LogUtility.LogWarning("RequestDrugsByCodes expected resource information was not requested；Request parameters：targetPlayerVersion-{0} targetEngineVersion-{1} noResponseCodes-{2}",
                                    context.Config.PlayerVersion, context.Config.EngineVersion, noResponseCodes);
                            }

                            // Forwarded on every success path, whatever was logged above.
                            OnRequestFinished(drugDatas);
                        }, OnRequestError);
                    }
                    break;

                default:
                    break;
            }

            // Reports failure only if State was set to Error before the dispatch call returned.
            if (State == TaskState.Error)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Builds a task for all drugs matching tags and keyword; either may be null and is
        /// forwarded unchecked.
        /// </summary>
        public static ITask RequestAllDrugs(IVLabResContext context, int priorityLevel, PeerPriority priority, int timeOut, ICollection<string> tags, string keyword, Action<object> finishedCallback = null, Action<ErrorInfo> errorCallback = null)
        {
            return new ModuleDrugRequestTask(context, priorityLevel, priority, timeOut, finishedCallback, errorCallback)
            {
                targetTags = tags,
                targetKeyword = keyword,
                requestAPI = ModuleRequestAPI.RequestAllDrugs
            };
        }

        /// <summary>
        /// Same as RequestAllDrugs plus page index and size, which are passed to PlatCore as given.
        /// </summary>
        public static ITask RequestAllDrugsByPage(IVLabResContext context, int priorityLevel, PeerPriority priority, int timeOut, ICollection<string> tags, string keyword, uint pageIndex, uint pageSize, Action<object> finishedCallback = null, Action<ErrorInfo> errorCallback = null)
        {
            return new ModuleDrugRequestTask(context, priorityLevel, priority, timeOut, finishedCallback, errorCallback)
            {
                targetTags = tags,
                targetKeyword = keyword,
                targetPageIndex = pageIndex,
                targetPageSize = pageSize,
                requestAPI = ModuleRequestAPI.RequestAllDrugsByPage
            };
        }

        /// <summary>
        /// drugCodes is held by reference for both the request and the later missing-code
        /// comparison.
        /// </summary>
        public static ITask RequestDrugsByCodes(IVLabResContext context, int priorityLevel, PeerPriority priority, int timeOut, ICollection<string> drugCodes, Action<object> finishedCallback = null, Action<ErrorInfo> errorCallback = null)
        {
            return new ModuleDrugRequestTask(context, priorityLevel, priority, timeOut, finishedCallback, errorCallback)
            {
                targetCodes = drugCodes,
                requestAPI = ModuleRequestAPI.RequestDrugsByCodes
            };
        }

        /// <summary>
        /// Protected so that drug tasks are normally built through the factories above; every
        /// argument is handed to the base constructor.
        /// </summary>
        protected ModuleDrugRequestTask(IVLabResContext context, int priorityLevel, PeerPriority priority, int timeOut, Action<object> finishedCallback = null, Action<ErrorInfo> errorCallback = null)
           : base(context, priorityLevel, priority, timeOut, finishedCallback, errorCallback)
        {
        }
    }
    #endregion
}
