// Stand-in of the Atlas logging: categories per module with a level, stored log handler data in the
// directory, log managers that reload it, and logs that write to stderr what their level lets through.
// See README.md.
using System;
using System.Collections.Generic;
using System.Linq;
using CALBEREL.Atlas.Directory;
using CALBEREL.Atlas.Resource;

namespace CALBEREL.Atlas.Log
{
    public enum ATLogEventType
    {
        Error,
        Warning,
        Information,
        Audit
    }

    public enum ATLogLevel
    {
        Off = 0,
        Error = 2,
        Warning = 4,
        Info = 6,
        Debug = 8,
        DebugHigh = 9
    }

    public interface IATLog
    {
        void ERROR(Exception a_exception);
    }

    public class ATLogHandlerInfo
    {
        public string Key { get; set; }
        public int LogLevel { get; set; }
        public string ClassName { get; set; }
    }

    public class ATLogCategoryInfo
    {
        internal ATLogHandlerInfo HandlerInfo { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        /// <summary>A copy of the category's handler settings; a change takes effect through ATLogManager.Reload.</summary>
        public ATLogHandlerInfo GetLogHandlerInfo()
        {
            return new ATLogHandlerInfo { Key = HandlerInfo.Key, LogLevel = HandlerInfo.LogLevel, ClassName = HandlerInfo.ClassName };
        }
    }

    public class ATLogModuleInfo
    {
        public string Id { get; set; }

        public ATLogCategoryInfo[] Categories { get; set; } = new ATLogCategoryInfo[0];
    }

    [ATDirectoryClass("calberelAtlasLogHandler")]
    public class ATLogHandlerData : ATDirectoryClass
    {
        [ATDirectoryClassMember("calberelAtlasLogHandler_calberelAtlasKey")]
        private string m_key;
        [ATDirectoryClassMember("calberelAtlasLogHandler_className")]
        private string m_className;
        [ATDirectoryClassMember("calberelAtlasLogHandler_logLevel")]
        private int m_logLevel;

        public string Key
        {
            get { return m_key; }
        }

        public int LogLevel
        {
            get { return m_logLevel; }
        }

        internal void Assign(ATLogHandlerInfo a_info)
        {
            m_key = a_info.Key;
            m_className = a_info.ClassName;
            m_logLevel = a_info.LogLevel;
        }

        /// <summary>The in-memory directory keeps typed values: nothing to convert before storing.</summary>
        public void PreUpdate()
        {
        }

        /// <summary>The in-memory directory keeps typed values: nothing to convert after reading.</summary>
        public void PostRetrieve()
        {
        }

        public void CopyData(ATLogHandlerData a_source)
        {
            m_key = a_source.m_key;
            m_className = a_source.m_className;
            m_logLevel = a_source.m_logLevel;
        }
    }

    public static class ATLogHelperClass
    {
        public static ATLogHandlerData GetHandlerData(ATLogHandlerInfo a_info)
        {
            var data = new ATLogHandlerData();
            data.Assign(a_info);
            return data;
        }
    }

    public static class ATLogServices
    {
        public static ATGuid LogHandlerParentGUID { get; } = new ATGuid("00000000-0000-0000-0000-000000000301");
    }

    /// <summary>
    /// Log manager of one module: its categories, reloaded from the stored handler data.
    /// </summary>
    public class ATLogManager
    {
        private static readonly Dictionary<string, ATLogManager> s_managers = new Dictionary<string, ATLogManager>();
        private readonly ATLogModuleInfo m_module;

        private ATLogManager(string a_moduleId)
        {
            m_module = new ATLogModuleInfo { Id = a_moduleId };
        }

        public static ATLogManager GetManager(string a_moduleId)
        {
            lock (s_managers)
            {
                if (!s_managers.TryGetValue(a_moduleId, out ATLogManager manager))
                {
                    manager = new ATLogManager(a_moduleId);
                    s_managers.Add(a_moduleId, manager);
                }
                return manager;
            }
        }

        internal void AddCategory(ATLogCategoryInfo a_category)
        {
            m_module.Categories = m_module.Categories.Concat(new[] { a_category }).ToArray();
        }

        public ATLogModuleInfo[] GetLogInformation()
        {
            return new[] { m_module };
        }

        public void Reload(string a_module, string a_category)
        {
            if (a_module != m_module.Id)
            {
                return;
            }
            foreach (ATLogCategoryInfo category in m_module.Categories.Where(c => c.Name == a_category))
            {
                foreach (ATDirectoryObject obj in ATDirectoryServices.GetChildObjects(ATLogServices.LogHandlerParentGUID, new[] { "calberelAtlasLogHandler_calberelAtlasKey" }, new[] { "calberelAtlasLogHandler" }, false))
                {
                    if ((string)obj.Properties["calberelAtlasLogHandler_calberelAtlasKey"].Values.ValueArray[0] == category.HandlerInfo.Key)
                    {
                        var data = new ATLogHandlerData();
                        data.Read(obj.ObjectGuid);
                        category.HandlerInfo.LogLevel = data.LogLevel;
                    }
                }
            }
        }

        public void Reload()
        {
            foreach (ATLogCategoryInfo category in m_module.Categories)
            {
                Reload(m_module.Id, category.Name);
            }
        }
    }

    /// <summary>
    /// Log of one category of a module; writes to stderr what the category's level lets through.
    /// </summary>
    public class ATLog : IATLog
    {
        private readonly ATLogCategoryInfo m_category;

        public ATLog(string a_moduleId, string a_category, ATLogLevel a_level)
        {
            m_category = new ATLogCategoryInfo
            {
                Name = a_category,
                Description = a_moduleId + " " + a_category,
                HandlerInfo = new ATLogHandlerInfo { Key = a_moduleId + "/" + a_category, LogLevel = (int)a_level, ClassName = typeof(ATLog).FullName }
            };
            ATLogManager.GetManager(a_moduleId).AddCategory(m_category);
        }

        private void Write(ATLogLevel a_level, string a_source, string a_text)
        {
            if (m_category.HandlerInfo.LogLevel >= (int)a_level)
            {
                Console.Error.WriteLine("[{0}] {1} {2}: {3}", m_category.HandlerInfo.Key, a_level, a_source, a_text);
            }
        }

        public void LOG_ERROR(string a_source, Exception a_exception)
        {
            Write(ATLogLevel.Error, a_source, a_exception.ToString());
        }

        public void LOG_ERROR(string a_source, string a_text)
        {
            Write(ATLogLevel.Error, a_source, a_text);
        }

        public void LOG_ERROR(string a_source, ATFormatString a_text)
        {
            Write(ATLogLevel.Error, a_source, a_text.ToString());
        }

        public void LOG_ERROR(ATLogEventType a_type, string a_source, string a_text)
        {
            Write(ATLogLevel.Error, a_source, a_text);
        }

        public void LOG_DEBUGHIGH(string a_source, string a_format, params object[] a_args)
        {
            Write(ATLogLevel.DebugHigh, a_source, string.Format(a_format, a_args));
        }

        public void LOG_DEBUGHIGH(string a_source, ATFormatString a_text)
        {
            Write(ATLogLevel.DebugHigh, a_source, a_text.ToString());
        }

        public void LOG_DEBUG(string a_source, string a_text)
        {
            Write(ATLogLevel.Debug, a_source, a_text);
        }

        public void LOG_DEBUG(string a_source, Exception a_exception)
        {
            Write(ATLogLevel.Debug, a_source, a_exception.ToString());
        }

        public void LOG_INFO(ATLogEventType a_type, string a_source, string a_format, params object[] a_args)
        {
            Write(ATLogLevel.Info, a_source, string.Format(a_format, a_args));
        }

        public void TRACE(string a_format, params object[] a_args)
        {
            Write(ATLogLevel.DebugHigh, "TRACE", string.Format(a_format, a_args));
        }

        public void ERROR(Exception a_exception)
        {
            Write(ATLogLevel.Error, "ERROR", a_exception.ToString());
        }

        public void WARNING(Exception a_exception)
        {
            Write(ATLogLevel.Warning, "WARNING", a_exception.ToString());
        }
    }

    /// <summary>
    /// The host's own common log.
    /// </summary>
    public static class Common
    {
        private static readonly ATLog s_log = new ATLog("Atlas", "Common", ATLogLevel.Error);

        public static void LOG_ERROR(string a_source, Exception a_exception)
        {
            s_log.LOG_ERROR(a_source, a_exception);
        }
    }
}
