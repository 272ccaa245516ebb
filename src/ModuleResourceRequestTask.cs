/*
 * Wraps one of five platform resource queries in a task: all resources of a type, one page of
 * them, resources by codes, one resource at a given version, or several resources each at a given
 * version. Static factories fill the query fields and choose requestAPI. Start sends the chosen
 * query once through context.PlatCore and logs warnings for empty or incomplete replies. It passes
 * the reply to OnRequestFinished or the failure to OnRequestError. CourseAllResRequestTask uses
 * the by-codes query for engine dependencies.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using VLabInterface;
using VLabPlatform;

namespace VLabResource
{
    internal class ModuleResourceRequestTask : ExtMndRequestTask
    {
        /// <summary>
        /// The constructor does not set this, so unless a factory does, it stays at its default,
        /// RequestAllResources.
        /// </summary>
        protected ModuleRequestAPI requestAPI;
        /// <summary>
        /// targetCode and targetVersion serve the single-version query and targetResItems the
        /// multi-version one. targetCodes serves the by-codes query, and targetResType with the
        /// page fields serves the listing queries. Fields a query kind does not use stay at their
        /// defaults.
        /// </summary>
        protected string targetCode;
        protected uint targetPageIndex;
        protected uint targetPageSize;
        protected string targetResType;
        protected string targetVersion;
        protected ICollection<string> targetCodes;
        protected ICollection<ResourceResItem> targetResItems;

        public override bool Start()
        {
            //Task是否被阻塞主动等待
            if (State == TaskState.Working)
            {
                return true;
            }
            // State turns Working before the request flag is checked, so a paused task whose
            // request is still out becomes Working again without resending it.
            State = TaskState.Working;

            //HttpRequest是否还在进行，不在执行后续命令
            if (isRequesting)
            {
                return true;
            }
            // Set before the platform call, so any Start reached while the reply is pending
            // returns early instead of sending again.
            isRequesting = true;

            switch (requestAPI)
            {
                case ModuleRequestAPI.RequestAllResources:
                    context.PlatCore.RequestAllResources(
                        targetResType,
                        timeOut,
                        priorityLevel,
                        (requestSucceed, resDatas) =>
                        {
                            // An empty collection or null still goes on to OnRequestFinished as a
                            // result; only a warning marks it.
                            if (resDatas == null || resDatas.Count == 0)
                            {
                                LogUtility.LogWarning("RequestAllResources No valid data was obtained；Request parameters：targetPlayerVersion-{0} targetEngineVersion-{1} targetResType-{2}", context.Config.PlayerVersion, context.Config.EngineVersion, targetResType);
                            }

                            OnRequestFinished(resDatas);
                        },
                        OnRequestError
                    );
                    break;

                case ModuleRequestAPI.RequestAllResourcesByPage:
                    context.PlatCore.RequestAllResourcesByPage(
                        targetResType,
                        targetPageIndex,
                        targetPageSize,
                        timeOut,
                        priorityLevel,
                        (requestSucceed, resDatas) =>
                        {
                            // For a page, emptiness is judged by its Items list, while the whole
                            // page object goes to OnRequestFinished.
                            if (resDatas == null || resDatas.Items == null || resDatas.Items.Count == 0)
                            {
                                LogUtility.LogWarning("RequestAllResourcesByPage No valid data was obtained；Request parameters：targetPlayerVersion-{0} targetEngineVersion-{1} targetResType-{2} targetPageIndex-{3} targetPageSize-{4}", context.Config.PlayerVersion, context.Config.EngineVersion, targetResType, targetPageIndex, targetPageSize);
                            }

                            OnRequestFinished(resDatas);
                        },
                        OnRequestError
                     );
                    break;

                case ModuleRequestAPI.RequestResourcesByCodes:
                    context.PlatCore.RequestResourcesByCodes(
                        targetCodes,
                        timeOut,
                        priorityLevel,
                        (requestSucceed, resDatas) =>
                        {
                            if (resDatas == null || resDatas.Count == 0)
                            {
                                string expected = string.Empty;
                                foreach (var code in targetCodes)
                                {
                                    expected += code + " ";
                                }

                                LogUtility.LogWarning("RequestResourcesByCodes No valid data was obtained；Request parameters：targetPlayerVersion-{0} targetEngineVersion-{1} targetCodes-{2}", context.Config.PlayerVersion, context.Config.EngineVersion, expected);
                            }
                            else if (resDatas.Count < targetCodes.Count)
                            {
                                // When fewer items came back than codes were asked for, the
                                // returned codes are gathered without duplicates and each
                                // requested code not among them is logged. For example, asking for
                                // A, B and C and getting A and C logs "B ".
                                List<string> requested = new List<string>();

                                foreach (var data in resDatas)
                                {
                                    if (!requested.Contains(data.Code))
                                    {
                                        requested.Add(data.Code);
                                    }
                                }

                                string noResponse = string.Empty;
                                foreach (var code in targetCodes)
                                {
                                    if (!requested.Contains(code))
                                    {
                                        noResponse += code + " ";
                                    }
                                }

                                LogUtility.LogWarning("RequestResourcesByCodes expected resource information was not requested；Request parameters：targetPlayerVersion-{0} targetEngineVersion-{1} noResponseCodes-{2}", context.Config.PlayerVersion, context.Config.EngineVersion, noResponse);
                            }

                            // A partial reply is passed on whole after the warning.
                            OnRequestFinished(resDatas);
                        },
                        OnRequestError
                     );
                    break;

                case ModuleRequestAPI.RequestResourceByCodeForVersion:
                    context.PlatCore.RequestResourceByCodeForVersion(
                        targetCode,
                        targetVersion,
                        timeOut,
                        priorityLevel,
                        (requestSucceed, resData) =>
                        {
                            // A missing single resource is logged and still finished with null,
                            // not reported as an error.
                            if (resData == null)
                            {
                                LogUtility.LogWarning("RequestResourceByCodeForVersion No valid data was obtained；Request parameters：targetPlayerVersion-{0} targetEngineVersion-{1} targetCode-{2} targetVersion-{3}", context.Config.PlayerVersion, context.Config.EngineVersion, targetCode, targetVersion);
                            }

                            OnRequestFinished(resData);
                        },
                        OnRequestError
                    );
                    break;

                case ModuleRequestAPI.RequestResourcesByCodesForVersion:
                    context.PlatCore.RequestResourcesByCodesForVersion(
                        targetResItems,
                        timeOut,
                        priorityLevel,
                        (requestSucceed, resDatas) =>
                        {
                            if (resDatas == null || resDatas.Count == 0)
                            {
                                string expected = string.Empty;
                                foreach (var resource in targetResItems)
                                {
                                    // Each expected item is written as its code, a dash and its
                                    // version, followed by a space.
                                    expected += resource.code + "-" + resource.version + " ";
                                }

                                LogUtility.LogWarning("RequestResourcesByCodesForVersion No valid data was obtained；Request parameters：targetPlayerVersion-{0} targetEngineVersion-{1} targetResourceResItems-{2}", context.Config.PlayerVersion, context.Config.EngineVersion, expected);
                            }
                            else if (resDatas.Count < targetResItems.Count)
                            {
                                // Returned items are matched to requested ones by code alone.
                                // Versions appear only in the log text, so a requested item counts
                                // as answered if any item with its code came back, whatever its
                                // version.
                                List<string> requested = new List<string>();

                                foreach (var data in resDatas)
                                {
                                    if (!requested.Contains(data.Code))
                                    {
                                        requested.Add(data.Code);
                                    }
                                }

                                string noResponse = string.Empty;
                                foreach (var resource in targetResItems)
                                {
                                    if (!requested.Contains(resource.code))
                                    {
                                        noResponse += resource.code + "-" + resource.version + " ";
                                    }
                                }

                                LogUtility.LogWarning("RequestResourcesByCodesForVersion expected resource information was not requested；Request parameters：targetPlayerVersion-{0} targetEngineVersion-{1} noResponseCodes-{2}", context.Config.PlayerVersion, context.Config.EngineVersion, noResponse);
                            }

                            // As with the other queries, a partial reply is passed on after the
                            // warning rather than failing the task.
                            OnRequestFinished(resDatas);
                        },
                        OnRequestError
                     );
                    break;

                // An unknown requestAPI sends nothing and leaves the task Working with
                // isRequesting set.
                default:
                    break;

            }

            // Start returns false only when State is already Error by the time the platform call
            // returns, as when the failure was reported during the call itself. Failures reported
            // later reach only the error callback.
            if (State == TaskState.Error)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 请求平台全部资源
        /// 请求参数为PeerPriority
        /// 请求错误回调参数为ErrorInfo
        /// </summary>
        public static ITask RequestAllResources(IVLabResContext context, int priorityLevel, PeerPriority priority, int timeOut, string resType, Action<object> finishedCallback = null, Action<ErrorInfo> errorCallback = null)
        {
            // The object initializer sets the protected query fields after the constructor has
            // run.
            return new ModuleResourceRequestTask(context, priorityLevel, priority, timeOut, finishedCallback, errorCallback)
            {
                targetResType = resType,
                requestAPI = ModuleRequestAPI.RequestAllResources
            };
        }

        /// <summary>
        /// 请求平台全部资源分页列表
        /// 请求参数为PeerPriority
        /// 请求错误回调参数为ErrorInfo
        /// </summary>
        public static ITask RequestAllResourcesByPage(IVLabResContext context, int priorityLevel, PeerPriority priority, int timeOut, string resType, uint pageIndex, uint pageSize, Action<object> finishedCallback = null, Action<ErrorInfo> errorCallback = null)
        {
            // pageIndex and pageSize are handed to the platform as given, together with the same
            // resource type filter as the unpaged query.
            return new ModuleResourceRequestTask(context, priorityLevel, priority, timeOut, finishedCallback, errorCallback)
            {
                targetResType = resType,
                targetPageIndex = pageIndex,
                targetPageSize = pageSize,
                requestAPI = ModuleRequestAPI.RequestAllResourcesByPage
            };
        }

        /// <summary>
        /// 请求资源，通过 Codes
        /// 请求参数为PeerPriority
        /// 请求错误回调参数为ErrorInfo
        /// </summary>
        public static ITask RequestResourcesByCodes(IVLabResContext context, int priorityLevel, PeerPriority priority, int timeOut, ICollection<string> resCodes, Action<object> finishedCallback = null, Action<ErrorInfo> errorCallback = null)
        {
            return new ModuleResourceRequestTask(context, priorityLevel, priority, timeOut, finishedCallback, errorCallback)
            {
                targetCodes = resCodes,
                requestAPI = ModuleRequestAPI.RequestResourcesByCodes
            };
        }

        /// <summary>
        /// 请求指定版本的资源，通过 Code
        /// 请求参数为PeerPriority
        /// 请求错误回调参数为ErrorInfo
        /// </summary>
        public static ITask RequestResourceByCodeForVersion(IVLabResContext context, int priorityLevel, PeerPriority priority, int timeOut, string resCode, string version, Action<object> finishedCallback = null, Action<ErrorInfo> errorCallback = null)
        {
            return new ModuleResourceRequestTask(context, priorityLevel, priority, timeOut, finishedCallback, errorCallback)
            {
                targetCode = resCode,
                targetVersion = version,
                requestAPI = ModuleRequestAPI.RequestResourceByCodeForVersion
            };
        }

        /// <summary>
        /// Builds a query for several resources, each named by a ResourceResItem with the code and
        /// the version wanted.
        /// </summary>
        public static ITask RequestResourcesByCodesForVersion(IVLabResContext context, int priorityLevel, PeerPriority priority, int timeOut, ICollection<ResourceResItem> requestItems, Action<object> finishedCallback = null, Action<ErrorInfo> errorCallback = null)
        {
            return new ModuleResourceRequestTask(context, priorityLevel, priority, timeOut, finishedCallback, errorCallback)
            {
                targetResItems = requestItems,
                requestAPI = ModuleRequestAPI.RequestResourcesByCodesForVersion
            };
        }

        /// <summary>
        /// Protected, so tasks are built through the factories, which are the only code here that
        /// sets requestAPI and the query fields.
        /// </summary>
        protected ModuleResourceRequestTask(IVLabResContext context, int priorityLevel, PeerPriority priority, int timeOut, Action<object> finishedCallback = null, Action<ErrorInfo> errorCallback = null)
            : base(context, priorityLevel, priority, timeOut, finishedCallback, errorCallback)
        { }


        protected enum ModuleRequestAPI
        {
            /// <summary>
            /// Because this member is 0, it is also the value requestAPI holds when nothing assigns
            /// it.
            /// </summary>
            RequestAllResources = 0,

            RequestAllResourcesByPage,

            RequestResourcesByCodes,

            RequestResourceByCodeForVersion,

            RequestResourcesByCodesForVersion
        }
    }
}
