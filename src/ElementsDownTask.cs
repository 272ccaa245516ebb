/*
 * Takes the response of an equipment request for a list of codes and downloads each returned
 * element together with its dependencies. The response is first checked against the requested
 * codes. Then one ElementDepDownTask is created per element and all of them are started through
 * the base class. Each sub-task's EquipmentInfo is collected into the list that is reported as the
 * result.
 */
using System.Collections.Generic;
using VLabInterface;
using VLabPlatform;

namespace VLabResource
{
    class ElementsDownTask : ModuleRequestDownTask
    {

        protected override object ResultData { get { return infos; } }

        protected ICollection<string> requestCodes;
        protected List<EquipmentInfo> infos = new List<EquipmentInfo>();

        public ElementsDownTask(IVLabResContext context, ITask requestTask, ICollection<string> requestCodes, int timeOut, string storeDir,
                                                  System.Action<float> progressCallback = null,
                                                  System.Action<object> finishedCallback = null,
                                                  System.Action<ErrorInfo> errorCallback = null)
            : base(context, requestTask, timeOut, storeDir, progressCallback, finishedCallback, errorCallback)
        {
            this.requestCodes = requestCodes;
        }

        protected override void RequestTask_OnFinishedCallback(object response)
        {
            List<ModuleEquipmentData> decodedDatas = response as List<ModuleEquipmentData>;
            // An empty response counts as success only when no codes were requested; in that case
            // the result is the empty info list.
            if (decodedDatas == null || decodedDatas.Count == 0)
            {
                // 请求的时候传递了ID列表，即课程的元仪器列表为空
                if (requestCodes == null || requestCodes.Count == 0)
                {
                    InvokeProgressCallback(1);
                    InvokeFinishedCallback(ResultData);
                    return;
                }

                // 请求未果，即课程的元仪器的请求结果为空
                string errDesc = GetNoRequestedDesc("Elements", requestCodes);
                InvokeErrorCallback(new ErrorInfo(ErrorCode.ServerResponseError, errDesc));
                return;
            }


            // For a short response the returned codes are removed from requestCodes, so the error
            // text lists only the missing ones. This mutates the collection that was handed to the
            // constructor.
            if (requestCodes != null && decodedDatas.Count < requestCodes.Count)
            {
                if (decodedDatas != null)
                {
                    foreach (ModuleEquipmentData ele in decodedDatas)
                    {
                        requestCodes.Remove(ele.Code);
                    }
                }
                string errDesc = GetNoRequestedDesc("Elements", requestCodes);
                InvokeErrorCallback(new ErrorInfo(ErrorCode.ServerResponseError, errDesc));
                return;
            }


            List<ITask> subdownTasks = new List<ITask>();
            foreach (ModuleEquipmentData data in decodedDatas)
            {
                subdownTasks.Add(new ElementDepDownTask(context, data, timeOut, storeDir));
            }

            AddTasks(subdownTasks);
            StartAllSubTasks();
        }

        protected override void SubTask_OnFinishedCallback(object data)
        {
            // A result that is not an EquipmentInfo is not collected, but it still reaches the
            // base handling so the sub-task is accounted for.
            if (data is EquipmentInfo)
            {
                infos.Add(data as EquipmentInfo);
            }

            base.SubTask_OnFinishedCallback(data);
        }
    }
}
