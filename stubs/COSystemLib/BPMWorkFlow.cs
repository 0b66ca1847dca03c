// 替代（replacement）：厂商框架 COSystemLib.BPMWorkFlow 中的 BPMDBSetting：
// 工作流（BPM）数据库名，取自应用程序配置文件（ASP.NET 下为 web.config）appSettings 的 BPMDBName。
using System;
using System.Configuration;

namespace COSystemLib.BPMWorkFlow
{
    public class BPMDBSetting
    {
        /// <summary>
        /// 工作流数据库名
        /// </summary>
        public static string DBName
        {
            get
            {
                ExeConfigurationFileMap map = new ExeConfigurationFileMap();
                map.ExeConfigFilename = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
                KeyValueConfigurationElement setting = ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None).AppSettings.Settings["BPMDBName"];
                return setting == null ? string.Empty : setting.Value;
            }
        }
    }
}
