using System;
using System.Collections.Generic;

namespace VLabResource
{
    /// <summary>
    /// 仪器组件代码注册
    /// </summary>
    internal class CompEquipRegistry
    {
        /// <summary>
        /// Lookups are linear scans, and duplicate codes are kept.
        /// </summary>
        private List<string> compCodes = new List<string>(); //组件信息列表
        private List<string> equipCodes = new List<string>(); //仪器信息列表

        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="newCompCfgPath"></param>
        /// <param name="newEquipCfgPath"></param>
        public CompEquipRegistry(string newCompCfgPath, string newEquipCfgPath)
        {
            // A missing or empty config file leaves the matching list empty rather than throwing.
            Refresh(newCompCfgPath, newEquipCfgPath);
        }

        /// <summary>
        /// 刷新注册信息
        /// </summary>
        /// <param name="newCompCfgPath"></param>
        /// <param name="newEquipCfgPath"></param>
        public void Refresh(string newCompCfgPath, string newEquipCfgPath)
        {
            // Each refresh starts from empty, so only the codes of the new files stay registered.
            compCodes.Clear();
            equipCodes.Clear();
            InitCfgInfos(newCompCfgPath, compCodes);
            InitCfgInfos(newEquipCfgPath, equipCodes);
        }

        /// <summary>
        /// 判断是否为组件
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        public bool InferIsComponent(string code)
        {
            if (compCodes.Contains(code))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// 判断是否为仪器
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        public bool InferIsEquipment(string code)
        {
            if (equipCodes.Contains(code))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// 初始化配置信息
        /// </summary>
        /// <param name="metaPath"></param>
        /// <param name="fillToInfos"></param>
        private void InitCfgInfos(string metaPath, List<string> fillToInfos)
        {
            string content = FileReader.ReadStringFromFile(metaPath);
            if (string.IsNullOrEmpty(content))
            {
                return;
            }

            // The file must have one code per line with CRLF endings. With bare LF the whole file
            // becomes a single code. Whitespace is not trimmed.
            string[] codes = content.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            if (codes == null || codes.Length == 0)
            {
                return;
            }

            foreach (var code in codes)
            {
                fillToInfos.Add(code);
            }
        }
    }
}
