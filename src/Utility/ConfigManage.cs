/*
 * Loads log and language settings from a config.xml whose folder comes from the registry, and
 * exposes them through static read-only properties. The static constructor calls Load before any
 * member is first used, so a missing registry key, file or element fails at that point, wrapped in
 * a TypeInitializationException. ReLoad builds fresh settings objects, so references obtained
 * earlier keep the old values.
 */
using Microsoft.Win32;
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace CybeTia.Utility
{
    public class ConfigManage
    {
        private static ServerConfig _LogServerConfig;
        private static LanguageConfig _LanguageConfig;




        /// <summary>
        /// Reads HKLM\SOFTWARE\CybeTia\LogPath. The keys are opened writable, so the process needs
        /// write rights there. A missing LogPath value throws NullReferenceException.
        /// </summary>
        public static string GetConfigPath()
        {
            var local = Registry.LocalMachine.OpenSubKey("SOFTWARE", true);
            // The subkey name is matched case-insensitively; without it the method throws rather
            // than returning null.
            if (local.GetSubKeyNames().Contains("CybeTia", StringComparer.OrdinalIgnoreCase))
            {
                return local.OpenSubKey("CybeTia", true).GetValue("LogPath").ToString();
            }
            else
            {
                throw new Exception("尚未设置配置文件路径");
            }
        }

        static ConfigManage()
        {
            Load();
        }
        public static ServerConfig LogServerConfig
        {
            get
            {
                return _LogServerConfig;
            }
        }
        public static LanguageConfig LanguageConfig
        {
            get
            {
                return _LanguageConfig;
            }
        }

        private static void Load()
        {
            // The folder and file name are joined with no separator, so LogPath must end with one:
            // D:\Conf\ gives D:\Conf\config.xml.
            XElement xe = XElement.Load(string.Format("{0}config.xml", GetConfigPath()));
            _LogServerConfig = new ServerConfig();
            var log = xe.Element("Log");
            _LogServerConfig.ConnectionString = log.Element("ConnectionString").Value;
            // A blank Log DbProviderType leaves the provider null; any missing element throws
            // NullReferenceException.
            if (string.IsNullOrWhiteSpace(log.Element("DbProviderType").Value))
            {
                _LogServerConfig.DbProviderType = null;
            }
            else
            {
                _LogServerConfig.DbProviderType = log.Element("DbProviderType").Value.ToEnum<FluentData.DbProviderTypes>();
            }
            _LogServerConfig.Path = log.Element("Path").Value;
            _LogServerConfig.QueueIp = log.Element("QueueIp").Value;
            _LogServerConfig.QueueName = log.Element("QueueName").Value;
            _LogServerConfig.StorageType = log.Element("StorageType").Value.ToEnum<StorageTypes>();


            _LanguageConfig = new LanguageConfig();
            var language = xe.Element("Language");
            _LanguageConfig.ConnectionString = language.Element("ConnectionString").Value;
            // Language DbProviderType has no blank check, so an empty value makes the enum parse
            // throw.
            _LanguageConfig.DbProviderType = language.Element("DbProviderType").Value.ToEnum<FluentData.DbProviderTypes>();
        }

        public static void ReLoad()
        {
            Load();
        }
    }
}
