/*
 * Endpoint counterparts of the adapter wrappers. Each class holds one endpoint admin interface
 * fetched from VDConfig.Instance in Init and forwards its members to it.
 * VDEndpointAdminConfigWrapper carries the editable endpoint settings, and VDEndpointAdminWrapper
 * the read-only view of state, errors and statistics. Init has to be called before any other
 * member because the wrapped field starts out null.
 */
using System;
using CALBEREL.Atlas.VDir.Endpoint;

namespace CALBEREL.Atlas.VDir
{
    /// <summary>
    /// Dient als Container einer remotebaren Reference auf ein IVDEndpointAdminConfig-Objekt.
    /// </summary>
    public class VDEndpointAdminConfigWrapper : IVDEndpointAdminConfig
    {
        #region PRIVATE

        private IVDEndpointAdminConfig m_endpointAdminConfig;

        #endregion

        #region PUBLIC

        #region METHODS

        /// <summary>
        /// Unlike the adapter config wrapper, no initialization callback is passed to the lookup.
        /// </summary>
        public void Init(ATGuid a_vdGuid, ATGuid a_endpointGuid)
        {
            m_endpointAdminConfig = (VDConfig.Instance as VDConfig).GetEndpointAdminConfig(a_vdGuid, a_endpointGuid);
        }

        #endregion

        #region PROPERTIES

        public ATGuid Guid
        {
            get { return m_endpointAdminConfig.Guid; }
        }

        public ATGuid VDirGuid
        {
            get { return m_endpointAdminConfig.VDirGuid; }
        }

        public VDEndpointConfigState State
        {
            get { return m_endpointAdminConfig.State; }
        }

        public string EndpointType
        {
            get { return m_endpointAdminConfig.EndpointType; }
        }

        /// <summary>
        /// Setters forward directly; the wrapper stores nothing of its own.
        /// </summary>
        public String Name
        {
            get { return m_endpointAdminConfig.Name; }
            set { m_endpointAdminConfig.Name = value; }
        }

        public String Description
        {
            get { return m_endpointAdminConfig.Description; }
            set { m_endpointAdminConfig.Description = value; }
        }

        public ATGuid DialParamGuid
        {
            get { return m_endpointAdminConfig.DialParamGuid; }
            set { m_endpointAdminConfig.DialParamGuid = value; }
        }

        public VDPhoneNumberFormat PhoneNumberFormat
        {
            get { return m_endpointAdminConfig.PhoneNumberFormat; }
            set { m_endpointAdminConfig.PhoneNumberFormat = value; }
        }

        public bool Autostart
        {
            get { return m_endpointAdminConfig.Autostart; }
            set { m_endpointAdminConfig.Autostart = value; }
        }

        public int SizeLimit
        {
            get { return m_endpointAdminConfig.SizeLimit; }
            set { m_endpointAdminConfig.SizeLimit = value; }
        }

        public int GetConfigHashCode()
        {
            return m_endpointAdminConfig.GetConfigHashCode();
        }

        /// <summary>
        /// There is no null check here, so calling Dispose before Init throws
        /// NullReferenceException.
        /// </summary>
        public void Dispose()
        {
            m_endpointAdminConfig.Dispose();
        }

        #endregion

        #endregion
    }

    /// <summary>
    /// Read-only endpoint view: it has no property setters, and ResetLastError is its only mutating
    /// call.
    /// </summary>
    public class VDEndpointAdminWrapper : IVDEndpointAdmin
    {
        #region PRIVATE

        private IVDEndpointAdmin m_endpointAdmin;

        #endregion

        #region PUBLIC

        #region METHODS

        /// <summary>
        /// If VDConfig.Instance is not a VDConfig, the as cast yields null and this line throws.
        /// </summary>
        public void Init(ATGuid a_vdGuid, ATGuid a_endpointGuid)
        {
            m_endpointAdmin = (VDConfig.Instance as VDConfig).GetEndpointAdmin(a_vdGuid, a_endpointGuid);
        }

        #endregion

        #region PROPERTIES

        public ATGuid Guid
        {
            get { return m_endpointAdmin.Guid; }
        }

        public ATGuid VDirGuid
        {
            get { return m_endpointAdmin.VDirGuid; }
        }

        public String GetProxyType()
        {
            return m_endpointAdmin.GetProxyType();
        }

        public String GetEndpointType()
        {
            return m_endpointAdmin.GetEndpointType();
        }

        public VDEndpointState State
        {
            get { return m_endpointAdmin.State; }
        }

        public VDEndpointConfigErrorFlags ConfigErrorFlags
        {
            get { return m_endpointAdmin.ConfigErrorFlags; }
        }

        public String Name
        {
            get { return m_endpointAdmin.Name; }
        }

        public String GetLastError()
        {
            return m_endpointAdmin.GetLastError();
        }

        public void ResetLastError()
        {
            m_endpointAdmin.ResetLastError();
        }

        /// <summary>
        /// The config is returned unwrapped, exactly as the endpoint admin supplies it.
        /// </summary>
        public IVDEndpointAdminConfig GetEndpointConfig()
        {
            return m_endpointAdmin.GetEndpointConfig();
        }

        public String GetEndpointConfigXml()
        {
            return m_endpointAdmin.GetEndpointConfigXml();
        }

        public VDSearchStatistic GetSearchStatistic()
        {
            return m_endpointAdmin.GetSearchStatistic();
        }
        #endregion

        #endregion
    }
}
