/*
 * Creates and caches one instance each of four mode-dependent services. The type is loaded by name
 * from the server assembly when running in the server process, and from the client assembly
 * otherwise. Every getter takes the shared lock, returns the cached instance if set, and otherwise
 * creates it with Activator.CreateInstance and stores it. Any failure, including a missing
 * assembly or type or a failed cast, is logged and turned into a null return.
 */
using System;

using CALBEREL.Atlas.ExternalProcess;
using CALBEREL.Atlas.VDir.Adapter;
using CALBEREL.Atlas.VDir.Endpoint;

namespace CALBEREL.Atlas.VDir
{
    /// <summary>
    /// Klasse zum zugriff auf die Modeabhängigen Services.
    /// </summary>
    internal static class VDirModeServices
    {
        #region CONSTs

        /// <summary>
        /// Full type names looked up in whichever assembly GetAssemblyName picks. Each must
        /// implement the interface its getter casts to.
        /// </summary>
        private const string TypeNameProxyFactory = "CALBEREL.Atlas.VDir.VDProxyFactory";
        private const string TypeNameRegisterObjectService = "CALBEREL.Atlas.VDir.VDRegisterObjectService";
        private const string TypeNameEndpointServices = "CALBEREL.Atlas.VDir.VDEndpointServices";
        private const string TypeNameAdapterServices = "CALBEREL.Atlas.VDir.VDAdapterServices";
        private const string AssemblyNameInModeClient = "VDirModuleModeClient";
        private const string AssemblyNameInModeServer = "VDirModuleModeServer";

        #endregion

        #region MEMBER

        /// <summary>
        /// One lock guards all four fields, so concurrent first calls create each service only
        /// once. Creation of different services is also serialized.
        /// </summary>
        static readonly object Sync = new object();
        private static IVDProxyFactory _proxyFactory;
        private static IVDRegisterObjectService _registerObjectService;
        private static IVDEndpointServices _endpointServices;
        private static IVDAdapterServices _adapterServices;

        #endregion


        /// <summary>
        /// On failure the field stays null, so the next call tries again instead of returning a
        /// cached failure. Callers must handle a null result.
        /// </summary>
        public static IVDProxyFactory GetProxyFactory()
        {
            try
            {
                lock (Sync)
                {
                    if (_proxyFactory != null)
                    {
                        return _proxyFactory;
                    }

                    var assemblyName = GetAssemblyName();
                    // CreateInstance returns an ObjectHandle and Unwrap yields the object. A cast
                    // to the wrong interface throws InvalidCastException, which the catch turns
                    // into null.
                    _proxyFactory = (IVDProxyFactory)Activator.CreateInstance(assemblyName, TypeNameProxyFactory).Unwrap();                    
                    return _proxyFactory;
                }
            }
            catch (Exception e)
            {
                Log.Common.LOG_ERROR("CALBEREL.Atlas.VDir.VDirModeServices.GetProxyFactory", e);
                return null;
            }
        }

        public static IVDRegisterObjectService GetRegisterObjectService()
        {
            try
            {
                lock (Sync)
                {
                    if (_registerObjectService != null)
                    {
                        return _registerObjectService;
                    }

                    var assemblyName = GetAssemblyName();
                    _registerObjectService = (IVDRegisterObjectService)Activator.CreateInstance(assemblyName, TypeNameRegisterObjectService).Unwrap();
                    return _registerObjectService;
                }
            }
            catch (Exception e)
            {
                Log.Common.LOG_ERROR("CALBEREL.Atlas.VDir.VDirModeServices.GetRegisterObjectService", e);
                return null;
            }
        }

        /// <summary>
        /// The mode is checked on each call. In the server process this gives VDirModuleModeServer;
        /// anywhere else it gives VDirModuleModeClient.
        /// </summary>
        private static string GetAssemblyName()
        {
            if (ATProcessInfo.IsInServerProcess)
                return AssemblyNameInModeServer;
            return AssemblyNameInModeClient;
        }

        /// <summary>
        /// Same lazy, locked creation as GetProxyFactory, here for the endpoint services type.
        /// </summary>
        public static IVDEndpointServices GetEndpointServices()
        {
            try
            {
                lock (Sync)
                {
                    if (_endpointServices != null)
                    {
                        return _endpointServices;
                    }

                    var assemblyName = GetAssemblyName();
                    _endpointServices = (IVDEndpointServices)Activator.CreateInstance(assemblyName, TypeNameEndpointServices).Unwrap();
                    return _endpointServices;
                }
            }
            catch (Exception e)
            {
                Log.Common.LOG_ERROR("CALBEREL.Atlas.VDir.VDirModeServices.GetEndpointServices", e);
                return null;
            }            
        }

        /// <summary>
        /// Same pattern again for the adapter services type, including the null return after a
        /// logged failure.
        /// </summary>
        public static IVDAdapterServices GetAdapterServices()
        {
            try
            {
                lock (Sync)
                {
                    if (_adapterServices != null)
                    {
                        return _adapterServices;
                    }

                    var assemblyName = GetAssemblyName();
                    _adapterServices = (IVDAdapterServices)Activator.CreateInstance(assemblyName, TypeNameAdapterServices).Unwrap();
                    return _adapterServices;
                }
            }
            catch (Exception e)
            {
                Log.Common.LOG_ERROR("CALBEREL.Atlas.VDir.VDirModeServices.GetAdapterServices", e);
                return null;
            }            
        }
    }
}
