/*
 * Given a course's lab meta file, reads the dependency resource codes listed in it and builds a
 * task that requests equipment data for those codes. The reply is checked against the number of
 * codes asked for before it is passed on as the finished result. An empty or unreadable dependency
 * list finishes at once with progress 1 and an empty list, and no task is returned.
 */
using System;
using System.Collections.Generic;
using VLabPlatform;
using VLabInterface;

namespace VLabResource
{
    class CourseElementsRequestTask : CourseDepResRequestTask
    {
        public CourseElementsRequestTask(IVLabResContext context, string coursePath, int timeOut,
                        Action<object> finishedCallback = null,
                        Action<ErrorInfo> errorCallback = null)
                        : base(context, coursePath, timeOut, finishedCallback, errorCallback) { }

        protected override ITask CreateDepResRequestTask(string labMetaFile)
        {
            List<string> eleCodes = new List<string>();
            List<DepResourceInfo> dependencyInfos = RaldeDorFileHelper.GetDepResFromLabMetaFile(labMetaFile);
            // Returning null here comes after the finished callback has already fired, so no
            // request is made for a course without dependencies.
            if (dependencyInfos == null || dependencyInfos.Count == 0)
            {
                InvokeProgressCallback(1);
                InvokeFinishedCallback(new List<ModuleEquipmentData>());
                return null;
            }
            foreach (DepResourceInfo info in dependencyInfos)
                eleCodes.Add(info.resCode);

            return ModuleEquipmentRequestTask.RequestEquipmentsByCodes(context, priorityLevel, priority, timeOut, eleCodes,
                        delegate(object eleDatas)
                        {
                            List<ModuleEquipmentData> eleList = eleDatas as List<ModuleEquipmentData>;
                            if(eleList == null)
                            {
                                InvokeErrorCallback(new VLabInterface.ErrorInfo(ErrorCode.ServerResponseError, "The expected equipment info for course not requested."));
                                return;
                            }
                            // A reply shorter than the code list is an error: three dependency
                            // codes answered with two entries fail here, while three or more
                            // entries pass.
                            if (eleList.Count < eleCodes.Count)
                            {
                                InvokeErrorCallback(new VLabInterface.ErrorInfo(ErrorCode.ServerResponseError, "The expected count of equipment info for course not requested."));
                                return;
                            }
                            InvokeFinishedCallback(eleDatas);
                        },
                        InvokeErrorCallback);
        }
    }
}
