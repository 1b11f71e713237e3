/*
 * Maps a proxy type name to a new instance of an empty concrete proxy subclass; "Standard" is the
 * only name it recognises.
 */
using CALBEREL.Atlas.VDir.Adapter;
using CALBEREL.Atlas.VDir.Endpoint;

namespace CALBEREL.Atlas.VDir
{
    /// <summary>
    /// Creates the server-side proxies for the proxy type names that the engine objects report.
    /// </summary>
    public class VDProxyFactory : IVDProxyFactory
    {
        /// <summary>Proxy type of the engine's adapters, endpoints and their configurations.</summary>
        public const string StandardProxyType = "Standard";

        public VDAdapterProxyBase CreateAdapterProxy(string a_type)
        {
            // Exact, case-sensitive match; any other name, including null, gives null rather than
            // an exception.
            return a_type == StandardProxyType ? new VDAdapterProxy() : null;
        }

        public VDAdapterConfigProxyBase CreateAdapterConfigProxy(string a_type)
        {
            return a_type == StandardProxyType ? new VDAdapterConfigProxy() : null;
        }

        public VDEndpointProxyBase CreateEndpointProxy(string a_type)
        {
            return a_type == StandardProxyType ? new VDEndpointProxy() : null;
        }

        public VDEndpointConfigProxyBase CreateEndpointConfigProxy(string a_type)
        {
            return a_type == StandardProxyType ? new VDEndpointConfigProxy() : null;
        }
    }

    /// <summary>
    /// Empty subclasses exist so the abstract bases can be instantiated; all behaviour lives in the
    /// bases.
    /// </summary>
    public class VDAdapterProxy : VDAdapterProxyBase
    {
    }

    public class VDAdapterConfigProxy : VDAdapterConfigProxyBase
    {
    }

    public class VDEndpointProxy : VDEndpointProxyBase
    {
    }

    public class VDEndpointConfigProxy : VDEndpointConfigProxyBase
    {
    }
}
