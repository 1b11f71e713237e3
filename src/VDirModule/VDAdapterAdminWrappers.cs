/*
 * Two wrappers, each holding one adapter admin interface obtained from VDConfig.Instance and
 * forwarding its members to it unchanged. Init must run first: it looks the object up by directory
 * guid and adapter guid, and until then the field is null, so the forwarding members throw
 * NullReferenceException. VDAdapterAdminConfigWrapper exposes the editable adapter configuration,
 * and VDAdapterAdminWrapper the read-only runtime view. Init casts VDConfig.Instance with as, so
 * an instance of another type also ends in a NullReferenceException there.
 */
using System;

using CALBEREL.Atlas.Loader;

using CALBEREL.Atlas.VDir.Adapter;
using CALBEREL.Atlas.VDir.Security;

namespace CALBEREL.Atlas.VDir
{
    /// <summary>
    /// Dient als Container einer remotebaren Reference auf ein IVDAdapterAdminConfig-Objekt.
    /// </summary>
    public class VDAdapterAdminConfigWrapper : IVDAdapterAdminConfig
    {
        #region PRIVATE

        private IVDAdapterAdminConfig m_adapterAdminConfig;

        #endregion


        #region PUBLIC

        #region METHODS

        /// <summary>
        /// The callback passed to GetAdapterAdminConfig initializes a non-null config and returns
        /// true whether or not one was found. When it runs is up to GetAdapterAdminConfig.
        /// </summary>
        public void Init(ATGuid a_vdGuid, ATGuid a_adapterGuid)
        {
            m_adapterAdminConfig = (VDConfig.Instance as VDConfig).GetAdapterAdminConfig(
                a_vdGuid,
                a_adapterGuid,
                (adapterConfig) =>
                {
                    if (adapterConfig != null)
                    {
                        adapterConfig.Initialize();
                    }

                    return true;
                });
        }

        #endregion

        #region PROPERTIES

        /// <summary>
        /// Identity and state are read from the wrapped object on every access; the wrapper caches
        /// none of them.
        /// </summary>
        public ATGuid Guid
        {
            get { return m_adapterAdminConfig.Guid; }
        }

        public ATGuid VDirGuid
        {
            get { return m_adapterAdminConfig.VDirGuid; }
        }

        public VDAdapterConfigState State
        {
            get { return m_adapterAdminConfig.State; }
        }

        public string AdapterType
        {
            get { return m_adapterAdminConfig.AdapterType; }
        }

        /// <summary>
        /// Setters write straight through to the wrapped config; the wrapper keeps no copy of its
        /// own to compare against or restore.
        /// </summary>
        public string Name
        {
            get { return m_adapterAdminConfig.Name; }
            set { m_adapterAdminConfig.Name = value; }
        }

        public string DisplayName
        {
            get { return m_adapterAdminConfig.DisplayName; }
            set { m_adapterAdminConfig.DisplayName = value; }
        }

        public string Description
        {
            get { return m_adapterAdminConfig.Description; }
            set { m_adapterAdminConfig.Description = value; }
        }

        public VDAccessControlList Acl
        {
            get { return m_adapterAdminConfig.Acl; }
            set { m_adapterAdminConfig.Acl = value; }
        }

        public ATGuid DialParamGuid
        {
            get { return m_adapterAdminConfig.DialParamGuid; }
            set { m_adapterAdminConfig.DialParamGuid = value; }
        }

        public bool Autostart
        {
            get { return m_adapterAdminConfig.Autostart; }
            set { m_adapterAdminConfig.Autostart = value; }
        }

        public VDAdapterCache Cache
        {
            get { return m_adapterAdminConfig.Cache; }
            set { m_adapterAdminConfig.Cache = value; }
        }

        public string Classification
        {
            get { return m_adapterAdminConfig.Classification; }
            set { m_adapterAdminConfig.Classification = value; }
        }

        public int Priority
        {
            get { return m_adapterAdminConfig.Priority; }
            set { m_adapterAdminConfig.Priority = value; }
        }

        public bool UseFuzzySearch
        {
            get { return m_adapterAdminConfig.UseFuzzySearch; }
            set { m_adapterAdminConfig.UseFuzzySearch = value; }
        }

        public int GetConfigHashCode()
        {
            return m_adapterAdminConfig.GetConfigHashCode();
        }

        /// <summary>
        /// The null-conditional call makes Dispose before Init do nothing.
        /// </summary>
        public void Dispose()
        {
            m_adapterAdminConfig?.Dispose();
        }

        #endregion

        #endregion

        /// <summary>
        /// Forwarded like the other properties, although declared outside the regions.
        /// </summary>
        public string DbApplicaton
        {
            get { return m_adapterAdminConfig.DbApplicaton; }
            set { m_adapterAdminConfig.DbApplicaton = value; }
        }
    }

    /// <summary>
    /// Read-only counterpart of the config wrapper: apart from Init and ResetLastError it offers
    /// only getters and queries, and no property setters.
    /// </summary>
    public class VDAdapterAdminWrapper : IVDAdapterAdmin
    {
        #region PRIVATE

        private IVDAdapterAdmin m_adapterAdmin;

        #endregion

        #region PUBLIC
        #region METHODS

        /// <summary>
        /// Looks the admin object up by directory guid and adapter guid. Unlike the config wrapper,
        /// no initialization callback is passed.
        /// </summary>
        public void Init(ATGuid a_vdirGuid, ATGuid a_adapterGuid)
        {
            m_adapterAdmin = (VDConfig.Instance as VDConfig).GetAdapterAdmin(a_vdirGuid, a_adapterGuid);
        }

        #endregion

        #region PROPERTIES

        public ATGuid Guid
        {
            get { return m_adapterAdmin.Guid; }
        }

        public ATGuid VDirGuid
        {
            get { return m_adapterAdmin.VDirGuid; }
        }

        public String GetProxyType()
        {
            return m_adapterAdmin.GetProxyType();
        }

        public String GetAdapterType()
        {
            return m_adapterAdmin.GetAdapterType();
        }

        public VDAdapterState State
        {
            get { return m_adapterAdmin.State; }
        }

        public VDAdapterConfigErrorFlags ConfigErrorFlags
        {
            get { return m_adapterAdmin.ConfigErrorFlags; }
        }

        public String Name
        {
            get { return m_adapterAdmin.Name; }
        }

        public String DisplayName
        {
            get { return m_adapterAdmin.DisplayName; }
        }

        public String GetLastError()
        {
            return m_adapterAdmin.GetLastError();
        }

        public void ResetLastError()
        {
            m_adapterAdmin.ResetLastError();
        }

        /// <summary>
        /// Returns the wrapped object's config as it is, not wrapped in
        /// VDAdapterAdminConfigWrapper.
        /// </summary>
        public IVDAdapterAdminConfig GetAdapterConfig()
        {
            return m_adapterAdmin.GetAdapterConfig();
        }

        public String GetAdapterConfigXml()
        {
            return m_adapterAdmin.GetAdapterConfigXml();
        }

        public VDSearchStatistic GetSearchStatistic()
        {
            return m_adapterAdmin.GetSearchStatistic();
        }

        public VDIndexInfo GetIndexInfo()
        {
            return m_adapterAdmin.GetIndexInfo();
        }
        #endregion

        #endregion
    }
}
