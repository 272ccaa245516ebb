/*
 * Gathers everything a course needs into one ModuleResourcesData by running four kinds of request
 * as subtasks of a CompositeTask: all CORE components, all module configs, the resources listed as
 * engine dependencies, and the course's own dependency resources found from its path. Each
 * successful subtask result passes through SubTask_OnFinishedCallback, which sorts it by runtime
 * type into the shared resultData. ResultData exposes that same object.
 */
using System;
using System.Collections.Generic;
using VLabPlatform;
using VLabInterface;

namespace VLabResource
{
    internal class CourseAllResRequestTask : CompositeTask
    {
        protected override object ResultData
        {
            get
            {
                return resultData;
            }
        }

        /// <summary>
        /// Created once per task and filled in place by each successful subtask, so its contents
        /// grow in whatever order the subtasks finish.
        /// </summary>
        protected ModuleResourcesData resultData = new ModuleResourcesData();

        public CourseAllResRequestTask(IVLabResContext context, string coursePath, int timeOut, Action<object> finishedCallback = null, Action<ErrorInfo> errorCallback = null)
            : base(context, null, finishedCallback, errorCallback)
        {
            //加入模块核心组件请求
            string compType = "CORE";
            var compTask = ModuleComponentRequestTask.RequestAllComponents(context, priorityLevel, priority, timeOut, compType);            
            AddTask(compTask);

            //加入模块动态配置请求
            var cfgTask = ModuleConfigRequestTask.RequestAllConfigs(context, priorityLevel, priority, timeOut);                        
            AddTask(cfgTask);

            //加入模块常规资源请求
            var deps = context.EngineRegistry.Dependencies;
            // The dependency request is added only when the registry lists at least one
            // dependency; with none, the composite has three subtasks instead of four.
            if (deps != null && deps.Count > 0)
            {
                List<string> dependencies = new List<string>();
                foreach (var dep in deps)
                {
                    // Codes are copied in registry order, duplicates included.
                    dependencies.Add(dep.Code);
                }

                var resTask = ModuleResourceRequestTask.RequestResourcesByCodes(context, priorityLevel, priority, timeOut, dependencies);
                AddTask(resTask);
            }

            //加入模块动态资源请求
            var dynamicTask = new CourseResourcesRequestTask(context, coursePath, timeOut);
            AddTask(dynamicTask);
        }

        /// <summary>
        /// 解析子任务成功结果
        /// </summary>
        protected override void SubTask_OnFinishedCallback(object data)
        {
            // Results are matched by runtime type; data of any other type adds nothing to
            // resultData but still reaches the base callback.
            if (data is ICollection<ModuleComponentData>)
            {
                resultData.AppendDatas(data as ICollection<ModuleComponentData>);
            }
            else if (data is ICollection<ModuleConfigData>)
            {
                resultData.AppendDatas(data as ICollection<ModuleConfigData>);
            }
            else if (data is ICollection<ModuleResourceData>)
            {
                resultData.AppendDatas(data as ICollection<ModuleResourceData>);
            }
            else if (data is ModuleResourcesData)
            {
                resultData.AppendDatas(data as ModuleResourcesData);
            }            

            //调用基类的成功回调
            base.SubTask_OnFinishedCallback(data);
        }
    }
}
