// Stand-in of the Atlas loader: registers the modules, starts and stops them, hands out their objects,
// and the object factory with its two Unity containers. See README.md.
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using CALBEREL.Atlas.License;
using CALBEREL.Atlas.Log;
using CALBEREL.Atlas.Mapi;
using Unity;

namespace CALBEREL.Atlas.Loader
{
    public enum ATModuleInitResult
    {
        OK,
        Failed
    }

    public enum ATModuleState
    {
        Stopped,
        Initialized,
        Started
    }

    /// <summary>
    /// Base of a module that the loader starts.
    /// </summary>
    public abstract class ATModuleInfo
    {
        public abstract string ModuleId { get; }

        public abstract string ModuleName { get; }

        public abstract int SetupIdCurrent { get; }

        public ATModuleState State { get; private set; }

        public ATModuleInitResult Init()
        {
            ATModuleInitResult result = InitInternal();
            State = ATModuleState.Initialized;
            return result;
        }

        public void Start()
        {
            StartInternal();
            State = ATModuleState.Started;
        }

        public void Stop()
        {
            StopInternal();
            State = ATModuleState.Stopped;
        }

        public object GetObject(string a_name)
        {
            return a_name == "ATLogManager" ? ATLogManager.GetManager(ModuleId) : GetObjectInternal(a_name);
        }

        protected abstract ATModuleInitResult InitInternal();

        protected virtual void StartInternal()
        {
        }

        protected virtual void StopInternal()
        {
        }

        protected abstract object GetObjectInternal(string a_name);

        protected void DistributeAssemblyInfos(Assembly[] a_assemblies)
        {
        }
    }

    public class LDAtlasModuleInfo
    {
        public LDAtlasModuleInfo(ATModuleInfo a_module)
        {
            Module = a_module;
        }

        public ATModuleInfo Module { get; private set; }

        public string Id
        {
            get { return Module.ModuleId; }
        }
    }

    public static class ATLoaderServices
    {
        public const string ModuleIdAtlas = "Atlas";
        public const string ObjectNameLicenseServer2 = "LicenseServer2";

        private static readonly List<LDAtlasModuleInfo> s_modules = new List<LDAtlasModuleInfo>();

        public static void RegisterModule(ATModuleInfo a_module)
        {
            s_modules.Add(new LDAtlasModuleInfo(a_module));
        }

        /// <summary>Init, then Start every module in the order of registration.</summary>
        public static void StartModules()
        {
            s_modules.ForEach(m => m.Module.Init());
            s_modules.ForEach(m => m.Module.Start());
        }

        /// <summary>Stop every module in reverse order.</summary>
        public static void StopModules()
        {
            for (int i = s_modules.Count - 1; i >= 0; i--)
            {
                s_modules[i].Module.Stop();
            }
        }

        public static object GetObject(string a_moduleId, string a_name)
        {
            if (a_moduleId == ModuleIdAtlas && a_name == ObjectNameLicenseServer2)
            {
                return ATLicenseServices.GetLicenseConfiguration();
            }
            LDAtlasModuleInfo module = s_modules.Find(m => m.Id == a_moduleId);
            return module == null ? null : module.Module.GetObject(a_name);
        }

        public static IDictionary GetModules()
        {
            var result = new Hashtable();
            s_modules.ForEach(m => result[m.Id] = m);
            return result;
        }
    }

    public class ATObjectReference<T>
    {
        public ATObjectReference(T a_interface)
        {
            Interface = a_interface;
        }

        public T Interface { get; private set; }
    }

    /// <summary>
    /// The object factory: the server's and the clients' Unity containers.
    /// </summary>
    public class ATObjectFactory
    {
        public static ATObjectFactory Instance { get; } = new ATObjectFactory();

        private ATObjectFactory()
        {
            ServerObjectConfiguration.RegisterType<IATMapiSupportConnector, ATMapiSupportConnector>();
        }

        public IUnityContainer ServerObjectConfiguration { get; } = new UnityContainer();

        public IUnityContainer ClientObjectConfiguration { get; } = new UnityContainer();

        public ATObjectReference<T> Resolve<T>(bool a_server)
        {
            return new ATObjectReference<T>((a_server ? ServerObjectConfiguration : ClientObjectConfiguration).Resolve<T>());
        }
    }
}
