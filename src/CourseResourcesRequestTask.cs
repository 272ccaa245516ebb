/*
 * Turns a course's lab meta file into one request for the resources it depends on, and checks that
 * the reply covers them. The CourseDepResRequestTask base calls CreateDepResRequestTask with the
 * meta file. That method splits the listed dependencies into drug codes and other codes and builds
 * one ModuleResRequestTask for both lists. It then finishes or fails this task from that request's
 * callbacks.
 */
using System;
using System.Collections.Generic;
using VLabPlatform;
using VLabInterface;

namespace VLabResource
{
    internal class CourseResourcesRequestTask : CourseDepResRequestTask
    {
        public CourseResourcesRequestTask(IVLabResContext context, string coursePath, int timeOut, Action<object> finishedCallback = null, Action<ErrorInfo> errorCallback = null)
            : base(context, coursePath, timeOut, finishedCallback, errorCallback)
        {
        }

        protected override ITask CreateDepResRequestTask(string labMetaFile)
        {
            List<DepResourceInfo> depResInfos = RaldeDorFileHelper.GetDepResFromLabMetaFile(labMetaFile);

            //实验无资源依赖
            if (depResInfos == null || depResInfos.Count == 0)
            {
                // With no dependencies the task reports full progress, finishes at once with an
                // empty ModuleResourcesData, and returns no request task.
                InvokeProgressCallback(1);
                InvokeFinishedCallback(new ModuleResourcesData());
                return null;
            }

            //组装组件、器材和药品资源
            List<string> resCodes = new List<string>();
            List<string> drugCodes = new List<string>();

            foreach (var info in depResInfos)
            {
                // Only Drug entries go to the drug list; every other resource type shares
                // resCodes.
                if (info.resType == ResourceType.Drug)
                {
                    drugCodes.Add(info.resCode);
                }
                else
                {
                    resCodes.Add(info.resCode);
                }
            }

            //创建资源依赖请求
            return new ModuleResRequestTask(context, priorityLevel, priority, timeOut, resCodes, drugCodes, InvokeProgressCallback, (resDatas) =>
            {
                ModuleResourcesData allRes = resDatas as ModuleResourcesData;

                if (allRes == null)
                {
                    InvokeErrorCallback(new ErrorInfo(ErrorCode.ResourceNotRequested, "The expected Resources info for Course not requested."));
                    return;
                }

                int resCount = 0;
                
                if (allRes.cmpDatas != null)
                {
                    resCount += allRes.cmpDatas.Count;
                }
				if (allRes.equipDatas != null)
                {
                    resCount += allRes.equipDatas.Count;
                }
                if (allRes.drugDatas != null)
                {
                    resCount += allRes.drugDatas.Count;
                }

                // The reply must hold at least as many items as dependencies were listed, counted
                // across components, equipment and drugs. For example, 3 dependencies answered
                // with 1 component and 1 equipment item gives 2 < 3 and fails. Only counts are
                // compared, not which codes came back.
                if (resCount < depResInfos.Count)
                {
                    InvokeErrorCallback(new ErrorInfo(ErrorCode.ResourceNotRequested, "The expected count of Resources info for Course not requested."));
                    return;
                }

                // resDatas is a ModuleResourcesData at this point, the type that
                // CourseAllResRequestTask's finish handler appends as a whole.
                InvokeFinishedCallback(resDatas);
            }, InvokeErrorCallback);
        }
    }
}
