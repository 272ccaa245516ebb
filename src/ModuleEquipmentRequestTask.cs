/*
 * Wraps one of four platform equipment queries in a task: all equipment by tags and keyword, one
 * page of it, equipment by codes, or equipment by classification. A static factory fills the query
 * fields and picks requestAPI. Start then sends that one query through context.PlatCore and logs a
 * warning when the reply is empty or, for codes, incomplete. It hands the reply to
 * OnRequestFinished or the failure to OnRequestError. The isRequesting flag keeps a restart from
 * sending the query twice.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using VLabInterface;

namespace VLabResource
{
    internal class ModuleEquipmentRequestTask : ExtMndRequestTask
    {
        /// <summary>
        /// The constructor does not set this, so unless a factory does, it stays at its default,
        /// RequestAllEquipments.
        /// </summary>
        protected ModuleRequestAPI requestAPI;

        /// <summary>
        /// Set only by the factories; each query kind reads only its own fields and leaves the rest
        /// at their defaults.
        /// </summary>
        protected uint targetPageIndex;
        protected uint targetPageSize;
        protected string targetKeyword;
        protected ICollection<string> targetTags;
        protected ICollection<string> targetCodes;
        protected ICollection<string> targetClassificates;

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
                case ModuleRequestAPI.RequestAllEquipments:
                    context.PlatCore.RequestAllEquipments(
                        targetTags,
                        targetKeyword,
                        timeOut,
                        priorityLevel,
                        (requestSucceed, equipDatas) =>
                        {
                            // An empty or null reply is still passed on as a result, not as an
                            // error; only a warning is logged.
                            if (equipDatas == null || equipDatas.Count == 0)
                            {
                                LogUtility.LogWarning("RequestAllEquipments No valid data was obtained；Request parameters：targetPlayerVersion-{0} targetEngineVersion-{1} targetTags-{2} targetKeyword-{3}", context.Config.PlayerVersion, context.Config.EngineVersion, targetTags, targetKeyword);
                            }
                            OnRequestFinished(equipDatas);
                        },
                        OnRequestError
                    );
                    break;

                case ModuleRequestAPI.RequestAllEquipmentsByPage:
                    context.PlatCore.RequestAllEquipmentsByPage(
                        targetTags,
                        targetKeyword,
                        targetPageIndex,
                        targetPageSize,
                        timeOut,
                        priorityLevel,
                        (requestSucceed, equipDataList) =>
                        {
                            // For a page, emptiness is judged by its Items list, while the whole
                            // page object goes to OnRequestFinished.
                            if (equipDataList == null || equipDataList.Items == null || equipDataList.Items.Count == 0)
                            {
                                LogUtility.LogWarning("RequestAllEquipmentsByPage No valid data was obtained；Request parameters：targetPlayerVersion-{0} targetEngineVersion-{1} targetTags-{2} targetKeyword-{3} targetPageIndex-{4} targetPageSize-{5}", context.Config.PlayerVersion, context.Config.EngineVersion, targetTags, targetKeyword, targetPageIndex, targetPageSize);
                            }
                            OnRequestFinished(equipDataList);
                        },
                        OnRequestError
                    );
                    break;

                case ModuleRequestAPI.RequestEquipmentsByCodes:
                    context.PlatCore.RequestEquipmentsByCodes(
                        targetCodes,
                        timeOut,
                        priorityLevel,
                        (requestSucceed, equipDatas) =>
                         {
                             if (equipDatas == null || equipDatas.Count == 0)
                             {
                                 string expected = string.Empty;
                                 foreach (var code in targetCodes)
                                 {
                                     expected += code + " ";
                                 }

                                 LogUtility.LogWarning("RequestEquipmentsByCodes No valid data was obtained；Request parameters：targetPlayerVersion-{0} targetEngineVersion-{1} targetCodes-{2}", context.Config.PlayerVersion, context.Config.EngineVersion, expected);
                             }
                             else if (equipDatas.Count < targetCodes.Count)
                             {
                                 // When fewer items came back than codes were asked for, the
                                 // returned codes are collected without duplicates and each
                                 // requested code not among them is logged. For example, asking
                                 // for A, B and C and getting A and C logs "B ".
                                 List<string> requested = new List<string>();

                                 foreach (var data in equipDatas)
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

                                 LogUtility.LogWarning("RequestEquipmentsByCodes expected resource information was not requested；Request parameters：targetPlayerVersion-{0} targetEngineVersion-{1} noResponseCodes-{2}", context.Config.PlayerVersion, context.Config.EngineVersion, noResponse);
                             }

                             // A partial reply is still passed on whole after the warning.
                             OnRequestFinished(equipDatas);
                         },
                        OnRequestError
                    );
                    break;

                case ModuleRequestAPI.RequestClassifyEquipments:
                    context.PlatCore.RequestClassifyEquipments(
                        targetClassificates,
                        timeOut,
                        priorityLevel,
                        (requestSucceed, equipDatas) =>
                        {
                            if (equipDatas == null || equipDatas.Count == 0)
                            {
                                string expected = string.Empty;
                                foreach (var classificate in targetClassificates)
                                {
                                    // Classification names are joined with no separator in the log
                                    // text.
                                    expected += classificate;
                                }

                                LogUtility.LogWarning("RequestClassifyEquipments No valid data was obtained；Request parameters：targetPlayerVersion-{0} targetEngineVersion-{1} targetClassificates-{2}", context.Config.PlayerVersion, context.Config.EngineVersion, expected);
                            }

                            OnRequestFinished(equipDatas);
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
        /// 请求平台全部实验器材
        /// 请求参数为PeerPriority
        /// 请求错误回调参数为ErrorInfo
        /// </summary>
        public static ITask RequestAllEquipments(IVLabResContext context, int priorityLevel, PeerPriority priority, int timeOut, ICollection<string> tags, string keyword, Action<object> finishedCallback = null, Action<ErrorInfo> errorCallback = null)
        {
            // The object initializer sets the protected query fields after the constructor has
            // run.
            return new ModuleEquipmentRequestTask(context, priorityLevel, priority, timeOut, finishedCallback, errorCallback)
            {
                targetTags = tags,
                targetKeyword = keyword,
                requestAPI = ModuleRequestAPI.RequestAllEquipments
            };
        }

        /// <summary>
        /// 分页请求平台全部实验器材
        /// 请求参数为PeerPriority
        /// 请求错误回调参数为ErrorInfo
        /// </summary>
        public static ITask RequestAllEquipmentsByPage(IVLabResContext context, int priorityLevel, PeerPriority priority, int timeOut, ICollection<string> tags, String keyword, uint pageIndex, uint pageSize, Action<object> finishedCallback = null, Action<ErrorInfo> errorCallback = null)
        {
            // pageIndex and pageSize are passed to the platform as given; tags and keyword filter
            // the same way as in the unpaged query.
            return new ModuleEquipmentRequestTask(context, priorityLevel, priority, timeOut, finishedCallback, errorCallback)
            {
                targetTags = tags,
                targetKeyword = keyword,
                targetPageIndex = pageIndex,
                targetPageSize = pageSize,
                requestAPI = ModuleRequestAPI.RequestAllEquipmentsByPage
            };
        }

        /// <summary>
        /// 请求实验器材，通过 Codes
        /// 请求参数为PeerPriority
        /// 请求错误回调参数为ErrorInfo
        /// </summary>
        public static ITask RequestEquipmentsByCodes(IVLabResContext context, int priorityLevel, PeerPriority priority, int timeOut, ICollection<string> equipCodes, Action<object> finishedCallback = null, Action<ErrorInfo> errorCallback = null)
        {
            return new ModuleEquipmentRequestTask(context, priorityLevel, priority, timeOut, finishedCallback, errorCallback)
            {
                targetCodes = equipCodes,
                requestAPI = ModuleRequestAPI.RequestEquipmentsByCodes
            };
        }

        /// <summary>
        /// 请求实验器材，通过分类
        /// 请求参数为PeerPriority
        /// 请求错误回调参数为ErrorInfo
        /// </summary>
        public static ITask RequestClassifyEquipments(IVLabResContext context, int priorityLevel, PeerPriority priority, int timeOut, ICollection<string> classificates, Action<object> finishedCallback = null, Action<ErrorInfo> errorCallback = null)
        {
            return new ModuleEquipmentRequestTask(context, priorityLevel, priority, timeOut, finishedCallback, errorCallback)
            {
                targetClassificates = classificates,
                requestAPI = ModuleRequestAPI.RequestClassifyEquipments
            };
        }

        /// <summary>
        /// Protected, so tasks are built through the factories, which are the only code here that
        /// sets requestAPI and the query fields.
        /// </summary>
        protected ModuleEquipmentRequestTask(IVLabResContext context, int priorityLevel, PeerPriority priority, int timeOut, Action<object> finishedCallback = null, Action<ErrorInfo> errorCallback = null)
            : base(context, priorityLevel, priority, timeOut, finishedCallback, errorCallback)
        { }


        protected enum ModuleRequestAPI
        {
            /// <summary>
            /// Because this member is 0, it is also the value requestAPI holds when nothing assigns
            /// it.
            /// </summary>
            RequestAllEquipments = 0,

            RequestAllEquipmentsByPage,

            RequestEquipmentsByCodes,

            RequestClassifyEquipments
        }
    }
}
