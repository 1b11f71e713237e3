/*
 * Shared test host whose static constructor registers the engine and VDir modules and starts them
 * once per test process; its other members reach the running VDConfig and the server's Unity
 * container. Module state and environment variables are process-wide, so test parallelization is
 * disabled for the whole assembly. FirstStart wipes all VDirs, sets the product variables and
 * restarts, giving each test the defaults VDConfig creates. Restart alone keeps stored data and is
 * used to prove persistence.
 */
using System;
using System.Collections.Generic;
using CALBEREL.Atlas;
using CALBEREL.Atlas.ExternalProcess;
using CALBEREL.Atlas.Loader;
using CALBEREL.Atlas.VDir;
using CALBEREL.Atlas.VDir.Engine;
using Unity;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VDir.Tests
{
    /// <summary>
    /// Starts the modules once per test process, as the host does, and gives the tests a first start.
    /// </summary>
    internal static class Host
    {
        public static readonly VDEngineModuleInfo EngineModule = new VDEngineModuleInfo();
        public static readonly VDirModuleInfo VDirModule = new VDirModuleInfo();

        static Host()
        {
            // Set before any module starts, so the modules run as in the server process.
            ATProcessInfo.IsInServerProcess = true;
            // The engine module is registered before the VDir module, and StartModules then starts
            // both.
            ATLoaderServices.RegisterModule(EngineModule);
            ATLoaderServices.RegisterModule(VDirModule);
            ATLoaderServices.StartModules();
        }

        public static IVDConfig Config
        {
            // Fetched from the loader on every access, not cached.
            get { return (IVDConfig)ATLoaderServices.GetObject("VDir", "VDConfig"); }
        }

        public static IUnityContainer Container
        {
            get { return ATObjectFactory.Instance.ServerObjectConfiguration; }
        }

        /// <summary>Removes every VDir and restarts the modules with these settings: VDConfig creates the product's defaults.</summary>
        public static IVDConfig FirstStart(string a_product = null, bool a_lync = false)
        {
            // Guids copies the collection into a list before the loop, so removing VDirs does not
            // change the collection being enumerated.
            foreach (ATGuid vdGuid in Guids(Config.GetVDirGuids()))
            {
                Config.RemoveVDir(vdGuid);
            }
            // Passing null removes the variable, so a default call clears any product or
            // integration setting left by an earlier test. The integration flag is "1" only when
            // a_lync is true.
            Environment.SetEnvironmentVariable("ATLAS_PRODUCT", a_product);
            Environment.SetEnvironmentVariable("ATLAS_LYNC_INTEGRATION", a_lync ? "1" : null);
            // The variables take effect only through this restart, so they must be set before it.
            Restart();
            return Config;
        }

        public static void Restart()
        {
            ATLoaderServices.StopModules();
            ATLoaderServices.StartModules();
        }

        /// <summary>
        /// Copies an ATGuidCollection into a List so tests can index, count, compare and query it
        /// with LINQ.
        /// </summary>
        public static List<ATGuid> Guids(ATGuidCollection a_guids)
        {
            var result = new List<ATGuid>();
            foreach (ATGuid guid in a_guids)
            {
                result.Add(guid);
            }
            return result;
        }

        public static T Resolve<T>()
        {
            return Container.Resolve<T>();
        }

        /// <summary>The exception that VDConfig wrapped into its VDGeneralException.</summary>
        public static Exception Inner(Action a_call)
        {
            // Assert.Throws requires exactly VDGeneralException, so the test fails if the call
            // throws nothing or any other type.
            return Assert.Throws<VDGeneralException>(a_call).InnerException;
        }
    }
}
