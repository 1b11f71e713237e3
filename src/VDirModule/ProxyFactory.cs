using System;
using CALBEREL.Atlas.VDir.Adapter;
using CALBEREL.Atlas.VDir.Endpoint;

namespace CALBEREL.Atlas.VDir
{
	/// <summary>
	/// Simple factory class to create the proxy objects.
	/// </summary>
	public static class ProxyFactory
    {
		/// <summary>
		/// Create a VDAdapter proxy object of the specified type.
		/// </summary>
		/// <param name="a_type">Object type.</param>
		/// <returns>the VDAdapter-object or null if none exists or if not proxy is registered</returns>
		public static VDAdapterProxyBase CreateAdapterProxy(string a_type)
		{
			// The factory is looked up on every call rather than cached, so one registered after
			// startup is still used.
			IVDProxyFactory pf = VDirModeServices.GetProxyFactory();
			// Without a registered factory each Create method returns null instead of throwing, so
			// callers must check the result.
			if (pf == null)
			{
				return null;
			}
			// The type string is passed through unchanged; whether an unknown type yields null is
			// left to the registered factory.
			return pf.CreateAdapterProxy(a_type);
		}

		/// <summary>
		/// Create a VDAdapterConfig proxy object of the specified type.
		/// </summary>
		/// <param name="a_type">Object type.</param>
		/// <returns>the VDAdapterConfig-object or null if none exists or if not proxy is registered</returns>
		public static VDAdapterConfigProxyBase CreateAdapterConfigProxy(string a_type)
		{
			IVDProxyFactory pf = VDirModeServices.GetProxyFactory();
			if (pf == null)
			{
				return null;
			}
			return pf.CreateAdapterConfigProxy(a_type);
		}

		/// <summary>
		/// Create a VDEndpoint proxy object of the specified type.
		/// </summary>
		/// <param name="a_type">Object type.</param>
		/// <returns>the VDEndpoint-object or null if none exists or if not proxy is registered</returns>
		public static VDEndpointProxyBase CreateEndpointProxy(string a_type)
		{
			IVDProxyFactory pf = VDirModeServices.GetProxyFactory();
			if (pf == null)
			{
				return null;
			}
			return pf.CreateEndpointProxy(a_type);
		}

		/// <summary>
		/// Create a VDEndpointConfig proxy object of the specified type.
		/// </summary>
		/// <param name="a_type">Object type.</param>
		/// <returns>the VVDEndpointConfig-object or null if none exists or if not proxy is registered</returns>
		public static VDEndpointConfigProxyBase CreateEndpointConfigProxy(string a_type)
		{
			IVDProxyFactory pf = VDirModeServices.GetProxyFactory();
			if (pf == null)
			{
				return null;
			}
			return pf.CreateEndpointConfigProxy(a_type);
		}
	}
}
