/*
 * Requests one or several language packages from the platform core. The two static factories
 * validate their input, build the task and set requestAPI, which decides which platform call Start
 * makes. Invalid input is reported through errorCallback and the factory returns null instead of a
 * task. Every response, including an empty one, is passed to OnRequestFinished, and failures go to
 * OnRequestError.
 */
using System;
using System.Collections.Generic;
using VLabInterface;
using VLabPlatform;

namespace VLabResource
{
    internal class ModuleLanguageRequestTask : ExtMndRequestTask
    {
        #region Inner type

        /// <summary>
        /// Chooses which platform request Start issues: one package or a collection.
        /// </summary>
        protected enum ModuleRequestAPI
        {
            RequestLanguagePkg,
            RequestLanguagePkgs
        }

        #endregion

        #region member&attr var.

        /// <summary>
        /// Set only by the factories, through object initializers.
        /// </summary>
        protected ModuleLanguageRequestTask.ModuleRequestAPI requestAPI;

        protected LanguageResItem targetLangPkgItem;

        protected ICollection<LanguageResItem> targetLangPkgItems;

        #endregion member var.

        #region ctor.

        /// <summary>
        /// Not public; instances come from the factories, which also fill in the target fields.
        /// </summary>
        protected ModuleLanguageRequestTask(IVLabResContext context
            , int priorityLevel
            , PeerPriority priority
            , int timeOut
            , Action<object> finishedCallback = null
            , Action<ErrorInfo> errorCallback = null)
            : base(context, priorityLevel, priority, timeOut, finishedCallback, errorCallback)
        {

        }

        #endregion ctor.

        #region method

        public static ITask RequestLanguagePkg(IVLabResContext context
            , int priorityLevel
            , PeerPriority priority
            , int timeOut
            , LanguageResItem langResItem
            , Action<object> finishedCallback = null
            , Action<ErrorInfo> errorCallback = null)
        {
            // A single item must be non-null and pass CheckValid. Otherwise the error is delivered
            // at once and null is returned, so callers must check the result for null.
            if (langResItem == null || !langResItem.CheckValid())
            {
                ErrorInfo error = new ErrorInfo(ErrorCode.VLabInternal, "Param langResItem is invalid.");
                DelegateHelper.InvokeAction<ErrorInfo>(errorCallback, error);
                return null;
            }

            return new ModuleLanguageRequestTask(context, priorityLevel, priority, timeOut
                , finishedCallback, errorCallback)
            {
                targetLangPkgItem = langResItem
                , requestAPI = ModuleRequestAPI.RequestLanguagePkg
            };
        }

        public static ITask RequestLanguagePkgs(IVLabResContext context
            , int priorityLevel
            , PeerPriority priority
            , int timeOut
            , ICollection<LanguageResItem> langResItems
            , Action<object> finishedCallback = null
            , Action<ErrorInfo> errorCallback = null)
        {
            // The collection is checked only for null or empty; its items are not validated one by
            // one.
            if (langResItems == null || langResItems.Count == 0)
            {
                ErrorInfo error = new ErrorInfo(ErrorCode.VLabInternal, "Param langResItems is invalid.");
                DelegateHelper.InvokeAction<ErrorInfo>(errorCallback, error);
                return null;
            }

            return new ModuleLanguageRequestTask(context, priorityLevel, priority, timeOut
                , finishedCallback, errorCallback)
            {
                targetLangPkgItems = langResItems
                , requestAPI = ModuleRequestAPI.RequestLanguagePkgs
            };
        }

        public override bool Start()
        {
            if (State == TaskState.Working)
            {
                return true;
            }
            // Working is set before the request so a response delivered synchronously reaches a
            // running task; the Error check at the end then picks up a failure that happened
            // inside the call.
            State = TaskState.Working;

            // A Start issued while a request is already in flight only marks the task as Working
            // and does not send a second request.
            if (isRequesting)
            {
                return true;
            }
            isRequesting = true;
            switch (requestAPI)
            {
                case ModuleRequestAPI.RequestLanguagePkg:
                    context.PlatCore.RequestLanguagePkg(targetLangPkgItem, timeOut, priorityLevel
                        , (requestSucceed, langPkgData) =>
                        {
                            // A null package is only logged as a warning and is still passed on,
                            // so finished listeners can receive null.
                            if (langPkgData == null)
                            {
                                // Describes the item as code-version-language for the warning.
                                string itemDesc = string.Format("{0}-{1}-{2}", targetLangPkgItem.code, targetLangPkgItem.version, context.Config.LanguageCode);
                                LogUtility.LogWarning("RequestLanguagePkg No valid data was obtained；Request parameters：targetPlayerVersion-{0} targetEngineVersion-{1}, targetLangPkgItem-{2}", context.Config.PlayerVersion, context.Config.EngineVersion, itemDesc);
                            }

                            OnRequestFinished(langPkgData);
                        }, OnRequestError);
                    break;

                case ModuleRequestAPI.RequestLanguagePkgs:
                    context.PlatCore.RequestLanguagePkgs(targetLangPkgItems, timeOut, priorityLevel
                        , (requestSucceed, langPkgData) =>
                        {
                            // An empty list is treated like no data and logged, but it is still
                            // forwarded.
                            if (langPkgData == null || langPkgData.Count == 0)
                            {
                                string itemsDesc = string.Empty;
                                // Builds one code-version-language line for each requested item.
                                foreach (var item in targetLangPkgItems)
                                {
                                    itemsDesc += string.Format("{0}-{1}-{2}\r\n", item.code, item.version, context.Config.LanguageCode);
                                }
                                LogUtility.LogWarning("RequestLanguagePkgs No valid data was obtained；Request parameters：targetPlayerVersion-{0} targetEngineVersion-{1} targetLangPkgItems-{2}", context.Config.PlayerVersion, context.Config.EngineVersion, itemsDesc);
                            }

                            OnRequestFinished(langPkgData);
                        }, OnRequestError);
                    break;
            }

            // OnRequestError may already have set Error during the platform call.
            if (State == TaskState.Error)
            {
                return false;
            }

            return true;
        }
        #endregion method
    }
}
