/*
 * Computes the paths of four configuration files inside one directory, falling back to a Config
 * folder under the application base directory when none is given. The constructor and Refresh both
 * recompute all four paths, and subclasses can override ResolveCfgFiles to change the layout.
 */
#region

using System;

#endregion

namespace VLabResource
{
    internal class ResCfgSettings
    {
        public ResCfgSettings(string cfgDir)
        {
            Refresh(cfgDir);
        }

        public string ServiceCfgPath { get; protected set; }
        public string EngineMetaPath { get; protected set; }
        public string NewCompCfgPath { get; protected set; }
        public string NewEquipCfgPath { get; protected set; }

        public void Refresh(string cfgDir)
        {
            ResolveCfgFiles(cfgDir);
        }

        protected virtual void ResolveCfgFiles(string configDir)
        {
            if (string.IsNullOrEmpty(configDir))
            {
                configDir = string.Format("{0}/Config/", AppDomain.CurrentDomain.BaseDirectory);
            }

            // Only paths are built here; nothing checks that the files exist.
            ServiceCfgPath = string.Format("{0}/ModuleServices.json", configDir);
            EngineMetaPath = string.Format("{0}/EngineMeta.json", configDir);
            NewCompCfgPath = string.Format("{0}/NewComponentRecord.txt", configDir);
            NewEquipCfgPath = string.Format("{0}/NewEquipmentRecord.txt", configDir);
        }
    }
}
