/*
 * Forwards admin calls for engine endpoints and their configurations, much as the adapter proxies
 * do. VDEndpointProxyBase holds an endpoint and builds configuration proxies through ProxyFactory,
 * assigning both the configuration and the endpoint. The configuration proxy casts its stored
 * configuration on each access, so AssignEndpointConfig must come first, and it passes Dispose on
 * to that configuration.
 */
namespace CALBEREL.Atlas.VDir.Endpoint
{
    /// <summary>
    /// Proxy of an endpoint configuration of the engine; may also hold the endpoint it configures.
    /// </summary>
    public abstract class VDEndpointConfigProxyBase : VDMappingConfigProxyBase, IVDEndpointAdminConfig
    {
        #region MEMBERS

        /// <summary>
        /// Target of every forwarding member and, through MappingAdmin, of the mapping calls in the
        /// base class.
        /// </summary>
        private IVDEndpointConfig m_endpointConfig;
        /// <summary>
        /// Stored and returned by GetEndpoint; no other member of this class reads it.
        /// </summary>
        private IVDEndpoint m_endpoint;

        #endregion

        #region METHODS

        public void AssignEndpointConfig(IVDEndpointConfig a_endpointConfig)
        {
            m_endpointConfig = a_endpointConfig;
        }

        public IVDEndpointConfig GetEndpointConfig()
        {
            return m_endpointConfig;
        }

        public void AssignEndpoint(IVDEndpoint a_endpoint)
        {
            m_endpoint = a_endpoint;
        }

        public IVDEndpoint GetEndpoint()
        {
            return m_endpoint;
        }

        public void Dispose()
        {
            // Disposes the wrapped engine configuration itself, unlike the adapter configuration
            // proxy, which only sets a flag; the reference stays assigned afterwards.
            Admin.Dispose();
        }

        private IVDEndpointAdminConfig Admin
        {
            // Cast on each access; with no configuration assigned, every member throws
            // NullReferenceException.
            get { return (IVDEndpointAdminConfig)m_endpointConfig; }
        }

        protected override IVDMappingAdminConfig MappingAdmin
        {
            // The same object as Admin, seen as a mapping admin.
            get { return (IVDMappingAdminConfig)m_endpointConfig; }
        }

        #endregion

        #region IVDEndpointAdminConfig Members

        public ATGuid Guid
        {
            get { return Admin.Guid; }
        }

        public ATGuid VDirGuid
        {
            get { return Admin.VDirGuid; }
        }

        public VDEndpointConfigState State
        {
            get { return Admin.State; }
        }

        public string EndpointType
        {
            get { return Admin.EndpointType; }
        }

        public string Name
        {
            // Setters write into the wrapped configuration at once; the proxy keeps no copy of the
            // values.
            get { return Admin.Name; }
            set { Admin.Name = value; }
        }

        public string Description
        {
            get { return Admin.Description; }
            set { Admin.Description = value; }
        }

        public ATGuid DialParamGuid
        {
            get { return Admin.DialParamGuid; }
            set { Admin.DialParamGuid = value; }
        }

        public VDPhoneNumberFormat PhoneNumberFormat
        {
            get { return Admin.PhoneNumberFormat; }
            set { Admin.PhoneNumberFormat = value; }
        }

        public bool Autostart
        {
            get { return Admin.Autostart; }
            set { Admin.Autostart = value; }
        }

        public int SizeLimit
        {
            get { return Admin.SizeLimit; }
            set { Admin.SizeLimit = value; }
        }

        public int GetConfigHashCode()
        {
            return Admin.GetConfigHashCode();
        }

        #endregion
    }

    /// <summary>
    /// Proxy of an endpoint of the engine.
    /// </summary>
    public abstract class VDEndpointProxyBase : IVDEndpointAdmin
    {
        /// <summary>
        /// Assigned through AssignEndpoint before use; each member casts it to IVDEndpointAdmin
        /// anew.
        /// </summary>
        private IVDEndpoint m_endpoint;

        public void AssignEndpoint(IVDEndpoint a_endpoint)
        {
            m_endpoint = a_endpoint;
        }

        private IVDEndpointAdmin Admin
        {
            get { return (IVDEndpointAdmin)m_endpoint; }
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

        public string GetEndpointType()
        {
            return Admin.GetEndpointType();
        }

        public VDEndpointState State
        {
            get { return Admin.State; }
        }

        public VDEndpointConfigErrorFlags ConfigErrorFlags
        {
            get { return Admin.ConfigErrorFlags; }
        }

        public string Name
        {
            get { return Admin.Name; }
        }

        public string GetLastError()
        {
            return Admin.GetLastError();
        }

        public void ResetLastError()
        {
            Admin.ResetLastError();
        }

        public string GetEndpointConfigXml()
        {
            return Admin.GetEndpointConfigXml();
        }

        public VDSearchStatistic GetSearchStatistic()
        {
            return Admin.GetSearchStatistic();
        }

        /// <summary>
        /// The endpoint's configuration in a proxy that also holds the endpoint, so that saving it modifies the endpoint.
        /// </summary>
        public IVDEndpointAdminConfig GetEndpointConfig()
        {
            // Builds a new proxy on each call through the factory named by the configuration's own
            // proxy type, then hands it the configuration and this proxy's endpoint.
            IVDEndpointConfig config = (IVDEndpointConfig)Admin.GetEndpointConfig();
            VDEndpointConfigProxyBase proxy = ProxyFactory.CreateEndpointConfigProxy(config.GetProxyType());
            proxy.AssignEndpointConfig(config);
            proxy.AssignEndpoint(m_endpoint);
            return proxy;
        }
    }
}
