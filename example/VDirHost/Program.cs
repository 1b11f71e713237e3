/*
 * Starts a host process as a server process, registers the engine module and the VDir module with
 * the loader, and starts them. It then fetches the VDir configuration object by module name and
 * object name. It prints the product settings, then each VDir with its adapters and endpoints, and
 * stops the modules before returning.
 */
using System;

using CALBEREL.Atlas;
using CALBEREL.Atlas.ExternalProcess;
using CALBEREL.Atlas.Loader;
using CALBEREL.Atlas.VDir;
using CALBEREL.Atlas.VDir.Adapter;
using CALBEREL.Atlas.VDir.Endpoint;
using CALBEREL.Atlas.VDir.Engine;

namespace VDirHost
{
    /// <summary>
    /// The host's part: boots the Atlas stand-in as a server process, starts the engine and the VDir module,
    /// prints the configuration that the module holds, and stops them.
    /// </summary>
    public static class Program
    {
        public static int Main()
        {
            // The flag is set before registration and StartModules run, so any check they make of
            // it during startup already sees true.
            ATProcessInfo.IsInServerProcess = true;
            ATLoaderServices.RegisterModule(new VDEngineModuleInfo());
            ATLoaderServices.RegisterModule(new VDirModuleInfo());
            ATLoaderServices.StartModules();

            // The object is fetched only after StartModules. The explicit cast throws
            // InvalidCastException if the returned object is not an IVDConfig.
            var config = (IVDConfig)ATLoaderServices.GetObject("VDir", "VDConfig");
            Console.WriteLine("Product: {0}, licensed mode: {1}, max adapters: {2}, engine activated: {3}",
                config.Product, config.LicensedMode, config.MaxAdapterCount, config.VDirEngineActivated);
            // Each VDir prints its name line, then one indented line per adapter, then one per
            // endpoint, in the order the Guid collections return them.
            foreach (ATGuid vdGuid in config.GetVDirGuids())
            {
                Console.WriteLine("VDir '{0}'", config.GetVDirName(vdGuid));
                foreach (ATGuid adapterGuid in config.GetAdapterGuids(vdGuid))
                {
                    IVDAdapterAdmin adapter = config.GetAdapter(vdGuid, adapterGuid);
                    Console.WriteLine("  Adapter  {0} '{1}' type {2}: {3}", adapter.Name, adapter.DisplayName, adapter.GetAdapterType(), adapter.State);
                }
                foreach (ATGuid endpointGuid in config.GetEndpointGuids(vdGuid))
                {
                    IVDEndpointAdmin endpoint = config.GetEndpoint(vdGuid, endpointGuid);
                    Console.WriteLine("  Endpoint '{0}' type {1}: {2}", endpoint.Name, endpoint.GetEndpointType(), endpoint.State);
                }
            }

            ATLoaderServices.StopModules();
            return 0;
        }
    }
}
