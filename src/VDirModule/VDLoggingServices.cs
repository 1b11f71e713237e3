/*
 * Reads and changes the log levels of the "VDir" log module's categories. The module is found
 * through the loader's ATLogManager. A write turns each category's handler info into handler data
 * and swaps in the stored directory record when one exists. It then inserts or modifies that
 * record and asks every loaded module's log manager to reload the category. Any failure is logged
 * and rethrown as VDGeneralException. The only instance is the static Instance.
 */
using System;
using System.Collections;

namespace CALBEREL.Atlas.VDir
{
    ///<summary>
    ///Manages the logging of the virtual directory.
    ///</summary>
    public class VDLoggingServices: IVDLoggingServices
    {
        /// <summary>
        /// Private, so callers use the shared Instance.
        /// </summary>
        private VDLoggingServices()
        {

        }

        ///<summary>
        ///Reads the logging categories of the virtual directory.
        ///</summary>
        ///<returns> A hashtable of VDLogCategoryInfo objects keyed by the log handler key. Can be empty.</returns>
        public Hashtable GetLoggingCategories()
        {
            // Keyed by handler key. Hashtable.Add throws on a duplicate key, and the catch below
            // would wrap that.
            Hashtable ret = new Hashtable();
            try
            {
                foreach (CALBEREL.Atlas.Log.ATLogCategoryInfo category in VDirLogModuleInfo.Categories)
                {
                    CALBEREL.Atlas.Log.ATLogHandlerInfo handlerInfo = category.GetLogHandlerInfo();
                    ret.Add(handlerInfo.Key, new VDLogCategoryInfo() { Description = category.Description, Key = handlerInfo.Key, Name = category.Name, LogLevel = (CALBEREL.Atlas.Log.ATLogLevel)handlerInfo.LogLevel });
                }
            }
            catch (Exception e)
            {
                Atlas.Log.Common.LOG_ERROR(GetType().ToString() + ".GetLoggingCategories", e);
                throw new VDGeneralException(e);
            }
            return ret;
        }

        ///<summary>
        ///Modifies the logging categories of the virtual directory.
        ///</summary>
        ///<param name="a_loggingCategories"> A hashtable of VDLogCategoryInfo objects keyed by the log handler key, containing the logging settings for the virtual directory.</param>
        public void SetLoggingCategories(Hashtable a_loggingCategories)
        {
            // Only categories whose key appears in the table and whose level differs from the
            // current one are written. A null table, or a value that is not a VDLogCategoryInfo,
            // ends in the wrapped exception.
            try
            {
                foreach (CALBEREL.Atlas.Log.ATLogCategoryInfo category in VDirLogModuleInfo.Categories)
                {
                    CALBEREL.Atlas.Log.ATLogHandlerInfo handlerInfo = category.GetLogHandlerInfo();
                    // trim qualifier from classname
                    if (handlerInfo.ClassName.LastIndexOf(".") > 0)
                    {
                        handlerInfo.ClassName = handlerInfo.ClassName.Substring(handlerInfo.ClassName.LastIndexOf(".") + 1);
                    }
                    if (a_loggingCategories.ContainsKey(handlerInfo.Key))
                    {
                        CALBEREL.Atlas.Log.ATLogLevel newLogLevel = ((VDLogCategoryInfo)a_loggingCategories[handlerInfo.Key]).LogLevel;
                        CALBEREL.Atlas.Log.ATLogLevel oldLogLevel = (CALBEREL.Atlas.Log.ATLogLevel)handlerInfo.LogLevel;
                        if (newLogLevel != oldLogLevel)
                        {
                            handlerInfo.LogLevel = (int)newLogLevel;
                            // update log handler
                            CALBEREL.Atlas.Log.ATLogHandlerData handlerData = Atlas.Log.ATLogHelperClass.GetHandlerData(handlerInfo);
                            // Swaps in the stored record for this key if one exists, before
                            // PreUpdate runs and the insert-or-modify choice is made.
                            handlerData = ReadHandlerData(handlerData);
                            handlerData.PreUpdate();
                            // A handler with no RDN is inserted under the handler parent. The
                            // key's slashes become dots, so "VDir/Search" gives "cn=VDir.Search".
                            if (handlerData.RDN == null)
                            {
                                //insert
                                handlerData.Insert("cn=" + handlerInfo.Key.Replace("/", "."), Atlas.Log.ATLogServices.LogHandlerParentGUID);
                            }
                            else
                            {
                                //modify
                                handlerData.Modify(false);
                            }
                            // update log category
                            string[] keys = handlerData.Key.Split('/');
                            // Only a two-part key, such as "VDir/Search", triggers Reload("VDir",
                            // "Search"). Other key shapes are stored but not reloaded.
                            if (keys.Length == 2)
                            {
                                Reload(keys[0], keys[1]);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Atlas.Log.Common.LOG_ERROR(GetType().ToString() + ".SetLoggingCategories", e);
                throw new VDGeneralException(e);
            }

        }

        ///<summary>
        ///Reads whether logging is currently enabled for the virtual directory.
        ///</summary>
        ///<returns> True if logging is enabled for at least one category, false otherwise.</returns>
        public bool IsLoggingEnabled()
        {
            try
            {
                foreach (CALBEREL.Atlas.Log.ATLogCategoryInfo category in VDirLogModuleInfo.Categories)
                {
                    // A level of 8 or more counts as enabled. EnableLogging writes 9 or 0, so
                    // after it runs this reflects the chosen setting. With no categories this
                    // returns false.
                    if (category.GetLogHandlerInfo().LogLevel >= 8)
                    {
                        return true;
                    }
                }
                return false;
            }
            catch (Exception e)
            {
                Atlas.Log.Common.LOG_ERROR(GetType().ToString() + ".IsLoggingEnabled", e);
                throw new VDGeneralException(e);
            }
        }

        ///<summary>
        ///Enables or disables logging of the virtual directory.
        ///</summary>
        ///<param name="a_enable"> True if logging should be enabled, false otherwise.</param>
        public void EnableLogging(bool a_enable)
        {
            // Unlike SetLoggingCategories, this writes every category, whether or not its level
            // changes.
            try
            {
                foreach (CALBEREL.Atlas.Log.ATLogCategoryInfo category in VDirLogModuleInfo.Categories)
                {
                    CALBEREL.Atlas.Log.ATLogHandlerInfo handlerInfo = category.GetLogHandlerInfo();
                    // trim qualifier from classname
                    if (handlerInfo.ClassName.LastIndexOf(".") > 0)
                    {
                        handlerInfo.ClassName = handlerInfo.ClassName.Substring(handlerInfo.ClassName.LastIndexOf(".") + 1);
                    }
                    handlerInfo.LogLevel = (a_enable ? 9 : 0);
                    // update log handler
                    CALBEREL.Atlas.Log.ATLogHandlerData handlerData = Atlas.Log.ATLogHelperClass.GetHandlerData(handlerInfo);
                    handlerData = ReadHandlerData(handlerData);
                    handlerData.PreUpdate();
                    if (handlerData.RDN == null)
                    {
                        //insert
                        handlerData.Insert("cn=" + handlerInfo.Key.Replace("/", "."), Atlas.Log.ATLogServices.LogHandlerParentGUID);
                    }
                    else
                    {
                        //modify
                        handlerData.Modify(false);
                    }
                    // update log category
                    string[] keys = handlerData.Key.Split('/');
                    if (keys.Length == 2)
                    {
                        Reload(keys[0], keys[1]);
                    }
                }
            }
            catch (Exception e)
            {
                Atlas.Log.Common.LOG_ERROR(GetType().ToString() + ".EnableLogging", e);
                throw new VDGeneralException(e);
            }
        }

        /// <summary>
        /// Holds the last module info that was found. The property below refreshes it on each read.
        /// </summary>
        private CALBEREL.Atlas.Log.ATLogModuleInfo m_vdirLogModuleInfo = null;

        /// <summary>
        /// Asks the loader for the VDir ATLogManager on every read and stores the module whose Id
        /// is "VDir". If none is found, it returns the earlier value, which is null if none was
        /// ever found. The callers' Categories access then throws inside their catch.
        /// </summary>
        private CALBEREL.Atlas.Log.ATLogModuleInfo VDirLogModuleInfo
        {
            get
            {
                CALBEREL.Atlas.Log.ATLogManager logManager = (CALBEREL.Atlas.Loader.ATLoaderServices.GetObject("VDir", "ATLogManager")) as CALBEREL.Atlas.Log.ATLogManager;
                if (logManager != null)
                {
                    CALBEREL.Atlas.Log.ATLogModuleInfo[] modules = logManager.GetLogInformation();
                    foreach (CALBEREL.Atlas.Log.ATLogModuleInfo module in modules)
                    {
                        if (module.Id == "VDir")
                        {
                            m_vdirLogModuleInfo = module;
                            break;
                        }
                    }
                }
                return m_vdirLogModuleInfo;
            }
        }

        /// <summary>
        /// Reads only the key property of each handler object under the handler parent. When a
        /// stored key equals the given key, the full record is read, PostRetrieve is run, and
        /// CopyData is called on it with the argument. That record is then returned instead of the
        /// argument. With no match, the argument is returned as given. If several records match,
        /// the last one wins.
        /// </summary>
        private Atlas.Log.ATLogHandlerData ReadHandlerData(Atlas.Log.ATLogHandlerData a_handlerData)
        {
            string[] propNames = new string[] { "calberelAtlasLogHandler_calberelAtlasKey" };
            string[] classNames = new string[] { "calberelAtlasLogHandler" };
            Atlas.Directory.ATDirectoryObjectDictionary handlerConfigs = Atlas.Directory.ATDirectoryServices.GetChildObjects(
                Atlas.Log.ATLogServices.LogHandlerParentGUID, propNames, classNames, false);
            if (handlerConfigs != null)
            {
                foreach (Atlas.Directory.ATDirectoryObject handlerConfig in handlerConfigs)
                {
                    if ((string)handlerConfig.Properties["calberelAtlasLogHandler_calberelAtlasKey"].Values.ValueArray[0] == a_handlerData.Key)
                    {
                        Atlas.Log.ATLogHandlerData config = new Atlas.Log.ATLogHandlerData();
                        config.Read(handlerConfig.ObjectGuid);
                        config.PostRetrieve();
                        config.CopyData(a_handlerData);
                        a_handlerData = config;
                    }
                }
            }
            return a_handlerData;
        }

        /// <summary>
        /// Reloads every loaded module that exposes an ATLogManager. A non-empty module name
        /// reloads just that category, and an empty name reloads everything.
        /// </summary>
        private void Reload(string a_module, string a_category)
        {
            IDictionaryEnumerator modEnum = CALBEREL.Atlas.Loader.ATLoaderServices.GetModules().GetEnumerator();
            while (modEnum.MoveNext())
            {
                CALBEREL.Atlas.Log.ATLogManager logMgr = (CALBEREL.Atlas.Log.ATLogManager)CALBEREL.Atlas.Loader.ATLoaderServices.GetObject(((CALBEREL.Atlas.Loader.LDAtlasModuleInfo)modEnum.Value).Id, "ATLogManager");
                if (logMgr != null)
                {
                    if (a_module.Length > 0)
                    {
                        logMgr.Reload(a_module, a_category);
                    }
                    else
                    {
                        logMgr.Reload();
                    }
                }
            }
        }

        /// <exclude/>
        public static readonly IVDLoggingServices Instance = new VDLoggingServices();
    }
}
