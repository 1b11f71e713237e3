/*
 * Wraps engine adapters and their configurations behind admin interfaces by forwarding each member
 * to the wrapped engine object. VDAdapterProxyBase holds an adapter and, in GetAdapterConfig,
 * builds a configuration proxy through ProxyFactory, hands it both the configuration and the
 * adapter, and returns it. The configuration proxy casts its stored configuration on every access,
 * so AssignAdapterConfig or Initialize must run before any forwarding member is used. Mapping
 * calls reach the same configuration through MappingAdmin in the base class.
 */
using CALBEREL.Atlas.VDir.Security;

namespace CALBEREL.Atlas.VDir.Adapter
{
    /// <summary>
    /// Proxy of an adapter configuration of the engine; may also hold the adapter it configures.
    /// </summary>
    public abstract class VDAdapterConfigProxyBase : VDMappingConfigProxyBase, IVDAdapterAdminConfig
    {
        #region MEMBERS

        /// <summary>
        /// Set by AssignAdapterConfig or replaced by Initialize; every forwarding member goes
        /// through it.
        /// </summary>
        private IVDAdapterConfig m_adapterConfig;
        /// <summary>
        /// Optional; only Initialize reads it, to reload the configuration.
        /// </summary>
        private IVDAdapter m_adapter;
        /// <summary>
        /// Set only by Delete and Dispose and reported only by IsDisposed; the forwarding members
        /// do not check it.
        /// </summary>
        private bool m_disposed;

        #endregion

        #region METHODS

        public void AssignAdapterConfig(IVDAdapterConfig a_adapterConfig)
        {
            m_adapterConfig = a_adapterConfig;
        }

        public IVDAdapterConfig GetAdapterConfig()
        {
            return m_adapterConfig;
        }

        public void AssignAdapter(IVDAdapter a_adapter)
        {
            m_adapter = a_adapter;
        }

        public IVDAdapter GetAdapter()
        {
            return m_adapter;
        }

        /// <summary>
        /// Resets the configuration to the one of the adapter, if there is an adapter.
        /// </summary>
        public void Initialize()
        {
            if (m_adapter != null)
            {
                // Replaces any assigned configuration with a fresh one from the adapter, so values
                // set through this proxy before the call stay on the old configuration object and
                // are no longer seen here. An adapter that is not an IVDAdapterAdmin, or a result
                // that is not an IVDAdapterConfig, throws InvalidCastException.
                m_adapterConfig = (IVDAdapterConfig)((IVDAdapterAdmin)m_adapter).GetAdapterConfig();
            }
        }

        public void Delete()
        {
            // Neither Delete nor Dispose releases anything; both only mark the proxy, and the
            // adapter and configuration stay assigned.
            m_disposed = true;
        }

        public bool IsDisposed()
        {
            return m_disposed;
        }

        public void Dispose()
        {
            m_disposed = true;
        }

        private IVDAdapterAdminConfig Admin
        {
            // Cast on every access: with no configuration assigned each member throws
            // NullReferenceException, and a configuration that is not an IVDAdapterAdminConfig
            // throws InvalidCastException.
            get { return (IVDAdapterAdminConfig)m_adapterConfig; }
        }

        protected override IVDMappingAdminConfig MappingAdmin
        {
            // The same configuration object seen as a mapping admin, so the base class's mapping
            // calls and this class's members act on one configuration.
            get { return (IVDMappingAdminConfig)m_adapterConfig; }
        }

        #endregion

        #region IVDAdapterAdminConfig Members

        /// <summary>
        /// Identity, state and type are read-only here; the settable members below write straight
        /// into the wrapped configuration.
        /// </summary>
        public ATGuid Guid
        {
            get { return Admin.Guid; }
        }

        public ATGuid VDirGuid
        {
            get { return Admin.VDirGuid; }
        }

        public VDAdapterConfigState State
        {
            get { return Admin.State; }
        }

        public string AdapterType
        {
            get { return Admin.AdapterType; }
        }

        public string Name
        {
            get { return Admin.Name; }
            set { Admin.Name = value; }
        }

        public string DisplayName
        {
            get { return Admin.DisplayName; }
            set { Admin.DisplayName = value; }
        }

        public string Description
        {
            get { return Admin.Description; }
            set { Admin.Description = value; }
        }

        public VDAccessControlList Acl
        {
            get { return Admin.Acl; }
            set { Admin.Acl = value; }
        }

        public ATGuid DialParamGuid
        {
            get { return Admin.DialParamGuid; }
            set { Admin.DialParamGuid = value; }
        }

        public bool Autostart
        {
            get { return Admin.Autostart; }
            set { Admin.Autostart = value; }
        }

        public VDAdapterCache Cache
        {
            get { return Admin.Cache; }
            set { Admin.Cache = value; }
        }

        public string Classification
        {
            get { return Admin.Classification; }
            set { Admin.Classification = value; }
        }

        public int Priority
        {
            get { return Admin.Priority; }
            set { Admin.Priority = value; }
        }

        public bool UseFuzzySearch
        {
            get { return Admin.UseFuzzySearch; }
            set { Admin.UseFuzzySearch = value; }
        }

        public string DbApplicaton
        {
            get { return Admin.DbApplicaton; }
            set { Admin.DbApplicaton = value; }
        }

        public int GetConfigHashCode()
        {
            return Admin.GetConfigHashCode();
        }

        #endregion
    }

    /// <summary>
    /// Proxy of an adapter of the engine.
    /// </summary>
    public abstract class VDAdapterProxyBase : IVDAdapterAdmin
    {
        /// <summary>
        /// Must be set through AssignAdapter before any other member is used; each member casts it
        /// anew.
        /// </summary>
        private IVDAdapter m_adapter;

        public void AssignAdapter(IVDAdapter a_adapter)
        {
            m_adapter = a_adapter;
        }

        private IVDAdapterAdmin Admin
        {
            get { return (IVDAdapterAdmin)m_adapter; }
        }

        public ATGuid Guid
        {
            get { return Admin.Guid; }
        }

        public ATGuid VDirGuid
        {
            get { return Admin.VDirGuid; }
        }

        public string GetProxyType()
        {
            return Admin.GetProxyType();
        }

        public string GetAdapterType()
        {
            return Admin.GetAdapterType();
        }

        public VDAdapterState State
        {
            get { return Admin.State; }
        }

        public VDAdapterConfigErrorFlags ConfigErrorFlags
        {
            get { return Admin.ConfigErrorFlags; }
        }

        public string Name
        {
            get { return Admin.Name; }
        }

        public string DisplayName
        {
            get { return Admin.DisplayName; }
        }

        public string GetLastError()
        {
            return Admin.GetLastError();
        }

        public void ResetLastError()
        {
            Admin.ResetLastError();
        }

        public string GetAdapterConfigXml()
        {
            return Admin.GetAdapterConfigXml();
        }

        public VDSearchStatistic GetSearchStatistic()
        {
            return Admin.GetSearchStatistic();
        }

        public VDIndexInfo GetIndexInfo()
        {
            return Admin.GetIndexInfo();
        }

        /// <summary>
        /// The adapter's configuration in a proxy that also holds the adapter, so that saving it modifies the adapter.
        /// </summary>
        public IVDAdapterAdminConfig GetAdapterConfig()
        {
            // Each call builds a new proxy, with the factory chosen by the proxy type the
            // configuration reports, not by this proxy's class. The adapter is handed over too, so
            // the returned proxy can reload its configuration through Initialize.
            IVDAdapterConfig config = (IVDAdapterConfig)Admin.GetAdapterConfig();
            VDAdapterConfigProxyBase proxy = ProxyFactory.CreateAdapterConfigProxy(config.GetProxyType());
            proxy.AssignAdapterConfig(config);
            proxy.AssignAdapter(m_adapter);
            return proxy;
        }
    }
}
