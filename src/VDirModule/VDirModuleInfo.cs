/*
 * Sets up the module's services in the object factory and ties the configuration's lifecycle to
 * module start and stop. InitInternal hands out assembly info and registers the assembly with the
 * security manager. It then initializes the register-object service if one exists, and registers
 * the config, admin wrappers, mapping config and logging services in both the server and client
 * configurations. StartInternal initializes the config after the base start, and StopInternal
 * tears it down before the base stop. GetObjectInternal hands out three named singletons, but only
 * while the module is started.
 */
using System.Reflection;
using Unity;
using Log = CALBEREL.Atlas.Log.ATLog;

using CALBEREL.Atlas.Loader;
using CALBEREL.Atlas.Security;
using CALBEREL.Atlas.VDir.Adapter;
using CALBEREL.Atlas.VDir.Endpoint;

namespace CALBEREL.Atlas.VDir
{
	public class VDirModuleInfo : ATModuleInfo
	{
		public override string ModuleId
		{
			get { return "VDir"; }
		}

		public override string ModuleName
		{
			get { return VDirSrvResX.Ids_ModuleDisplayName; }
		}

		public override int SetupIdCurrent
		{
			get { return 3; }
		}

		protected override ATModuleInitResult InitInternal()
		{
			Log.Common.LOG_DEBUGHIGH("VDirModuleInfo.Init", "Modul-Initialisierung gestartet.");
			Assembly[] ownerAssemblies = { typeof(VDirModuleInfo).Assembly };
			// give all assemblies the possibility to get to the infos
			DistributeAssemblyInfos(ownerAssemblies);

			ATSecurityManager secManager = ATSecurityManager.Instance;
			lock (this)
			{
				secManager.RegisterAssembly();
			}

			// This is the same instance that is registered below as IVDConfig for both server and
			// client.
			VDConfig config = VDConfig.Instance as VDConfig;
			IVDRegisterObjectService regSvc = VDirModeServices.GetRegisterObjectService();
			// Without a register-object service the error is only logged; the other registrations
			// still run and init still returns OK.
			if (regSvc != null)
			{
				regSvc.Init(VDConfig.Instance as VDConfig);
			}
			else
			{
				Log.Common.LOG_ERROR(CALBEREL.Atlas.Log.ATLogEventType.Error, "CALBEREL.Atlas.VDir.VDirModuleInfo.InitInternal", "VDirModeServices.GetRegisterObjectService() returned null => it is not possible to init RegisterObjectService and to register Adapter and Endpoints in UnityContainer");
			}
			// register the config
			ATObjectFactory.Instance.ServerObjectConfiguration.RegisterInstance<IVDConfig>(config);
			ATObjectFactory.Instance.ClientObjectConfiguration.RegisterInstance<IVDConfig>(config);

			// register the Admin-Objects
			ATObjectFactory.Instance.ServerObjectConfiguration.RegisterType<IVDAdapterAdmin, VDAdapterAdminWrapper>();
			ATObjectFactory.Instance.ClientObjectConfiguration.RegisterType<IVDAdapterAdmin, VDAdapterAdminWrapper>();
			ATObjectFactory.Instance.ServerObjectConfiguration.RegisterType<IVDAdapterAdminConfig, VDAdapterAdminConfigWrapper>();
			ATObjectFactory.Instance.ClientObjectConfiguration.RegisterType<IVDAdapterAdminConfig, VDAdapterAdminConfigWrapper>();
			
			ATObjectFactory.Instance.ServerObjectConfiguration.RegisterType<IVDEndpointAdmin, VDEndpointAdminWrapper>();
			ATObjectFactory.Instance.ClientObjectConfiguration.RegisterType<IVDEndpointAdmin, VDEndpointAdminWrapper>();
			ATObjectFactory.Instance.ServerObjectConfiguration.RegisterType<IVDEndpointAdminConfig, VDEndpointAdminConfigWrapper>();
			ATObjectFactory.Instance.ClientObjectConfiguration.RegisterType<IVDEndpointAdminConfig, VDEndpointAdminConfigWrapper>();

			// Runs after the admin wrapper types are registered, and receives both the server and
			// the client configuration.
			if (regSvc != null)
			{
				regSvc.Register(ATObjectFactory.Instance.ServerObjectConfiguration, ATObjectFactory.Instance.ClientObjectConfiguration);
			}

			// => no CTI related stuff is loaded and must be registered at that point
			ATObjectFactory.Instance.ServerObjectConfiguration.RegisterType<IVDMappingAdminConfig, VDMappingAdminConfigWrapper>();
			ATObjectFactory.Instance.ClientObjectConfiguration.RegisterType<IVDMappingAdminConfig, VDMappingAdminConfigWrapper>();

			ATObjectFactory.Instance.ServerObjectConfiguration.RegisterInstance<IVDLoggingServices>(VDLoggingServices.Instance);
			ATObjectFactory.Instance.ClientObjectConfiguration.RegisterInstance<IVDLoggingServices>(VDLoggingServices.Instance);

			return ATModuleInitResult.OK;
		}

		protected override void StartInternal()
		{
			// Calls the base start first, so the config is initialized last.
			base.StartInternal();

			(VDConfig.Instance as VDConfig).Init();
		}

		protected override void StopInternal()
		{
			(VDConfig.Instance as VDConfig).Deinit();
			VDServices.Deinit();

			base.StopInternal();
		}

		protected override object GetObjectInternal(string a_name)
		{
			// Before start or after stop, every name yields null.
			if (State != ATModuleState.Started)
			{
				return null;
			}

			switch (a_name)
			{
				case "VDConfig":
                    {
                        return VDConfig.Instance;
                    }
                case "VDEndpointXPSMediatorProxy":
                    {
                        return VDEndpointXPSMediatorProxy.Instance;
                    }
                case "VDLoggingServices":
                    {
						return VDLoggingServices.Instance;
					}
			}

			// Names not matched by the switch also yield null.
			return null;
		}
	}
}
