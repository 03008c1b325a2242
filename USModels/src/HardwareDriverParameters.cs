/*
 * Base-parameter class whose only added behavior is setting three inherited counters.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace USModels
{
    /// <summary>
    /// 使用建议：基础参数下较常用参数
    /// 超音波驱动参数基本结构，由用户类派生出来，扩充。
    /// </summary>
    [Description("基础参数-重载"), Serializable]
    public class HardwareDriverParameters : BasdeParams
    {
        /// <summary>
        /// Starts with no active or inactive entries and one hardware reset.
        /// </summary>
        public HardwareDriverParameters()
        {
            ActiveUsedCount = 0;
            InActiveUsedCount = 0;
            ResetHardwareUsedCount = 1;
        }
    }
}
