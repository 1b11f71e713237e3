#region Using directives
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Linq;
using System.Timers;

using CALBEREL.Atlas;
using CALBEREL.Atlas.Config;
using CALBEREL.Atlas.Loader;
using CALBEREL.Atlas.Log;
using CALBEREL.Atlas.Resource;
using CALBEREL.Atlas.Security;
using CALBEREL.Atlas.ExternalProcess;
using CALBEREL.Atlas.Telephony.Config;
using CALBEREL.Atlas.VDir;
using CALBEREL.Atlas.License;
using CALBEREL.Atlas.VDir.Adapter;
using CALBEREL.Atlas.VDir.Endpoint;
using CALBEREL.Atlas.VDir.Mapping;
using CALBEREL.Atlas.VDir.Security;
using CALBEREL.Atlas.VDir.ExternalProcess.Server;
using CALBEREL.Atlas.VDir.Config.M365;
#endregion

namespace CALBEREL.Atlas.VDir
{
    /// <summary>
    ///  Main classe of Referat 3. The configuration class of the Virtual Directory
    /// </summary>
    public class VDConfig : IVDConfig
    {
        #region Private members

        /// <summary>
        /// This value is what GetInterfaceVersion reports to callers of IVDConfig.
        /// </summary>
        private const int InterfaceVersionNumber = 5;

        /// <summary>
        /// This stays null in client processes, so every m_dbServices call assumes it runs in the
        /// server process.
        /// </summary>
        private readonly DBServices m_dbServices;

        /// <summary>
        /// The VirtualDirectory engine is not part of the VirtualDirectory configuration class
        /// </summary>
        private IVDEngine m_engine;

        /// <summary>
        /// TimerRecall
        /// </summary>
        private System.Timers.Timer m_timer;

        /// <summary>
        /// Telephony
        /// </summary>
        private IATTConfigManager m_telephonyMgr;

        /// <summary>
        /// VirtualDirectory Singleton License
        /// </summary>
        private ATSingleLicenseClient m_licenseServer;

        /// <summary>
        /// Configuration proxies
        /// </summary>
        private Dictionary<ATGuid, object> m_configProxies = new Dictionary<ATGuid, object>();

        /// <summary>
        /// This is only assigned by CreateVDLicenseInfo, which never runs in a client process.
        /// GetAppLinkConfigInfo reads it without a null check.
        /// </summary>
        private VDLicenseInfo m_licenseInfo = null;
        private object m_syncRoot = new object();
        /// <summary>
        /// Set only while StartupEngine runs, so the license timer skips its check during a
        /// startup.
        /// </summary>
        private bool m_startingEngine = false;
        /// <summary>
        /// A fresh guid for each process start. GetMaxAdapterCountFromLicenseFile sends it as
        /// UsedBy on every adapter license request.
        /// </summary>
        private ATGuid m_licenseClientGuid = ATGuid.NewGuid();
        /// <summary>
        /// Set after a license-driven engine restart, and cleared by the first read of
        /// VDirEngineRestarted.
        /// </summary>
        private bool m_vdirEngineRestarted = false;
        private ATProductInfoFromRegistry m_productInfo = new ATProductInfoFromRegistry();

        #endregion Private members

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        private VDConfig()
        {
            // No database services on client.
            if (!ATProcessInfo.IsClientProcess)
            {
                // On a client process no DBServices is created.
                m_dbServices = new DBServices();
            }
        }

        #endregion

        #region IVDConfig Members

        /// <summary>
        /// Initialization
        /// </summary>
        public void Init()
        {
            // The timer is created only once, so calling Init again does not add a second Elapsed
            // handler.
            if (null == m_timer)
            {
                //
                // Timer to check license
                //
                m_timer = new System.Timers.Timer();
                m_timer.AutoReset = true;
                m_timer.Elapsed += new ElapsedEventHandler(m_timer_Elapsed);
                // 120000 ms is two minutes, the same as the license client's PollCycleInterval.
                m_timer.Interval = 120000; // 2 minutes
                m_timer.Enabled = true;
            }

            //
            // Check/create license, start engine
            //
            CheckAndCreateLicenses();
            // Licenses are evaluated first because the engine is configured with the resulting
            // product, mode and adapter count.
            StartupEngine(Product, LicensedMode, MaxAdapterCount);

            //
            // Report VDir Version and Edition to the WebService.
            // A failed report is logged by ReportVDirInfo and does not stop the initialization.
            //
            try
            {
                ReportVDirInfo();
            }
            catch (VDGeneralException)
            {
            }
        }

        /// <summary>
        /// Deinitialization
        /// </summary>
        internal void Deinit()
        {
            // The timer is only disabled and dropped, and its Elapsed handler stays attached to
            // the old instance.
            if (null != m_timer)
            {
                m_timer.Enabled = false;
                m_timer = null;
            }

            ShutdownEngine();
        }

        /// <summary>
        /// The callback handler on expired interval
        /// </summary>
        private void m_timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            AuthenticationCallContext.DeleteContext();      // AtlasLoader creates an authentication token, we want to clear sessions

            // Don't check license, when engine is starting. Otherwise adapter configurations could be cut or removed.
            if (m_startingEngine)
                return;

            // The old values are captured before the properties are updated. The property setters
            // already push increases to the engine, so only a decrease has to restart it below.
            VDLicensedMode oldLicensedMode = this.LicensedMode;

            // Only CbyX re-reads the mode on the timer. Other products get mode updates through
            // the license client's OnChange event.
            if (this.Product == ATProductCALBEREL.CbyX)
            {
                LicensedMode = GetLicensedModeFromCloudLicense();
            }

            int oldMaxAdapterCount = MaxAdapterCount;

            MaxAdapterCount = GetMaxAdapterCount();

            // VDLicensedMode is compared by its numeric order, so a restart happens only on a
            // lower mode or fewer adapters. For example, a drop from 12 to 10 adapters restarts,
            // while a rise from 10 to 12 does not.
            if (oldMaxAdapterCount > MaxAdapterCount || oldLicensedMode > LicensedMode)
            {
                // We have to restart the engine
                ShutdownEngine();
                StartupEngine(Product, LicensedMode, MaxAdapterCount);
                RefreshLicenseInfo();
            }
        }

        /// <summary>
        /// First initialization of the engine using configuration data from the database.
        /// </summary>
        private void StartupEngine(ATProductCALBEREL product, VDLicensedMode licensedMode, int maxAdapterCount)
        {
            try
            {
                // The lock serialises startups on this instance. Only an engine in the
                // VDES_Stopped state is configured, so a second call while the engine is activated
                // returns at the guard.
                lock (this)
                {
                    // No engine services on client, or engine already started.
                    if (ATProcessInfo.IsClientProcess || EngineServices == null || EngineServices.State != VDEngineState.VDES_Stopped)
                        return;

                    // The finally block clears the flag on every path out, including the early
                    // return and exceptions.
                    m_startingEngine = true;

                    // The engine receives product, mode and adapter count before any directory,
                    // adapter or endpoint is registered.
                    EngineServices.BeginConfiguration(product, licensedMode, maxAdapterCount);

                    // Get Configurations and perform a basic setup
                    List<VDDirectorySerial> directories = m_dbServices.GetVDirs();
                    // An empty database gets a product-specific default configuration, and loading
                    // stops there.
                    if (directories.Count == 0)
                    {
                        if (product == ATProductCALBEREL.Integrated)
                            CreateDefaultConfigIntegrated();
                        else if ((product == ATProductCALBEREL.ClickOutlook) || (product == ATProductCALBEREL.CTIConnect))
                            CreateDefaultConfigStandalone();
                        else if (product == ATProductCALBEREL.CbyX)
                            CreateDefaultConfigCByX();
                        else
                            CreateDefaultConfig();
                    }
                    else
                    {
                        // If a directory fails to register, its adapters and endpoints are
                        // skipped, because they would have no directory to attach to.
                        foreach (VDDirectorySerial directory in directories)
                        {
                            // Registrate directories.
                            try
                            {
                                Log.Common.LOG_DEBUGHIGH("CALBEREL.Atlas.VDir.VDConfig.StartupEngine", "Adding XPhone Connect Directory '{0}'.", directory.Name);

                                EngineServices.AddVDir(directory);
                            }
                            catch (Exception err)
                            {
                                Log.Common.LOG_ERROR(
                                    "CALBEREL.Atlas.VDir.VDConfig.StartupEngine",
                                    VDirSrvResX.Ids_VDObjectCouldNotBeAdded("Virtual Directory", directory.Name, err.ToString()));
                                continue;
                            }

                            // Registrate adapters
                            foreach (VDAdapterSerial adapter in m_dbServices.GetAdapters(directory.Guid))
                            {
                                try
                                {
                                    Log.Common.LOG_DEBUGHIGH("CALBEREL.Atlas.VDir.VDConfig.StartupEngine", "Adding Adapter '{0}'.", adapter.Name);
                                    // The migration persists upgraded mappings before the license
                                    // override below. The override therefore only reaches the
                                    // engine and never the stored adapter.
                                    UpdateAdapterConfigToV2(directory.Guid, adapter);

                                    // Set the default adapter-acl, if engine is not licensed
                                    if (licensedMode <= VDLicensedMode.Personal)
                                    {
                                        // At Personal or lower, every adapter is loaded with an
                                        // everyone-read-only ACL, whatever ACL was stored.
                                        adapter.Acl = VDAccessControlList.EveryoneReadOnly;
                                    }

                                    EngineServices.CreateAdapter(directory.Guid, adapter);
                                }
                                catch (Exception err)
                                {
                                    Log.Common.LOG_ERROR(
                                        "CALBEREL.Atlas.VDir.VDConfig.StartupEngine",
                                        VDirSrvResX.Ids_VDObjectCouldNotBeAdded("Adapter", adapter.Name, err.ToString()));
                                }
                            }

                            // Register endpoints
                            foreach (VDEndpointSerial endpoint in m_dbServices.GetEndpoints(directory.Guid))
                            {
                                try
                                {
                                    Log.Common.LOG_DEBUGHIGH("CALBEREL.Atlas.VDir.VDConfig.StartupEngine", "Adding Endpoint '{0}'.", endpoint.Name);
                                    // The migration writes to the database before the default
                                    // mappings replace the endpoint's mappings, so the stored
                                    // mappings stay untouched.
                                    UpdateEndpointConfigToV2(directory.Guid, endpoint);

                                    // Set the default mapping, if engine is not licensed
                                    if (licensedMode <= VDLicensedMode.Personal)
                                    {
                                        IVDMappingAdminConfig config = EngineServices.CreateEndpointConfig(directory.Guid, endpoint.EndpointType) as IVDMappingAdminConfig;
                                        if (config != null)
                                        {
                                            // Clear comes before the default mappings are added,
                                            // so no stored mapping survives next to a default one.
                                            endpoint.Mapping.Clear();
                                            foreach (string mappingKey in config.GetMappingKeys())
                                                endpoint.Mapping.Add(mappingKey, config.GetDefaultMapping(mappingKey));
                                        }
                                    }

                                    EngineServices.CreateEndpoint(directory.Guid, endpoint);
                                }
                                catch (Exception err)
                                {
                                    Log.Common.LOG_ERROR(
                                        "CALBEREL.Atlas.VDir.VDConfig.StartupEngine",
                                        VDirSrvResX.Ids_VDObjectCouldNotBeAdded("Endpoint", endpoint.Name, err.ToString()));
                                }
                            }
                        }
                    }

                    // Start up the engine
                    EngineServices.Activate();
                }
            }
            catch (Exception err)
            {
                Log.Common.LOG_ERROR("CALBEREL.Atlas.VDir.VDConfig.StartupEngine", err);
            }
            finally
            {
                m_startingEngine = false;
            }
        }

        /// <summary>
        /// Shuts down the engine.
        /// </summary>
        private void ShutdownEngine()
        {
            // Exceptions are logged and not rethrown, and the finally block always drops the
            // engine reference.
            try
            {
                // Raise VDStopNotifier close event.
                VDStopNotifier.RaiseCloseEvent();

                // No engine services on client.
                if (ATProcessInfo.IsClientProcess)
                    return;

                // Only an activated engine is shut down, and every other state just loses the
                // reference.
                if (EngineServices != null && EngineServices.State == VDEngineState.VDES_Activated)
                {
                    // Stop the activated busy engine..
                    EngineServices.BeginShutdown();

                    // Polls once per second with no upper bound, so this call blocks until the
                    // engine reports IsShutdown.
                    while (!EngineServices.IsShutdown)
                    {
                        // Wait for the the engine to be totally stopped.
                        System.Threading.Thread.Sleep(1000);
                    }
                }
            }
            catch (Exception err)
            {
                Log.Common.LOG_ERROR("CALBEREL.Atlas.VDir.VDConfig.ShutdownEngine", err);
            }
            finally
            {
                // This clears only the cached field. The EngineServices getter queries the loader
                // again on its next access.
                EngineServices = null;
            }
        }

        /// <summary>
        /// Creates directory config and registers VDir at Engine.
        /// </summary>
        /// <param name="a_logSource">Source used for logging.</param>
        private VDDirectorySerial CreateVDir(string a_logSource)
        {
            Log.Common.LOG_DEBUGHIGH(a_logSource, "Adding XPhone Connect Directory '{0}'.", "VDir");

            // The database record is written before the engine registration. If AddVDir on the
            // engine throws, the directory stays stored.
            var config = new VDDirectorySerial("VDir");
            m_dbServices.AddVDir(config);
            EngineServices.AddVDir(config);
            return config;
        }

        /// <summary>
        /// Create the default config for XPhone Connect with Telephony on XPhone Server/Office.
        /// </summary>
        private void CreateDefaultConfigIntegrated()
        {
            // The order matters for the database content: the directory is created first, because
            // every following call needs its guid.
            VDDirectorySerial directory = CreateVDir("CALBEREL.Atlas.VDir.VDConfig.CreateDefaultConfigIntegrated");
            CreateAdapterXpsUser(directory);
            CreateEndpointXps(directory);
            CreateEndpointCommander(directory, "CALBEREL.Atlas.VDir.VDConfig.CreateDefaultConfigIntegrated");
            CreateEndpointAppLinkClient(directory, "CALBEREL.Atlas.VDir.VDConfig.CreateDefaultConfigIntegrated");
            CreateEndpointLyncIfRequired(directory, "CALBEREL.Atlas.VDir.VDConfig.CreateDefaultConfigIntegrated");
        }

        /// <summary>
        /// Create the default config for the standalone-products of XPhone Connect. ClickOutlook & CTI-Connect.
        /// </summary>
        private void CreateDefaultConfigStandalone()
        {
            VDDirectorySerial directory = CreateVDir("CALBEREL.Atlas.VDir.VDConfig.CreateDefaultConfigStandalone");
            CreateAdapterSampleData(directory, "CALBEREL.Atlas.VDir.VDConfig.CreateDefaultConfigStandalone");
            CreateEndpointLyncIfRequired(directory, "CALBEREL.Atlas.VDir.VDConfig.CreateDefaultConfigStandalone");
        }

        /// <summary>
        /// Create the default config for XPhone Connect for Citrix
        /// </summary>
        private void CreateDefaultConfigCByX()
        {
            VDDirectorySerial directory = CreateVDir("CALBEREL.Atlas.VDir.VDConfig.CreateDefaultConfigCByX");
            CreateAdapterSampleData(directory, "CALBEREL.Atlas.VDir.VDConfig.CreateDefaultConfigCByX");
            CreateEndpointCbyX(directory, "CALBEREL.Atlas.VDir.VDConfig.CreateDefaultConfigCByX");
        }

        /// <summary>
        /// Create the default config for XPhone Connect.
        /// </summary>
        private void CreateDefaultConfig()
        {
            VDDirectorySerial directory = CreateVDir("CALBEREL.Atlas.VDir.VDConfig.CreateDefaultConfig");
            CreateAdapterSampleData(directory, "CALBEREL.Atlas.VDir.VDConfig.CreateDefaultConfig");
            CreateEndpointAppLinkClient(directory, "CALBEREL.Atlas.VDir.VDConfig.CreateDefaultConfig");
            CreateEndpointLyncIfRequired(directory, "CALBEREL.Atlas.VDir.VDConfig.CreateDefaultConfig");
        }

        /// <summary>
        /// Creates commander endpoint configuration using the given parameters and registrate the endpoint on engine.
        /// </summary>
        /// <param name="a_directory">Container of XPhone Connect</param>
        private void CreateEndpointCommander(VDDirectorySerial a_directory, string a_logSource)
        {
            // An empty action means the engine's default configuration for this type is kept.
            CreateEndpoint(a_directory, "COMMANDER", VDirSrvResX.Ids_defaultCommanderEndpointName, VDEndpointTypes.GetDescription("COMMANDER"), a_logSource,
                a_endpointConfig => { });
        }

        private void CreateAdapterSampleData(VDDirectorySerial a_directory, string a_logSource)
        {
            CreateAdapter(a_directory, "SAMPLEDATA", "Samples", VDAdapterTypes.GetDescription("SAMPLEDATA"), a_logSource, adapterConfig => { });
        }

        /// <summary>
        /// Creates standard CRM endpoint configuration using the given parameters and registrate the endpoint on engine.
        /// </summary>
        /// <param name="a_directory">Container of XPhone Connect</param>
        private void CreateEndpointAppLinkClient(VDDirectorySerial a_directory, string a_logSource)
        {
            CreateEndpoint(a_directory, "WEBCLIENT", "AppLink", VDEndpointTypes.GetDescription("WEBCLIENT"), a_logSource,
                endpointConfig => { });
        }

        /// <summary>
        /// Creates CByX endpoint configuration using the given parameters and registrates the endpoint on engine.
        /// </summary>
        /// <param name="a_directory">Container of XPhone Connect</param>
        private void CreateEndpointCbyX(VDDirectorySerial a_directory, string a_logSource)
        {
            CreateEndpoint(a_directory, "CBYX", VDirCltResX.Ids_VDEndpointDescriptionCbyXName, VDEndpointTypes.GetDescription("CBYX"), a_logSource,
                endpointConfig => { });
        }

        /// <summary>
        /// Creates Lync endpoint configuration if Lync integration is enabled and registrates the endpoint on engine.
        /// </summary>
        /// <param name="a_directory">Container of XPhone Connect</param>
        private void CreateEndpointLyncIfRequired(VDDirectorySerial a_directory, string a_logSource)
        {
            // Lync-Integration is needed!
            if (ATInstallation.IsLyncIntegrationEnabled())
            {
                // Maybe the required product is not installed..
                CreateEndpoint(a_directory, "LYNC", VDirSrvResX.Ids_DefaultLyncEndpointName, VDEndpointTypes.GetDescription("LYNC"), a_logSource,
                    endpointConfig =>
                    {
                        // Retrieve Lync-Endpoint specific default configuration.
                        IVDEndpointServices endpointServices = VDirModeServices.GetEndpointServices();
                        if (endpointServices != null)
                        {
                            // Setup this endpoints configuration.
                            endpointServices.SetLyncDefaultConfig(endpointConfig);
                        }
                        else
                        {
                            // If no endpoint services are available, the Lync endpoint is still
                            // stored, only without its specific defaults.
                            Log.Common.LOG_ERROR(ATLogEventType.Error, a_logSource, "VDirModeServices.GetEndpointServices() returned null => not possible to set Lync-Endpoints default configuration");
                        }
                    });
            }
        }

        /// <summary>
        /// Creates XPSUser adapter configuration using the given parameters and registrate the adapter on engine.
        /// </summary>
        /// <param name="a_directory">Container of XPhone Connect</param>
        private void CreateAdapterXpsUser(VDDirectorySerial a_directory)
        {
            CreateAdapter(a_directory, "XPSUSER", VDirSrvResX.Ids_DefaultXPSUserAdapterName, VDAdapterTypes.GetDescription("XPSUSER"), "CALBEREL.Atlas.VDir.VDConfig.CreateDefaultIntegratedConfig",
                    adapterConfig =>
                    {
                        // Retrieve XPSUser-Adapter specific default configuration.
                        IVDAdapterServices adapterServices = VDirModeServices.GetAdapterServices();
                        if (adapterServices != null)
                        {
                            // Setup this adapters configuration.
                            adapterServices.SetXpsUserDefaultConfig(adapterConfig);
                        }
                        else
                        {
                            // If no adapter services are available, the XPSUser adapter is still
                            // stored, only without its specific defaults.
                            Log.Common.LOG_ERROR(ATLogEventType.Error, "CALBEREL.Atlas.VDir.VDConfig.CreateDefaultIntegratedConfig", "VDirModeServices.GetAdapterServices() returned null => not possible to XPSUser-Adapters default configuration");
                        }
                    });
        }

        /// <summary>
        /// Creates XPS endpoint configuration using the given parameters and registrate the endpoint on engine.
        /// </summary>
        /// <param name="a_directory">Container of XPhone Connect</param>
        private void CreateEndpointXps(VDDirectorySerial a_directory)
        {
            CreateEndpoint(a_directory, "XPS", VDirSrvResX.Ids_DefaultXPSEndpointName, VDEndpointTypes.GetDescription("XPS"), "CALBEREL.Atlas.VDir.VDConfig.CreateDefaultIntegratedConfig",
                    endpointConfig => { });
        }

        /// <summary>
        /// Creates endpoint configuration (without telephony) using the given parameters and registrate the endpoint on engine.
        /// </summary>
        /// <param name="a_directory">Container of XPhone Connect</param>
        /// <param name="a_endpointType"></param>
        /// <param name="a_name"></param>
        /// <param name="a_description"></param>
        /// <param name="a_logSource"></param>
        private void CreateEndpoint(VDDirectorySerial a_directory, string a_endpointType, string a_name, string a_description, string a_logSource,
            Action<IVDEndpointConfig> a_setSpecificOptions)
        {
            Log.Common.LOG_DEBUGHIGH(a_logSource, "Adding Endpoint '{0}'.", a_name);

            IVDEndpointConfig endpointConfig = EngineServices.CreateEndpointConfig(a_directory.Guid, a_endpointType);

            if (endpointConfig != null)
            {
                // Setup the endpoint configuration
                ((IVDEndpointAdminConfig)endpointConfig).Name = a_name;
                ((IVDEndpointAdminConfig)endpointConfig).Description = a_description;

                // Setup this endpoints configuration.
                a_setSpecificOptions(endpointConfig);

                // The serial is taken after the callback, so the stored and registered endpoint
                // includes the type-specific options.
                VDEndpointSerial endpoint = endpointConfig.GetConfiguration();
                // The database record comes first, then the engine instance. The config object is
                // disposed only after both succeed.
                m_dbServices.AddEndpoint(a_directory.Guid, endpoint);
                EngineServices.CreateEndpoint(a_directory.Guid, endpoint);
                ((IVDEndpointAdminConfig)endpointConfig).Dispose();
            }
            else
            {
                Log.Common.LOG_ERROR(a_logSource, VDirSrvResX.Ids_VDObjectCouldNotBeCreated("IVDEndpointConfig", a_endpointType));
            }
        }

        /// <summary>
        /// Creates adapter configuration (without telephony) using the given parameters and registrate the adapter on engine.
        /// </summary>
        /// <param name="a_directory">Container of XPhone Connect</param>
        /// <param name="a_adapterType"></param>
        /// <param name="a_name"></param>
        /// <param name="a_description"></param>
        /// <param name="a_logSource"></param>
        private void CreateAdapter(VDDirectorySerial a_directory, string a_adapterType, string a_name, string a_description, string a_logSource,
            Action<IVDAdapterConfig> a_setSpecificOptions)
        {
            Log.Common.LOG_DEBUGHIGH(a_logSource, "Adding Adapter '{0}'.", a_name);

            IVDAdapterConfig adapterConfig = EngineServices.CreateAdapterConfig(a_directory.Guid, a_adapterType);

            if (adapterConfig != null)
            {
                // Setup the adapter configuration
                ((IVDAdapterAdminConfig)adapterConfig).DisplayName = a_name;
                ((IVDAdapterAdminConfig)adapterConfig).Description = a_description;

                // Setup this adapters configuration.
                a_setSpecificOptions(adapterConfig);

                VDAdapterSerial adapter = adapterConfig.GetConfiguration();
                m_dbServices.AddAdapter(a_directory.Guid, adapter);
                EngineServices.CreateAdapter(a_directory.Guid, adapter);
                ((IVDAdapterAdminConfig)adapterConfig).Dispose();
            }
            else
            {
                Log.Common.LOG_ERROR(a_logSource, VDirSrvResX.Ids_VDObjectCouldNotBeCreated("IVDAdapterConfig", a_adapterType));
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// The VirtualDirectory engine is not part of the VirtualDirectory configuration class
        /// </summary>
        private IVDEngine EngineServices
        {
            get
            {
                // The engine is fetched from the loader on every access rather than cached, so
                // each call sees the currently loaded engine. A loader failure is logged and
                // yields null.
                try
                {
                    m_engine = ATLoaderServices.GetObject("VDirEngine", "VDEngine") as IVDEngine;
                }
                catch (Exception err)
                {
                    Log.Common.LOG_ERROR("CALBEREL.Atlas.VDir.VDConfig.EngineServices", err);
                    m_engine = null;
                }

                if (m_engine == null)
                    Log.Common.LOG_DEBUG("CALBEREL.Atlas.VDir.VDConfig.EngineServices", VDirSrvResX.Ids_VDEngineCouldNotBeLoaded);

                return m_engine;
            }

            set
            {
                m_engine = value;
            }
        }

        /// <summary>
        /// Gets DialParams Manager.
        /// </summary>
        private IATTDialParamManager DialParamManager
        {
            get
            {
                // The telephony manager is created on first use and reused afterwards.
                if (null == m_telephonyMgr)
                {
                    m_telephonyMgr = new ATTConfigManager(true);
                }

                return m_telephonyMgr.DialParamManager;
            }
        }

        /// <summary>
        /// License for XPhone
        /// </summary>
        /// <returns></returns>
        private IATLicenseConfiguration2 LicenseConfiguration
        {
            get
            {
                // The license configuration is resolved on every access and may be null if the
                // loader has no such object.
                return ATLoaderServices.GetObject(ATLoaderServices.ModuleIdAtlas, ATLoaderServices.ObjectNameLicenseServer2) as IATLicenseConfiguration2;
            }
        }
        #endregion Properties

        #region migration

        /// <summary>
        /// Upgrades stored adapter mappings below version 2. It does nothing when there are no
        /// mappings or all are already at version 2, so an already migrated adapter is never
        /// written back.
        /// </summary>
        private void UpdateAdapterConfigToV2(ATGuid a_vdirGuid, VDAdapterSerial a_adapter)
        {
            if (a_adapter.Mapping == null || a_adapter.Mapping.Values.All(mapping => mapping.Version >= 2))
                return;

            foreach (VDMapping currentMapping in a_adapter.Mapping.Values)
            {
                if (currentMapping.Version >= 2)
                    continue;
                // A fresh default config of the same adapter type supplies the values that version
                // 2 expects.
                IVDAdapterConfig adapterConfig = EngineServices.CreateAdapterConfig(a_vdirGuid, a_adapter.AdapterType);
                VDAdapterSerial serial = adapterConfig.GetConfiguration();
                // Classification, priority and fuzzy search are overwritten with the type
                // defaults, not merged.
                a_adapter.Classification = serial.Classification;
                a_adapter.Priority = serial.Priority;
                a_adapter.UseFuzzySearch = serial.UseFuzzySearch;

                UpdateAdapterMappingToV2(currentMapping, adapterConfig);
                ((IVDAdapterAdminConfig)adapterConfig).Dispose();
            }

            // The adapter is written back once, after all mappings have been upgraded.
            m_dbServices.ModifyAdapter(a_vdirGuid, a_adapter);
        }

        /// <summary>
        /// The imported-config variant changes the live config object only and writes nothing to
        /// the database. Configs that are not both admin and mapping configs are left as they are.
        /// </summary>
        private void UpdateAdapterConfigToV2(ATGuid a_vdirGuid, IVDAdapterConfig a_adapterConfig)
        {
            if (!(a_adapterConfig is IVDAdapterAdminConfig config))
                return;

            if (!(a_adapterConfig is IVDMappingAdminConfig configuration))
                return;
            foreach (string mappingKey in configuration.GetMappingKeys())
            {
                VDMapping currentMapping = configuration.GetCurrentMapping(mappingKey);
                if (currentMapping.Version >= 2)
                    continue;

                // As in the serial variant, the adapter-level values are replaced by the defaults
                // of a freshly created config.
                IVDAdapterConfig adapterConfig = EngineServices.CreateAdapterConfig(a_vdirGuid, config.AdapterType);
                VDAdapterSerial serial = adapterConfig.GetConfiguration();
                config.Classification = serial.Classification;
                config.Priority = serial.Priority;
                config.UseFuzzySearch = serial.UseFuzzySearch;

                UpdateAdapterMappingToV2(currentMapping, adapterConfig);
                ((IVDAdapterAdminConfig)adapterConfig).Dispose();
            }
        }

        /*
         * Vorsicht ist beim Zugriff am AtlasDB-ConfigNetObjectMapping bzw. AtlasDB-ProxyNetObjectMapping erforderlich.
         * Verändert man diese, nachdem sie serialisiert worden sind, befinden sie sich im folgenden Zustand.
         * m_objTypeName.Length = m_object.Length   und m_objTypeName.Length ungleich m_mapping.Length
         * Man kann nicht hingehen, nachdem man eine Map verändert hat, gleich den restlichen Quelltext auszu-
         * führen, der bei der Serialisierung, AddConfiguration, ModifyConfiguration, BeginAddAdapter oder Begin-
         * ModifyAdapter des vizueller Studio aufgerufen wird, in der Hoffnung, noch über die Änderung der Map 
         * verfügen kann. Grund: Sie ist im serialisierten Zustand.
         * Lediglich, wenn man GetCurrentMapping aufruft, ist sie auch verändert. Darum bitte nach Änderung der Map 
         * die Serialisierung vornehmen, damit die Serialization.Mapping bzw. Serialization.Proxie auch wirklich mit dem aktuellen Stand der Map 
         * übereinstimmt.*/
        private void UpdateAdapterMappingToV2(VDMapping a_mappingToUpdate, IVDAdapterConfig a_defaultAdapterConfig)
        {
            // Without a mapping-capable default config there is nothing to merge, and the mapping
            // keeps its old version.
            if (!(a_defaultAdapterConfig is IVDMappingAdminConfig config))
                return;

            if (a_mappingToUpdate == null || a_mappingToUpdate.Version >= 2)
                return;

            // The version is raised before the default lookup, so a mapping with no default
            // counterpart is still marked as version 2 without new entries.
            a_mappingToUpdate.Version = 2;

            VDMapping defaultMapping = config.GetDefaultMapping(a_mappingToUpdate.Name);
            if (defaultMapping == null)
                return;

            // Each entry is added only when it is missing and the default has it. Entries the user
            // already has are never replaced.
            if (!a_mappingToUpdate.ContainsMappingEntry("adapterClassification"))
            {
                if (defaultMapping.TryGetMappingEntry("adapterClassification", out VDMappingEntry adapterClassification))
                    a_mappingToUpdate.AddMappingEntry(adapterClassification);
            }

            if (!a_mappingToUpdate.ContainsMappingEntry("priority"))
            {
                if (defaultMapping.TryGetMappingEntry("priority", out VDMappingEntry priority))
                    a_mappingToUpdate.AddMappingEntry(priority);
            }

            if (!a_mappingToUpdate.ContainsMappingEntry("fuzzyMatch"))
            {
                if (defaultMapping.TryGetMappingEntry("fuzzyMatch", out VDMappingEntry fuzzyMatch))
                    a_mappingToUpdate.AddMappingEntry(fuzzyMatch);
            }

            if (!a_mappingToUpdate.ContainsMappingEntry("aggregatedMatch"))
            {
                if (defaultMapping.TryGetMappingEntry("aggregatedMatch", out VDMappingEntry aggregatedMatch))
                    a_mappingToUpdate.AddMappingEntry(aggregatedMatch);
            }

            if (!a_mappingToUpdate.ContainsMappingEntry("iconIndex"))
            {
                if (defaultMapping.TryGetMappingEntry("iconIndex", out VDMappingEntry iconIndex))
                    a_mappingToUpdate.AddMappingEntry(iconIndex);
            }

            if (!a_mappingToUpdate.ContainsMappingEntry("hasPhoto"))
            {
                if (defaultMapping.TryGetMappingEntry("hasPhoto", out VDMappingEntry hasPhotoKey))
                    a_mappingToUpdate.AddMappingEntry(hasPhotoKey);
            }

            if (!a_mappingToUpdate.ContainsMappingEntry("jpegPhoto"))
            {
                if (defaultMapping.TryGetMappingEntry("jpegPhoto", out VDMappingEntry jpegPhoto))
                    a_mappingToUpdate.AddMappingEntry(jpegPhoto);
            }
        }

        /// <summary>
        /// Endpoint counterpart of UpdateAdapterConfigToV2: it skips fully migrated endpoints and
        /// persists once after all mappings are upgraded.
        /// </summary>
        private void UpdateEndpointConfigToV2(ATGuid a_vdirGuid, VDEndpointSerial a_endpoint)
        {
            if (a_endpoint.Mapping == null || a_endpoint.Mapping.Values.All(mapping => mapping.Version >= 2))
                return;

            foreach (VDMapping currentMapping in a_endpoint.Mapping.Values)
            {
                if (currentMapping.Version >= 2)
                    continue;
                // Only mapping entries are merged for endpoints. There are no endpoint-level
                // fields to copy from the default.
                IVDEndpointConfig endpointConfig = EngineServices.CreateEndpointConfig(a_vdirGuid, a_endpoint.EndpointType);
                UpdateEndpointMappingToV2(currentMapping, endpointConfig);
                ((IVDEndpointAdminConfig)endpointConfig).Dispose();
            }

            m_dbServices.ModifyEndpoint(a_vdirGuid, a_endpoint);
        }

        /// <summary>
        /// Imported endpoint configs are upgraded in memory only, and nothing is written to the
        /// database here.
        /// </summary>
        private void UpdateEndpointConfigToV2(ATGuid a_vdirGuid, IVDEndpointConfig a_endpointConfig)
        {
            if (!(a_endpointConfig is IVDEndpointAdminConfig config))
                return;

            if (!(a_endpointConfig is IVDMappingAdminConfig configuration))
                return;

            foreach (string mappingKey in configuration.GetMappingKeys())
            {
                VDMapping currentMapping = configuration.GetCurrentMapping(mappingKey);
                if (currentMapping.Version >= 2)
                    continue;
                // Each old mapping gets its own default config instance, which is disposed right
                // after the merge.
                IVDEndpointConfig endpointConfig = EngineServices.CreateEndpointConfig(a_vdirGuid, config.EndpointType);
                UpdateEndpointMappingToV2(currentMapping, endpointConfig);
                ((IVDEndpointAdminConfig)endpointConfig).Dispose();
            }
        }

        /*
         * Vorsicht ist beim Zugriff am AtlasDB-ConfigNetObjectMapping bzw. AtlasDB-ProxyNetObjectMapping erforderlich.
         * Verändert man diese, nachdem sie serialisiert worden sind, befinden sie sich im folgenden Zustand.
         * m_objTypeName.Length = m_object.Length   und m_objTypeName.Length ungleich m_mapping.Length
         * Man kann nicht hingehen, nachdem man eine Map verändert hat, gleich den restlichen Quelltext auszu-
         * führen, der bei der Serialisierung, AddConfiguration, ModifyConfiguration, BeginAddAdapter oder Begin-
         * ModifyAdapter des vizueller Studio aufgerufen wird, in der Hoffnung, noch über die Änderung der Map 
         * verfügen kann. Grund: Sie ist im serialisierten Zustand.
         * Lediglich, wenn man GetCurrentMapping aufruft, ist sie auch verändert. Darum bitte nach Änderung der Map 
         * die Serialisierung vornehmen, damit die Serialization.Mapping bzw. Serialization.Proxie auch wirklich mit dem aktuellen Stand der Map 
         * übereinstimmt.*/
        private void UpdateEndpointMappingToV2(VDMapping a_mappingToUpdate, IVDEndpointConfig a_defaultEndpointConfig)
        {
            if (!(a_defaultEndpointConfig is IVDMappingAdminConfig config))
                return;

            if (a_mappingToUpdate == null || a_mappingToUpdate.Version >= 2)
                return;

            // As for adapters, the version is set before the default lookup, so a mapping without
            // a default is still marked as version 2.
            a_mappingToUpdate.Version = 2;

            VDMapping defaultMapping = config.GetDefaultMapping(a_mappingToUpdate.Name);
            if (defaultMapping == null)
                return;

            // The same seven entry keys as the adapter migration, added only where missing.
            if (!a_mappingToUpdate.ContainsMappingEntry("adapterClassification"))
            {
                if (defaultMapping.TryGetMappingEntry("adapterClassification", out VDMappingEntry adapterClassification))
                    a_mappingToUpdate.AddMappingEntry(adapterClassification);
            }

            if (!a_mappingToUpdate.ContainsMappingEntry("priority"))
            {
                if (defaultMapping.TryGetMappingEntry("priority", out VDMappingEntry priority))
                    a_mappingToUpdate.AddMappingEntry(priority);
            }

            if (!a_mappingToUpdate.ContainsMappingEntry("fuzzyMatch"))
            {
                if (defaultMapping.TryGetMappingEntry("fuzzyMatch", out VDMappingEntry fuzzyMatch))
                    a_mappingToUpdate.AddMappingEntry(fuzzyMatch);
            }

            if (!a_mappingToUpdate.ContainsMappingEntry("aggregatedMatch"))
            {
                if (defaultMapping.TryGetMappingEntry("aggregatedMatch", out VDMappingEntry aggregatedMatch))
                    a_mappingToUpdate.AddMappingEntry(aggregatedMatch);
            }

            if (!a_mappingToUpdate.ContainsMappingEntry("iconIndex"))
            {
                if (defaultMapping.TryGetMappingEntry("iconIndex", out VDMappingEntry iconIndex))
                    a_mappingToUpdate.AddMappingEntry(iconIndex);
            }

            if (!a_mappingToUpdate.ContainsMappingEntry("hasPhoto"))
            {
                if (defaultMapping.TryGetMappingEntry("hasPhoto", out VDMappingEntry hasPhotoKey))
                    a_mappingToUpdate.AddMappingEntry(hasPhotoKey);
            }

            if (!a_mappingToUpdate.ContainsMappingEntry("jpegPhoto"))
            {
                if (defaultMapping.TryGetMappingEntry("jpegPhoto", out VDMappingEntry jpegPhoto))
                    a_mappingToUpdate.AddMappingEntry(jpegPhoto);
            }
        }

        #endregion migration

        #region IVDConfig Members

        /// <summary>
        /// The version of this interface.
        /// </summary>
        /// <returns>The version of this interface.</returns>
        public int GetInterfaceVersion()
        {
            return InterfaceVersionNumber;
        }

        public ATProductCALBEREL Product
        {
            get { return m_productInfo.GetInstalledProduct(); }
        }

        /// <summary>
        /// Returns mode for licensing
        /// </summary>
        public VDLicensedMode LicensedMode
        {
            // The backing field lets reads and writes avoid the license checks that
            // CheckLicensedMode performs.
            get { return m_vdlicensedMode; }
            private set
            {
                // The engine is notified only on an actual change, so assigning the same mode
                // twice costs nothing.
                if (m_vdlicensedMode != value)
                {
                    m_vdlicensedMode = value;

                    // This uses EngineServices, so a mode change made before the engine can be
                    // loaded depends on the loader returning an engine.
                    EngineServices.SetLicenseMode(value);
                }
            }
        }
        /// <summary>
        /// Use member instead of property to prohibit inifite loop by calling CheckLicensedMode()
        /// </summary>
        private VDLicensedMode m_vdlicensedMode;

        /// <summary>
        /// Returns the maximum adapter count.
        /// </summary>
        public int MaxAdapterCount
        {
            get
            {
                return m_maxAdapterCount;
            }
            private set
            {
                // As with LicensedMode, an unchanged count is not passed to the engine again.
                if (m_maxAdapterCount != value)
                {
                    m_maxAdapterCount = value;

                    EngineServices.SetMaxAdapterCount(value);
                }
            }
        }

        /// <summary>
        /// Use member instead of property to prohibit inifite loop by calling CheckLicensedMode()
        /// </summary>
        private int m_maxAdapterCount; 

        /// <summary>
        /// Create and store the database configuration addressed by name
        /// </summary>
        /// <param name="name">addressed by name</param>
        /// <returns></returns>
        public ATGuid AddVDir(string name)
        {
            // Every public member below logs the original exception and rethrows it wrapped in
            // VDGeneralException. This includes its own argument and engine-state checks.
            try
            {
                if (string.IsNullOrEmpty(name))
                    throw new ArgumentNullException("name");

                // Configuration changes are allowed only against an activated engine.
                if (EngineServices.State != VDEngineState.VDES_Activated)
                    throw new VDEngineNotStartedException();

                Log.Common.LOG_DEBUGHIGH("CALBEREL.Atlas.VDir.VDConfig.AddVDir", "Adding XPhone Connect Directory '{0}'.", name);

                VDDirectorySerial config = new VDDirectorySerial(name);
                // The database record is written before the engine is told. A failing engine call
                // leaves the directory stored.
                m_dbServices.AddVDir(config);
                EngineServices.AddVDir(config);

                return config.Guid;
            }
            catch (Exception ex)
            {
                Log.Common.LOG_ERROR("CALBEREL.Atlas.VDir.VDConfig.AddVDir", ex);
                throw new VDGeneralException(ex);
            }
        }

        /// <summary>
        /// Renames the database configuration addressed by guid.
        /// </summary>
        /// <param name="a_vdGuid">The guid of a XPhone Connect Directory.</param>
        /// <param name="a_newName">The new name.</param>
        public void RenameVDir(ATGuid a_vdGuid, string a_newName)
        {
            try
            {
                if (string.IsNullOrEmpty(a_newName))
                    throw new ArgumentNullException("a_newName");

                if (EngineServices.State != VDEngineState.VDES_Activated)
                    throw new VDEngineNotStartedException();

                Log.Common.LOG_DEBUGHIGH("CALBEREL.Atlas.VDir.VDConfig.RenameVDir", "Renaming XPhone Connect Directory to '{0}'.", a_newName);

                // Rename is applied to the database first, then to the engine.
                m_dbServices.RenameVDir(a_vdGuid, a_newName);
                EngineServices.RenameVDir(a_vdGuid, a_newName);
            }
            catch (Exception ex)
            {
                Log.Common.LOG_ERROR("CALBEREL.Atlas.VDir.VDConfig.RenameVDir", ex);
                throw new VDGeneralException(ex);
            }
        }

        /// <summary>
        /// Removes and deletes all VirtualDirectory configurations
        /// </summary>
        /// <returns></returns>
        public void RemoveVDir(ATGuid a_vdGuid)
        {
            try
            {
                if (EngineServices.State != VDEngineState.VDES_Activated)
                    throw new VDEngineNotStartedException();

                // Removal is applied to the database first, then to the engine.
                m_dbServices.RemoveVDir(a_vdGuid);
                EngineServices.RemoveVDir(a_vdGuid);
            }
            catch (Exception ex)
            {
                Log.Common.LOG_ERROR("CALBEREL.Atlas.VDir.VDConfig.RemoveVDir", ex);
                throw new VDGeneralException(ex);
            }
        }

        /// <summary>
        /// Gets a list of available VirtualDirectory configuration guids
        /// </summary>
        /// <returns></returns>
        public ATGuidCollection GetVDirGuids()
        {
            try
            {
                // Reads go straight to the database and need no activated engine.
                return m_dbServices.GetVDirGuids();
            }
            catch (Exception ex)
            {
                Log.Common.LOG_ERROR("CALBEREL.Atlas.VDir.VDConfig.GetVDirGuids", ex);
                throw new VDGeneralException(ex);
            }
        }

        /// <summary>
        /// Gets a list of available VirtualDirectory configuration names.
        /// </summary>
        /// <returns></returns>
        public StringCollection GetVDirNames()
        {
            try
            {
                return m_dbServices.GetVDirNames();
            }
            catch (Exception ex)
            {
                Log.Common.LOG_ERROR("CALBEREL.Atlas.VDir.VDConfig.GetVDirNames", ex);
                throw new VDGeneralException(ex);
            }
        }

        /// <summary>
        /// Gets the guid from database configuration addressed by name
        /// </summary>
        /// <returns></returns>
        public ATGuid GetVDirGuid(string name)
        {
            try
            {
                return m_dbServices.GetVDirGuid(name);
            }
            catch (Exception ex)
            {
                Log.Common.LOG_ERROR("CALBEREL.Atlas.VDir.VDConfig.GetVDirGuid", ex);
                throw new VDGeneralException(ex);
            }
        }

        public string GetVDirName(ATGuid vdirId)
        {
            try
            {
                return m_dbServices.GetVDirName(vdirId);
            }
            catch (Exception ex)
            {
                Log.Common.LOG_ERROR("CALBEREL.Atlas.VDir.VDConfig.GetVDirName", ex);
                throw new VDGeneralException(ex);
            }
        }

        /// <summary>
        /// Gets resources from the container of vdGuid.
        /// </summary>
        /// <param name="a_vdGuid"></param>
        /// <returns></returns>
        public VDConfigSchema GetVDirSchema(ATGuid a_vdGuid)
        {
            try
            {
                // The schema call is made without the activation check used elsewhere.
                return EngineServices.GetVDirSchema(a_vdGuid);
            }
            catch (Exception ex)
            {
                Log.Common.LOG_ERROR("CALBEREL.Atlas.VDir.VDConfig.GetVDirSchema", ex);
                throw new VDGeneralException(ex);
            }
        }

        public VDResult<string, VDResultError> TryRegisterTenant(string accessToken, string companyName, string companyAddress, string adminName, string adminEmail)
        {
            try
            {
                if (EngineServices.State != VDEngineState.VDES_Activated)
                    throw new VDEngineNotStartedException();

                return EngineServices.TryRegisterTenant(accessToken, companyName, companyAddress, adminName, adminEmail);
            }
            catch (Exception ex)
            {
                Log.Common.LOG_ERROR("CALBEREL.Atlas.VDir.VDConfig.TryRegisterTenant", ex);
                throw new VDGeneralException(ex);
            }
        }

        public VDResult<string, VDResultError> TryUnregisterTenant(string accessToken)
        {
            try
            {
                if (EngineServices.State != VDEngineState.VDES_Activated)
                    throw new VDEngineNotStartedException();

                return EngineServices.TryUnregisterTenant(accessToken);
            }
            catch (Exception ex)
            {
                Log.Common.LOG_ERROR("CALBEREL.Atlas.VDir.VDConfig.TryUnregisterTenant", ex);
                throw new VDGeneralException(ex);
            }
        }

        public VDResult<VDTenantRegistrationState> GetRegistrationState()
        {
            try
            {
                if (EngineServices.State != VDEngineState.VDES_Activated)
                    throw new VDEngineNotStartedException();

                return EngineServices.GetRegistrationState();
            }
            catch (Exception ex)
            {
                Log.Common.LOG_ERROR("CALBEREL.Atlas.VDir.VDConfig.GetRegistrationState", ex);
                throw new VDGeneralException(ex);
            }
        }

        public VDResult<VDCloudLicenseInfo> GetCloudLicenseInfo(bool forceRefresh)
        {
            try
            {
                // No activation check is made here, because the license code calls this during
                // startup, before the engine is activated.
                return EngineServices.GetCloudLicenseInfo(forceRefresh);
            }
            catch (Exception ex)
            {
                Log.Common.LOG_ERROR("CALBEREL.Atlas.VDir.VDConfig.GetCloudLicenseInfo", ex);
                throw new VDGeneralException(ex);
            }
        }

        public VDResult<string, VDResultError> GetCloudConnectionState()
        {
            try
            {
                return EngineServices.GetCloudConnectionState();
            }
            catch (Exception ex)
            {
                Log.Common.LOG_ERROR("CALBEREL.Atlas.VDir.VDConfig.GetCloudConnectionState", ex);
                throw new VDGeneralException(ex);
            }
        }

        public VDM365AppConfig GetVDirM365Config(ATGuid a_vdGuid)
        {
            try
            {
                return m_dbServices.GetVDirM365Config(a_vdGuid);
            }
            catch (Exception ex)
            {
                Log.Common.LOG_ERROR("CALBEREL.Atlas.VDir.VDConfig.GetVDirM365Config", ex);
                throw new VDGeneralException(ex);
            }
        }

        public void SetVDirM365Config(ATGuid a_vdGuid, VDM365AppConfig a_appConfig)
        {
            try
            {
                m_dbServices.SetVDirM365Config(a_vdGuid, a_appConfig);
            }
            catch (Exception ex)
            {
                Log.Common.LOG_ERROR("CALBEREL.Atlas.VDir.VDConfig.SetVDirM365Config", ex);
                throw new VDGeneralException(ex);
            }
        }

        public ATOperationResult<VDM365AppPermissions> GetM365AppPermissions(VDM365AppConfig a_appConfig)
        {
            try
            {
                if (EngineServices.State != VDEngineState.VDES_Activated)
                    throw new VDEngineNotStartedException();

                return EngineServices.GetM365AppPermissions(a_appConfig);
            }
            catch (Exception ex)
            {
                Log.Common.LOG_ERROR("CALBEREL.Atlas.VDir.VDConfig.GetM365AppPermissions", ex);
                throw new VDGeneralException(ex);
            }
        }

        public VDResult<string, VDResultError> GetVDirLicenseUrl()
        {
            try
            {
                if (EngineServices.State != VDEngineState.VDES_Activated)
                    throw new VDEngineNotStartedException();

                return EngineServices.GetVDirLicenseUrl();
            }
            catch (Exception ex)
            {
                Log.Common.LOG_ERROR("CALBEREL.Atlas.VDir.VDConfig.GetVDirLicenseUrl", ex);
                throw new VDGeneralException(ex);
            }
        }

        public void ReportVDirInfo()
        {
            try
            {
                // Init calls this and ignores the resulting VDGeneralException, so a report before
                // activation only leaves an error in the log.
                if (EngineServices.State != VDEngineState.VDES_Activated)
                    throw new VDEngineNotStartedException();

                // The version is trimmed of trailing ".0" groups before it is reported.
                string vdirVersion = GetVersion();

                EngineServices.ReportVDirInfo(vdirVersion, Product);
            }
            catch (Exception ex)
            {
                Log.Common.LOG_ERROR("CALBEREL.Atlas.VDir.VDConfig.ReportVDirInfo", ex);
                throw new VDGeneralException(ex);
            }
        }

        /// <summary>
        /// Returns true if collection of defined vdirs can be read
        /// </summary>
        public bool MayReadVDir
        {
            get { return true; }
        }

        /// <summary>
        /// Returns true if collection of defined vdirs can be extended by new items
        /// </summary>
        public bool MayCreateVDir
        {
            get { return true; }
        }

        /// <summary>
        /// Returns true if collection of defined vdirs can be modified
        /// </summary>
        public bool MayModifyVDir
        {
            get { return true; }
        }

        /// <summary>
        /// Returns true if collection of defined vdirs can be reduced by existing items
        /// </summary>
        public bool MayDeleteVDir
        {
            get { return true; }
        }

        /// <summary>
        /// Create adapter
        /// </summary>
        /// <param name="a_vdGuid">The guid of a XPhone Connect Directory.</param>
        /// <param name="a_type"></param>
        /// <returns></returns>
        public ATGuid CreateAdapter(ATGuid a_vdGuid, string a_type)
        {
            try
            {
                if (EngineServices.State != VDEngineState.VDES_Activated)
                    throw new VDEngineNotStartedException();

                Log.Common.LOG_DEBUGHIGH(
                    "CALBEREL.Atlas.VDir.VDConfig.CreateAdapter",
                    "Creating Adapter of type '{0}'.", a_type);

                // The engine creates only a config object here. Nothing is stored until
                // SaveAdapter is called with the returned guid.
                IVDAdapterConfig adapterConfig = EngineServices.CreateAdapterConfig(a_vdGuid, a_type);

                if (adapterConfig == null)
                {
                    Log.Common.LOG_ERROR(
                        "CALBEREL.Atlas.VDir.VDConfig.CreateAdapter",
                        VDirSrvResX.Ids_VDObjectCouldNotBeCreated("IVDAdapterConfig", a_type));
                    // An empty guid signals failure to the caller instead of an exception.
                    return ATGuid.EmptyGuid();
                }

                // Get proxy type
                string proxyType = adapterConfig.GetProxyType();

                // Create proxy
                VDAdapterConfigProxyBase proxy = ProxyFactory.CreateAdapterConfigProxy(proxyType);
                if (proxy == null)
                {
                    Log.Common.LOG_ERROR(
                        "CALBEREL.Atlas.VDir.VDConfig.CreateAdapter",
                        VDirSrvResX.Ids_VDObjectCouldNotBeCreated("VDAdapterConfigProxyBase", proxyType));
                    return ATGuid.EmptyGuid();
                }

                proxy.AssignAdapterConfig(adapterConfig);

                // store in proxy
                lock (m_syncRoot)
                {
                    // The returned guid is the key that SaveAdapter, ActivateAdapter and the other
                    // calls use to find this unsaved config in m_configProxies.
                    m_configProxies[proxy.Guid] = proxy;
                }

                return proxy.Guid;
            }
            catch (Exception ex)
            {
                Log.Common.LOG_ERROR("CALBEREL.Atlas.VDir.VDConfig.CreateAdapter", ex);
                throw new VDGeneralException(ex);
            }
        }

        /// <summary>
        /// Add new or modifies an existing adapter configuration to the given XPhone Connect Directory.
        /// </summary>
        /// <param name="a_vdGuid">The guid of a XPhone Connect Directory.</param>
        /// <param name="a_adapterGuid">The adapter to store.</param>
        public void SaveAdapter(ATGuid a_vdGuid, ATGuid a_adapterGuid)
        {
            try
            {
                if (EngineServices.State != VDEngineState.VDES_Activated)
                    throw new VDEngineNotStartedException();

                // A guid that is neither cached nor known to the engine yields null and ends with
                // an ArgumentException.
                VDAdapterConfigProxyBase proxy = GetAdapterAdminConfig(a_vdGuid, a_adapterGuid) as VDAdapterConfigProxyBase;
                if (proxy == null)
                {
                    throw new ArgumentException("a_adapterGuid");
                }
                Log.Common.LOG_DEBUGHIGH(
                    "CALBEREL.Atlas.VDir.VDConfig.SaveAdapter",
                    "Saving Adapter '{0}'.", proxy.Name);

                IVDAdapterConfig adapterConfig = proxy.GetAdapterConfig();
                VDAdapterSerial adapter = adapterConfig.GetConfiguration();
                IVDAdapter adapterInstance = proxy.GetAdapter();
                // A proxy without an adapter instance means the adapter was never saved. It is
                // stored, created on the engine and attached to the proxy, so the next save takes
                // the modify path.
                if (adapterInstance == null)
                {
                    m_dbServices.AddAdapter(a_vdGuid, adapter);
                    adapterInstance = EngineServices.CreateAdapter(a_vdGuid, adapter);
                    proxy.AssignAdapter(adapterInstance);
                }
                else
                {
                    // The old record is read before the write, so it can restore the database if
                    // the engine rejects the change.
                    VDAdapterSerial oldAdapter = m_dbServices.GetAdapter(a_vdGuid, adapter.Guid);

                    // Prohibit to store inappropriate changes due to direct acl editing.
                    if (LicensedMode <= VDLicensedMode.Personal)
                    {
                        // At Personal or lower, ACL edits are discarded and the stored ACL is
                        // kept.
                        adapter.Acl = oldAdapter.Acl;
                    }

                    // The database is written before the engine so the rollback below has
                    // something to undo. If ModifyAdapter throws, the old record is written back
                    // and the error rethrown.
                    m_dbServices.ModifyAdapter(a_vdGuid, adapter);

                    try
                    {
                        adapterConfig.ModifyAdapter();
                    }
                    catch
                    {
                        m_dbServices.ModifyAdapter(a_vdGuid, oldAdapter);
                        throw;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Common.LOG_ERROR("CALBEREL.Atlas.VDir.VDConfig.SaveAdapter", ex);
                throw new VDGeneralException(ex);
            }
        }

        /// <summary>
        /// Removes an existing adapter from the given XPhone Connect Directory.
        /// </summary>
        /// <param name="a_vdGuid">The guid of a XPhone Connect Directory.</param>
        /// <param name="adapterGuid">The adapter to remove.</param>
        public void RemoveAdapter(ATGuid a_vdGuid, ATGuid adapterGuid)
        {
            try
            {
                if (EngineServices.State != VDEngineState.VDES_Activated)
                    throw new VDEngineNotStartedException();

                VDAdapterConfigProxyBase proxy = GetAdapterAdminConfig(a_vdGuid, adapterGuid) as VDAdapterConfigProxyBase;
                if (proxy == null)
                {
                    throw new ArgumentException("a_adapterGuid");
                }
                // Removals are logged as audit events, while other changes use debug logging.
                Log.Common.LOG_INFO(
                    ATLogEventType.Audit,
                    "CALBEREL.Atlas.VDir.VDConfig.RemoveAdapter",
                    "Removing Adapter - Id: '{0}' DisplayName: '{1}'.",
                    proxy.Name,
                    string.IsNullOrEmpty(proxy.DisplayName) ? string.Empty : proxy.DisplayName);

                // Order: the database first, then the engine, then the proxy. Proxy deletion
                // errors are swallowed, so the cache entry is dropped even if Delete fails.
                m_dbServices.RemoveAdapter(a_vdGuid, adapterGuid);
                EngineServices.RemoveAdapter(a_vdGuid, adapterGuid);
                DeleteAdapterConfigProxySafe(proxy);
                lock (m_syncRoot)
                {
                    m_configProxies.Remove(adapterGuid);
                }
            }
            catch (Exception ex)
            {
                Log.Common.LOG_ERROR("CALBEREL.Atlas.VDir.VDConfig.RemoveAdapter", ex);
                throw new VDGeneralException(ex);
            }
        }

        /// <summary>
        /// Never throws: errors from Delete are only logged, so a cleanup failure cannot undo a
        /// completed removal.
        /// </summary>
        protected void DeleteAdapterConfigProxySafe(VDAdapterConfigProxyBase a_configProxy)
        {
            try
            {
                if (a_configProxy != null)
                {
                    a_configProxy.Delete();
                }
            }
            catch (Exception ex)
            {
                ((IATLog)Log.Common).ERROR(ex);
            }
        }

        /// <summary>
        /// Gets the adapter from the configuration
        /// </summary>
        /// <param name="a_adapterGuid"></param>
        /// <returns></returns>
        public IVDAdapterAdmin GetAdapter(ATGuid a_vdGuid, ATGuid a_adapterGuid)
        {
            try
            {
                if (EngineServices.State != VDEngineState.VDES_Activated)
                    throw new VDEngineNotStartedException();

                // The engine returns null for unknown guids, which is logged and returned as null
                // rather than thrown.
                IVDAdapter adapter = EngineServices.GetAdapter(a_vdGuid, a_adapterGuid);

                if (adapter == null)
                {
                    Log.Common.LOG_ERROR(
                        "CALBEREL.Atlas.VDir.VDConfig.GetAdapter",
                        VDirSrvResX.Ids_VDObjectCouldNotBeCreated("IVDAdapter", a_adapterGuid.ToString()));
                    return null;
                }

                // Get proxy type
                string proxyType = adapter.GetProxyType();

                // Create proxy
                VDAdapterProxyBase proxy = ProxyFactory.CreateAdapterProxy(proxyType);
                if (proxy == null)
                {
                    Log.Common.LOG_ERROR(
                        "CALBEREL.Atlas.VDir.VDConfig.GetAdapter",
                        VDirSrvResX.Ids_VDObjectCouldNotBeCreated("VDAdapterProxyBase", proxyType));
                    return null;
                }

                proxy.AssignAdapter(adapter);

                return proxy;
            }
            catch (Exception ex)
            {
                // Failures here are logged at debug level only, because GetAdapterAdminConfig
                // probes with this call and treats a failure as "no such adapter".
                Log.Common.LOG_DEBUG("CALBEREL.Atlas.VDir.VDConfig.GetAdapter", ex);
                throw new VDGeneralException(ex);
            }
        }

        /// <summary>
        /// Gets a collection of adapter configuration Guids belonging to the given XPhone Connect Directory.
        /// </summary>
        /// <param name="a_vdGuid">The guid of a XPhone Connect Directory.</param>
        /// <returns>A ATGuidCollection containing the adapter configuration Guids of the given XPhone Connect Directory.</returns>
        public ATGuidCollection GetAdapterGuids(ATGuid a_vdGuid)
        {
            try
            {
                ATGuidCollection adapterGuids = new ATGuidCollection();

                // Guids come from the database, so adapters that failed to load into the engine
                // are still listed.
                foreach (VDAdapterSerial adapter in m_dbServices.GetAdapters(a_vdGuid))
                {
                    adapterGuids.Add(adapter.Guid);
                }

                return adapterGuids;
            }
            catch (Exception ex)
            {
                Log.Common.LOG_ERROR("CALBEREL.Atlas.VDir.VDConfig.GetAdapterGuids", ex);
                throw new VDGeneralException(ex);
            }
        }

        /// <summary>
        /// Gets the list of available adapter pluggins
        /// </summary>
        /// <returns></returns>
        public ArrayList GetAdapterTypes()
        {
            try
            {
                return EngineServices.GetAdapterTypesEx(Log.Common);
            }
            catch (Exception ex)
            {
                Log.Common.LOG_ERROR("CALBEREL.Atlas.VDir.VDConfig.GetAdapterTypes", ex);
                throw new VDGeneralException(ex);
            }
        }

        /// <summary>
        /// Returns true if collection of defined Adapters can be read
        /// </summary>
        public bool MayReadAdapter
        {
            get { return true; }
        }

        /// <summary>
        /// Returns true if collection of defined Adapters can be extended by new items
        /// </summary>
        public bool MayCreateAdapter
        {
            get { return true; }
        }

        /// <summary>
        /// Returns true if collection of defined Adapters can be modified
        /// </summary>
        public bool MayModifyAdapter
        {
            get { return true; }
        }

        /// <summary>
        /// Returns true if collection of defined Adapters can be reduced by existing items
        /// </summary>
        public bool MayDeleteAdapter
        {
            get { return true; }
        }

        /// <summary>
        /// Gets the license count of the available license counts
        /// </summary>
        /// <returns></returns>
        public ArrayList GetAdapterLicenseInfos()
        {
            try
            {
                ArrayList result = new ArrayList();

                foreach (VDAdapterDescription description in EngineServices.GetAdapterTypesEx(Log.Common))
                {
                    result.Add(new VDAdapterLicenseInfo(description.Type, true));
                }

                // At Personal or lower, the listed adapter types are reported as unlicensed. All
                // other types stay licensed.
                if (LicensedMode <= VDLicensedMode.Personal)
                {
                    foreach (VDAdapterLicenseInfo info in result)
                    {
                        if (info.Type == "MSCRM" || info.Type == "NAVISION" || info.Type == "MAPICF" || info.Type == "AD" ||
                            info.Type == "LDAP" || info.Type == "GOOGLE_PRIVATE" || info.Type == "NOTES_PUBLIC" || info.Type == "NOTES_PRIVATE")
                        {
                            info.IsLicensed = false;
                        }
                    }
                }

                return result;
            }
            catch (Exception ex)
            {
                Log.Common.LOG_ERROR("CALBEREL.Atlas.VDir.VDConfig.GetAdapterLicenseInfos", ex);
                throw new VDGeneralException(ex);
            }
        }

        /// <summary>
        /// Activate given adapter.
        /// </summary>
        /// <param name="a_vdGuid"></param>
        /// <param name="a_adapterGuid"></param>
        public void ActivateAdapter(ATGuid a_vdGuid, ATGuid a_adapterGuid)
        {
            try
            {
                if (EngineServices.State != VDEngineState.VDES_Activated)
                    throw new VDEngineNotStartedException();

                VDAdapterConfigProxyBase proxy = GetAdapterAdminConfig(a_vdGuid, a_adapterGuid) as VDAdapterConfigProxyBase;
                if (proxy == null)
                {
                    throw new ArgumentException("a_adapterGuid");
                }

                Log.Common.LOG_DEBUGHIGH(
                    "CALBEREL.Atlas.VDir.VDConfig.ActivateAdapter",
                    "Activating Adapter '{0}'.", proxy.Name);

                // The proxy lookup only validates the guid, because the engine call itself takes
                // the guids.
                EngineServices.ActivateAdapter(a_vdGuid, a_adapterGuid);
            }
            catch (Exception ex)
            {
                Log.Common.LOG_ERROR("CALBEREL.Atlas.VDir.VDConfig.ActivateAdapter", ex);
                throw new VDGeneralException(ex);
            }
        }

        /// <summary>
        /// Deactivate given adapter.
        /// </summary>
        /// <param name="a_vdGuid"></param>
        /// <param name="a_adapterGuid"></param>
        public void DeactivateAdapter(ATGuid a_vdGuid, ATGuid a_adapterGuid)
        {
            try
            {
                if (EngineServices.State != VDEngineState.VDES_Activated)
                    throw new VDEngineNotStartedException();

                VDAdapterConfigProxyBase proxy = GetAdapterAdminConfig(a_vdGuid, a_adapterGuid) as VDAdapterConfigProxyBase;
                if (proxy == null)
                {
                    throw new ArgumentException("a_adapterGuid");
                }

                Log.Common.LOG_DEBUGHIGH(
                    "CALBEREL.Atlas.VDir.VDConfig.DeactivateAdapter",
                    "Deactivating Adapter '{0}'.", proxy.Name);

                EngineServices.DeactivateAdapter(a_vdGuid, a_adapterGuid);
            }
            catch (Exception ex)
            {
                Log.Common.LOG_ERROR("CALBEREL.Atlas.VDir.VDConfig.DeactivateAdapter", ex);
                throw new VDGeneralException(ex);
            }
        }

        /// <summary>
        /// Creates a config object importing the serailized object passed by a xml-string.
        /// </summary>
        /// <param name="a_vdGuid"></param>
        /// <param name="a_configXml"></param>
        /// <returns></returns>
        public ATGuid ImportAdapterConfig(ATGuid a_vdGuid, string a_configXml)
        {
            try
            {
                if (EngineServices.State != VDEngineState.VDES_Activated)
                    throw new VDEngineNotStartedException();

                // The engine builds a config object from the XML, and nothing is stored until it
                // is saved.
                IVDAdapterConfig config = EngineServices.ImportAdapterConfig(a_vdGuid, a_configXml);

                if (config == null)
                {
                    Log.Common.LOG_ERROR(
                        "CALBEREL.Atlas.VDir.VDConfig.ImportAdapterConfig",
                        VDirSrvResX.Ids_VDObjectCouldNotBeCreated("IVDAdapterAdminConfig", a_configXml));
                    return ATGuid.EmptyGuid();
                }

                // The imported config is upgraded to version 2 mappings in memory before it is
                // cached, so the next save persists the upgraded form.
                UpdateAdapterConfigToV2(a_vdGuid, config);

                // Get proxy type
                string proxyType = config.GetProxyType();

                // Create proxy
                VDAdapterConfigProxyBase proxy = ProxyFactory.CreateAdapterConfigProxy(proxyType);
                if (proxy == null)
                {
                    Log.Common.LOG_ERROR(
                        "CALBEREL.Atlas.VDir.VDConfig.ImportAdapterConfig",
                        VDirSrvResX.Ids_VDObjectCouldNotBeCreated("VDAdapterConfigProxyBase", proxyType));
                    return ATGuid.EmptyGuid();
                }

                proxy.AssignAdapterConfig(config);

                // store in proxy
                lock (m_syncRoot)
                {
                    // Cached by proxy guid like a newly created config, so the following
                    // SaveAdapter finds it.
                    m_configProxies[proxy.Guid] = proxy;
                }

                return proxy.Guid;
            }
            catch (Exception ex)
            {
                Log.Common.LOG_ERROR("CALBEREL.Atlas.VDir.VDConfig.ImportAdapterConfig", ex);
                throw new VDGeneralException(ex);
            }
        }

        /// <summary>
        /// Update index of given adapter.
        /// </summary>
        /// <param name="a_vdGuid"></param>
        /// <param name="a_adapterGuid"></param>
        public void UpdateAdapterIndex(ATGuid a_vdGuid, ATGuid a_adapterGuid)
        {
            try
            {
                if (EngineServices.State != VDEngineState.VDES_Activated)
                    throw new VDEngineNotStartedException();

                VDAdapterConfigProxyBase proxy = GetAdapterAdminConfig(a_vdGuid, a_adapterGuid) as VDAdapterConfigProxyBase;
                if (proxy == null)
                {
                    throw new ArgumentException("a_adapterGuid");
                }

                Log.Common.LOG_DEBUGHIGH(
                    "CALBEREL.Atlas.VDir.VDConfig.UpdateAdapterIndex",
                    "Updating index for Adapter '{0}'.", proxy.Name);

                EngineServices.UpdateAdapterIndex(a_vdGuid, a_adapterGuid);
            }
            catch (Exception ex)
            {
                Log.Common.LOG_ERROR("CALBEREL.Atlas.VDir.VDConfig.UpdateAdapterIndex", ex);
                throw new VDGeneralException(ex);
            }
        }

        /// <summary>
        /// Create endpoint
        /// </summary>
        /// <param name="a_vdGuid">The guid of a XPhone Connect Directory.</param>
        /// <param name="a_type"></param>
        /// <returns></returns>
        public ATGuid CreateEndpoint(ATGuid a_vdGuid, string a_type)
        {
            try
            {
                if (EngineServices.State != VDEngineState.VDES_Activated)
                    throw new VDEngineNotStartedException();

                Log.Common.LOG_DEBUGHIGH(
                    "CALBEREL.Atlas.VDir.VDConfig.CreateEndpoint",
                    "Creating Endpoint of type '{0}'.", a_type);

                IVDEndpointConfig endpointConfig = EngineServices.CreateEndpointConfig(a_vdGuid, a_type);

                if (endpointConfig == null)
                {
                    Log.Common.LOG_ERROR(
                        "CALBEREL.Atlas.VDir.VDConfig.CreateEndpoint",
                        VDirSrvResX.Ids_VDObjectCouldNotBeCreated("IVDEndpointConfig", a_type));
                    return ATGuid.EmptyGuid();
                }

                // Get proxy type
                string proxyType = endpointConfig.GetProxyType();

                // Create proxy
                VDEndpointConfigProxyBase proxy = ProxyFactory.CreateEndpointConfigProxy(proxyType);
                if (proxy == null)
                {
                    Log.Common.LOG_ERROR(
                        "CALBEREL.Atlas.VDir.VDConfig.CreateEndpoint",
                        VDirSrvResX.Ids_VDObjectCouldNotBeCreated("VDEndpointConfigProxyBase", proxyType));
                    return ATGuid.EmptyGuid();
                }

                // The config is cached under the proxy guid until SaveEndpoint stores it.
                proxy.AssignEndpointConfig(endpointConfig);

                // store in proxy
                lock (m_syncRoot)
                {
                    m_configProxies[proxy.Guid] = proxy;
                }

                return proxy.Guid;
            }
            catch (Exception ex)
            {
                Log.Common.LOG_ERROR("CALBEREL.Atlas.VDir.VDConfig.CreateEndpoint", ex);
                throw new VDGeneralException(ex);
            }
        }

        /// <summary>
        /// Add new or modifies an existing endpoint configuration to the given XPhone Connect Directory.
        /// </summary>
        /// <param name="a_vdGuid">The guid of a XPhone Connect Directory.</param>
        /// <param name="a_endpointGuid"></param>
        public void SaveEndpoint(ATGuid a_vdGuid, ATGuid a_endpointGuid)
        {
            try
            {
                if (EngineServices.State != VDEngineState.VDES_Activated)
                    throw new VDEngineNotStartedException();

                VDEndpointConfigProxyBase proxy = GetEndpointAdminConfig(a_vdGuid, a_endpointGuid) as VDEndpointConfigProxyBase;
                if (proxy == null)
                {
                    throw new ArgumentException("a_endpointConfig");
                }

                Log.Common.LOG_DEBUGHIGH(
                    "CALBEREL.Atlas.VDir.VDConfig.SaveEndpoint",
                    "Saving Endpoint '{0}'.", proxy.Name);

                IVDEndpointConfig endpointConfig = proxy.GetEndpointConfig();
                VDEndpointSerial endpoint = endpointConfig.GetConfiguration();
                // A proxy without an endpoint instance means the endpoint was never saved. It is
                // stored, created on the engine and attached to the proxy.
                IVDEndpoint endpointInstance = proxy.GetEndpoint();
                if (endpointInstance == null)
                {
                    m_dbServices.AddEndpoint(a_vdGuid, endpoint);
                    endpointInstance = EngineServices.CreateEndpoint(a_vdGuid, endpoint);
                    proxy.AssignEndpoint(endpointInstance);
                }
                else
                {
                    // The old record is read first, so it can restore the database if the engine
                    // rejects the change.
                    VDEndpointSerial oldEndpoint = m_dbServices.GetEndpoint(a_vdGuid, endpoint.Guid);

                    // Prohibit to store inappropriate changes due to direct mapping editing.
                    if (LicensedMode <= VDLicensedMode.Personal)
                    {
                        // At Personal or lower, mapping edits are discarded and the stored
                        // mappings are kept.
                        endpoint.Mapping = oldEndpoint.Mapping;
                    }

                    // The database is written before the engine. If ModifyEndpoint throws, the old
                    // record is written back and the error rethrown.
                    m_dbServices.ModifyEndpoint(a_vdGuid, endpoint);

                    try
                    {
                        endpointConfig.ModifyEndpoint();
                    }
                    catch
                    {
                        m_dbServices.ModifyEndpoint(a_vdGuid, oldEndpoint);
                        throw;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Common.LOG_ERROR("CALBEREL.Atlas.VDir.VDConfig.SaveEndpoint", ex);
                throw new VDGeneralException(ex);
            }
        }

        /// <summary>
        /// Removes an existing endpoint from the given XPhone Connect Directory.
        /// </summary>
        /// <param name="a_vdGuid">The guid of a XPhone Connect Directory.</param>
        /// <param name="a_endpointGuid">The endpoint to remove.</param>
        public void RemoveEndpoint(ATGuid a_vdGuid, ATGuid a_endpointGuid)
        {
            try
            {
                if (EngineServices.State != VDEngineState.VDES_Activated)
                    throw new VDEngineNotStartedException();

                VDEndpointConfigProxyBase proxy = GetEndpointAdminConfig(a_vdGuid, a_endpointGuid) as VDEndpointConfigProxyBase;
                if (proxy == null)
                {
                    throw new ArgumentException("a_endpoint");
                }

                Log.Common.LOG_DEBUGHIGH(
                    "CALBEREL.Atlas.VDir.VDConfig.RemoveEndpoint",
                    "Removing Endpoint '{0}'.", proxy.Name);

                // The database comes first, then the engine, then the cache. Unlike adapter
                // removal, no proxy Delete is called.
                m_dbServices.RemoveEndpoint(a_vdGuid, a_endpointGuid);
                EngineServices.RemoveEndpoint(a_vdGuid, a_endpointGuid);
                lock (m_syncRoot)
                {
                    m_configProxies.Remove(a_endpointGuid);
                }
            }
            catch (Exception ex)
            {
                Log.Common.LOG_ERROR("CALBEREL.Atlas.VDir.VDConfig.RemoveEndpoint", ex);
                throw new VDGeneralException(ex);
            }
        }

        /// <summary>
        /// Gets an existing endpoint from the configuration
        /// </summary>
        /// <param name="a_endpointGuid"></param>
        /// <returns></returns>
        public IVDEndpointAdmin GetEndpoint(ATGuid a_vdGuid, ATGuid a_endpointGuid)
        {
            try
            {
                if (EngineServices.State != VDEngineState.VDES_Activated)
                    throw new VDEngineNotStartedException();

                IVDEndpoint endpoint = EngineServices.GetEndpoint(a_vdGuid, a_endpointGuid);

                if (endpoint == null)
                {
                    Log.Common.LOG_ERROR(
                        "CALBEREL.Atlas.VDir.VDConfig.GetEndpoint",
                        VDirSrvResX.Ids_VDObjectCouldNotBeCreated("IVDEndpoint", a_endpointGuid.ToString()));
                    return null;
                }

                // Get proxy type
                string proxyType = endpoint.GetProxyType();

                // Create proxy
                VDEndpointProxyBase proxy = ProxyFactory.CreateEndpointProxy(proxyType);
                if (proxy == null)
                {
                    Log.Common.LOG_ERROR(
                        "CALBEREL.Atlas.VDir.VDConfig.GetEndpoint",
                        VDirSrvResX.Ids_VDObjectCouldNotBeCreated("VDEndpointProxyBase", proxyType));
                    return null;
                }

                proxy.AssignEndpoint(endpoint);

                return proxy;
            }
            catch (Exception ex)
            {
                // Logged at debug level only, because GetEndpointAdminConfig and the access path
                // scan use this call as a probe.
                Log.Common.LOG_DEBUG("CALBEREL.Atlas.VDir.VDConfig.GetEndpoint", ex);
                throw new VDGeneralException(ex);
            }
        }

        /// <summary>
        /// Gets a collection of endpoint configuration Guids belonging to the given XPhone Connect Directory.
        /// </summary>
        /// <param name="a_vdGuid">The guid of a XPhone Connect Directory.</param>
        /// <returns>A ATGuidCollection containing the endpoint configuration Guids of the given XPhone Connect Directory.</returns>
        public ATGuidCollection GetEndpointGuids(ATGuid a_vdGuid)
        {
            try
            {
                ATGuidCollection endpointGuids = new ATGuidCollection();

                // Guids come from the database, so endpoints that failed to load into the engine
                // are still listed.
                foreach (VDEndpointSerial endpoint in m_dbServices.GetEndpoints(a_vdGuid))
                {
                    endpointGuids.Add(endpoint.Guid);
                }

                return endpointGuids;
            }
            catch (Exception ex)
            {
                Log.Common.LOG_ERROR("CALBEREL.Atlas.VDir.VDConfig.GetEndpointGuids", ex);
                throw new VDGeneralException(ex);
            }
        }

        /// <summary>
        /// Gets the list of available endpoint pluggins
        /// </summary>
        /// <returns></returns>
        public ArrayList GetEndpointTypes()
        {
            try
            {
                return EngineServices.GetEndpointTypes();
            }
            catch (Exception ex)
            {
                Log.Common.LOG_ERROR("CALBEREL.Atlas.VDir.VDConfig.GetEndpointTypes", ex);
                throw new VDGeneralException(ex);
            }
        }

        /// <summary>
        /// Returns true if collection of defined Adapters can be read
        /// </summary>
        public bool MayReadEndpoint
        {
            get { return true; }
        }

        /// <summary>
        /// Returns true if collection of defined Adapters can be extended by new items
        /// </summary>
        public bool MayCreateEndpoint
        {
            get { return true; }
        }

        /// <summary>
        /// Returns true if collection of defined Adapters can be modified
        /// </summary>
        public bool MayModifyEndpoint
        {
            get { return true; }
        }

        /// <summary>
        /// Returns true if collection of defined Adapters can be reduced by existing items
        /// </summary>
        public bool MayDeleteEndpoint
        {
            get { return true; }
        }

        /// <summary>
        /// Gets the license count of the available license counts
        /// </summary>
        /// <returns></returns>
        public ArrayList GetEndpointLicenseInfos()
        {
            try
            {
                ArrayList result = new ArrayList();

                // Every endpoint type is reported as licensed, with no mode-dependent restriction
                // as there is for adapters.
                foreach (VDEndpointDescription description in EngineServices.GetEndpointTypes())
                {
                    result.Add(new VDEndpointLicenseInfo(description.Type, true));
                }

                return result;
            }
            catch (Exception ex)
            {
                Log.Common.LOG_ERROR("CALBEREL.Atlas.VDir.VDConfig.GetEndpointLicenseInfos", ex);
                throw new VDGeneralException(ex);
            }
        }

        /// <summary>
        /// Activate given endpoint.
        /// </summary>
        /// <param name="a_vdGuid"></param>
        /// <param name="a_endpointGuid"></param>
        public void ActivateEndpoint(ATGuid a_vdGuid, ATGuid a_endpointGuid)
        {
            try
            {
                if (EngineServices.State != VDEngineState.VDES_Activated)
                    throw new VDEngineNotStartedException();

                VDEndpointConfigProxyBase proxy = GetEndpointAdminConfig(a_vdGuid, a_endpointGuid) as VDEndpointConfigProxyBase;
                if (proxy == null)
                {
                    throw new ArgumentException("a_endpointGuid");
                }

                Log.Common.LOG_DEBUGHIGH(
                    "CALBEREL.Atlas.VDir.VDConfig.ActivateEndpoint",
                    "Activating Endpoint '{0}'.", proxy.Name);

                EngineServices.ActivateEndpoint(a_vdGuid, a_endpointGuid);
            }
            catch (Exception ex)
            {
                Log.Common.LOG_ERROR("CALBEREL.Atlas.VDir.VDConfig.ActivateEndpoint", ex);
                throw new VDGeneralException(ex);
            }
        }

        /// <summary>
        /// Deactivate given endpoint.
        /// </summary>
        /// <param name="a_vdGuid"></param>
        /// <param name="a_endpointGuid"></param>
        public void DeactivateEndpoint(ATGuid a_vdGuid, ATGuid a_endpointGuid)
        {
            try
            {
                if (EngineServices.State != VDEngineState.VDES_Activated)
                    throw new VDEngineNotStartedException();

                VDEndpointConfigProxyBase proxy = GetEndpointAdminConfig(a_vdGuid, a_endpointGuid) as VDEndpointConfigProxyBase;
                if (proxy == null)
                {
                    throw new ArgumentException("a_endpointGuid");
                }

                Log.Common.LOG_DEBUGHIGH(
                    "CALBEREL.Atlas.VDir.VDConfig.DeactivateEndpoint",
                    "Deactivating Endpoint '{0}'.", proxy.Name);

                EngineServices.DeactivateEndpoint(a_vdGuid, a_endpointGuid);
            }
            catch (Exception ex)
            {
                Log.Common.LOG_ERROR("CALBEREL.Atlas.VDir.VDConfig.DeactivateEndpoint", ex);
                throw new VDGeneralException(ex);
            }
        }

        /// <summary>
        /// Creates a config object importing the serailized object passed by a xml-string.
        /// </summary>
        /// <param name="a_vdGuid"></param>
        /// <param name="a_configXml"></param>
        /// <returns></returns>
        public ATGuid ImportEndpointConfig(ATGuid a_vdGuid, string a_configXml)
        {
            try
            {
                if (EngineServices.State != VDEngineState.VDES_Activated)
                    throw new VDEngineNotStartedException();

                IVDEndpointConfig config = EngineServices.ImportEndpointConfig(a_vdGuid, a_configXml);

                if (config == null)
                {
                    Log.Common.LOG_ERROR(
                        "CALBEREL.Atlas.VDir.VDConfig.ImportEndpointConfig",
                        VDirSrvResX.Ids_VDObjectCouldNotBeCreated("IVDEndpointAdminConfig", a_configXml));
                    return ATGuid.EmptyGuid();
                }

                // The imported config is upgraded to version 2 mappings in memory before it is
                // cached.
                UpdateEndpointConfigToV2(a_vdGuid, config);

                // Get proxy type
                string proxyType = config.GetProxyType();

                // Create proxy
                VDEndpointConfigProxyBase proxy = ProxyFactory.CreateEndpointConfigProxy(proxyType);
                if (proxy == null)
                {
                    Log.Common.LOG_ERROR(
                        "CALBEREL.Atlas.VDir.VDConfig.ImportEndpointConfig",
                        VDirSrvResX.Ids_VDObjectCouldNotBeCreated("VDEndpointConfigProxyBase", proxyType));
                    return ATGuid.EmptyGuid();
                }

                proxy.AssignEndpointConfig(config);

                // store in proxy
                lock (m_syncRoot)
                {
                    m_configProxies[proxy.Guid] = proxy;
                }

                return proxy.Guid;
            }
            catch (Exception ex)
            {
                Log.Common.LOG_ERROR("CALBEREL.Atlas.VDir.VDConfig.ImportEndpointConfig", ex);
                throw new VDGeneralException(ex);
            }
        }
        #endregion

        #region IATTConfig Members

        /// <summary>
        /// Creates new dialparam obj. with guids beeing initialized
        /// </summary>
        /// <returns></returns>
        public ATTDialParamObjectSerial GetNewDialParam()
        {
            try
            {
                return DialParamManager.GetNew();
            }
            catch (Exception ex)
            {
                Log.Common.LOG_ERROR("CALBEREL.Atlas.VDir.VDConfig.GetNewDialParam", ex);
                throw new VDGeneralException(ex);
            }
        }

        /// <summary>
        /// Modifies an existing dialparam obj. referenced by the predefined guid.
        /// </summary>
        /// <param name="a_dialParam"></param>
        public void ModifyDialParam(ref ATTDialParamObjectSerial a_dialParam)
        {
            try
            {
                DialParamManager.Modify(ref a_dialParam);
            }
            catch (Exception ex)
            {
                Log.Common.LOG_ERROR("CALBEREL.Atlas.VDir.VDConfig.ModifyDialParam", ex);
                throw new VDGeneralException(ex);
            }
        }

        /// <summary>
        /// Creates new dialparam obj. with blank guid.
        /// </summary>
        /// <param name="a_dialParam">Input/Ouput param.</param>
        public void CreateDialParam(ref ATTDialParamObjectSerial a_dialParam)
        {
            try
            {
                DialParamManager.Create(ref a_dialParam);
            }
            catch (Exception ex)
            {
                Log.Common.LOG_ERROR("CALBEREL.Atlas.VDir.VDConfig.CreateDialParam", ex);
                throw new VDGeneralException(ex);
            }
        }

        /// <summary>
        /// Deletes existing dialparam obj. referenced by the predefined guid.
        /// </summary>
        /// <param name="a_dialParamGuid"></param>
        public void RemoveDialParam(ATGuid a_dialParamGuid)
        {
            try
            {
                DialParamManager.Delete(a_dialParamGuid);
            }
            catch (Exception ex)
            {
                Log.Common.LOG_ERROR("CALBEREL.Atlas.VDir.VDConfig.RemoveDialParam", ex);
                throw new VDGeneralException(ex);
            }
        }

        /// <summary>
        /// Searched for existing dialparam object by guid.
        /// </summary>
        /// <param name="a_dialParamGuid"></param>
        /// <returns>If found - the dialparam object, otherwise "null" </returns>
        public ATTDialParamObjectSerial GetDialParam(ATGuid a_dialParamGuid)
        {
            try
            {
                // Only the first match of the guid query is returned.
                ArrayList dialParams = DialParamManager.Query(ATTDialParamQueryParam.Guid, a_dialParamGuid.ToString());
                if (dialParams != null && dialParams.Count > 0)
                {
                    return dialParams[0] as ATTDialParamObjectSerial;
                }
                return null;
            }
            catch (Exception ex)
            {
                Log.Common.LOG_ERROR("CALBEREL.Atlas.VDir.VDConfig.GetDialParam", ex);
                throw new VDGeneralException(ex);
            }
        }

        /// <summary>
        /// Searches for all existing dialparam objects.
        /// </summary>
        /// <returns>List of found objects, If nothing found, throws an exception</returns>
        public ArrayList GetAllDialParams()
        {
            try
            {
                return DialParamManager.Query(ATTDialParamQueryParam.None, string.Empty);
            }
            catch (Exception ex)
            {
                Log.Common.LOG_ERROR("CALBEREL.Atlas.VDir.VDConfig.GetAllDialParams", ex);
                throw new VDGeneralException(ex);
            }
        }
        #endregion

        #region IATTLicense Members

        /// <summary>
        /// Install XPhone license
        /// </summary>
        /// <param name="a_licenseString"></param>
        public void AddLicensePackage(string a_fileName, string a_licenseString)
        {
            try
            {
                LicenseConfiguration.AddLicensePackage(a_fileName, a_licenseString);
            }
            catch (Exception ex)
            {
                Log.Common.LOG_ERROR("CALBEREL.Atlas.VDir.VDConfig.AddLicensePackage", ex);
                throw new VDGeneralException(ex);
            }
        }

        /// <summary>
        /// Remove XPhone license
        /// </summary>
        /// <param name="a_licenseNumber"></param>
        public void RemoveLicensePackage(string a_licenseNumber)
        {
            try
            {
                LicenseConfiguration.RemoveLicensePackage();
            }
            catch (Exception ex)
            {
                Log.Common.LOG_ERROR("CALBEREL.Atlas.VDir.VDConfig.RemoveLicensePackage", ex);
                throw new VDGeneralException(ex);
            }
        }

        /// <summary>
        /// Get XPhone license
        /// </summary>
        /// <returns></returns>
        
        public ArrayList GetInstalledLicensePackages()
        {
            try
            {
                // The result always wraps the single installed package in a one-element list.
                ATLicensePackage installedLicensePackage = LicenseConfiguration.GetInstalledLicensePackage();

                StringCollection licenseList = new StringCollection();
                foreach (IATLicense license in installedLicensePackage.GetAllProductLicenseElements())
                {
                    licenseList.Add(license.Description);
                }

                return new ArrayList { new VDLicensePackage(installedLicensePackage.LicenseNumber, licenseList) };
            }
            catch (Exception ex)
            {
                Log.Common.LOG_ERROR("CALBEREL.Atlas.VDir.VDConfig.GetInstalledLicensePackages", ex);
                throw new VDGeneralException(ex);
            }
        }

        public VDLicensePackageCbyX GetInstalledLicensePackageCbyX()
        {
            try
            {
                ATLicensePackageCbyX licensePackage = LicenseConfiguration.GetInstalledLicensePackageCbyX();
                return Copy(licensePackage);
            }
            catch (Exception ex)
            {
                Log.Common.LOG_ERROR("CALBEREL.Atlas.VDir.VDConfig.GetInstalledLicensePackageCbyX", ex);
                throw new VDGeneralException(ex);
            }
        }

        private VDLicensePackageCbyX Copy(ATLicensePackageCbyX source)
        {
            VDLicensePackageCbyX destination = new VDLicensePackageCbyX();

            // A product code is added only when both its count and its name are available. Codes
            // missing either are left out without error.
            TryGetData(source, 9,
                data =>
                {
                    destination.Add(data.code, data.name, data.count);
                });


            TryGetData(source, 45,
                data =>
                {
                    destination.Add(data.code, data.name, data.count);
                });

            TryGetData(source, 37,
                data =>
                {
                    destination.Add(data.code, data.name, data.count);
                });


            return destination;
        }

        private void TryGetData(ATLicensePackageCbyX source, int code, Action<(int code, int count, string name)> values)
        {
            // The name is queried only after a successful count lookup, because && short-circuits.
            if (source.TryGetCount(code, out int count) &&
                source.TryGetName(code, out string name))
            {
                values((code, count, name));
            }
        }

   
        /// <summary>
        /// Get Hardware ID
        /// </summary>
        /// <returns></returns>
        public string GetHardwareId()
        {
            try
            {
                return LicenseConfiguration.GetHardwareId();
            }
            catch (Exception ex)
            {
                Log.Common.LOG_ERROR("CALBEREL.Atlas.VDir.VDConfig.GetHardwareId", ex);
                throw new VDGeneralException(ex);
            }
        }

        /// <summary>
        /// Get XPhone license for each product
        /// </summary>
        /// <returns></returns>
        public ArrayList GetProductLicensesInfoList()
        {
            try
            {
                ArrayList result = new ArrayList();

                foreach (ATLicenseProduct product in LicenseConfiguration.GetProductLicensesInfoList())
                {
                    result.Add(new VDProductLicenseListEntry(product.ProductName, (product.LicenseForUsers ? "User" : "System"),
                        product.TotalCount, product.LeasedLicenseCount));
                }

                return result;
            }
            catch (Exception ex)
            {
                Log.Common.LOG_ERROR("CALBEREL.Atlas.VDir.VDConfig.GetProductLicensesInfoList", ex);
                throw new VDGeneralException(ex);
            }
        }
        #endregion

        #region IVDConfigUser Members

        /// <summary>
        /// Gets xphone objects along with icons rooted for a given identifier
        /// </summary>
        /// <param name="a_basePath"></param>
        /// <returns></returns>
        public ArrayList GetAccessPathObjects(IVDAccessPath a_basePath)
        {
            // Delegates to VDConfigUser with this instance as the config source.
            VDConfigUser user = new VDConfigUser();
            return user.GetAccessPathObjects(this, a_basePath);
        }

        public VDWebHelpInfo GetWebHelpInfo()
        {
            // Part of Product Feedback
            return new VDWebHelpInfo() { WebUrl = ATGeneralSettingsManager.Instance.UrlDocumentation };
        }

        /// <summary>
        /// Gets information about activated MapiSupport
        /// </summary>
        /// <returns></returns>
        public bool IsMapiEnabled()
        {
            try
            {
                // Any failure resolving the connector or querying support is treated as "MAPI not
                // enabled".
                var aError = ATObjectFactory.Instance.Resolve<CALBEREL.Atlas.Mapi.IATMapiSupportConnector>(true).Interface.GetMapiSupport();
                Log.Common.TRACE("MapiSupport Enabled: {0} ErrorCode: {1}", aError == (int)ATMapiSupportError.MAPUS_NOERROR, aError);
                return aError == (int)ATMapiSupportError.MAPUS_NOERROR;
            }
            catch (Exception ex)
            {
                Log.Common.ERROR(ex);
                return false;
            }
        }
        #endregion

        /// <summary>
        /// Gets the license warnings for all vdirs, identified by vdir guid.
        /// </summary>
        /// <returns></returns>
        public Dictionary<ATGuid, Dictionary<string, VDLicenseWarning>> GetLicenseWarning()
        {
            // This call has no try/catch, so engine exceptions reach the caller unwrapped.
            return EngineServices.GetLicenseWarning();
        }

        /// <summary>
        /// Get the AppLink config info.
        /// </summary>
        /// <returns></returns>
        public VDAppLinkConfigInfo GetAppLinkConfigInfo()
        {
            try
            {
                // Any exception returns null, including the case where license info has never been
                // computed in this process.
                bool licensed = m_licenseInfo.GetAppLinkLicenseCount() > 0;
                List<string> ids = GetAllApplicationIds();
                return new VDAppLinkConfigInfo(licensed, ids);
            }
            catch (Exception ex)
            {
                Log.Common.WARNING(ex);
                return null;
            }
        }

        /// <summary>
        /// Re-evaluates the licensed mode on demand. Unlike the timer and OnChange paths, this
        /// never restarts the engine.
        /// </summary>
        public VDLicensedMode CheckLicensedMode()
        {
            //
            // Only the server can check the licensed mode
            //
            if (ATProcessInfo.IsClientProcess)
            {
                return LicensedMode;
            }

            try
            {
                if (this.Product == ATProductCALBEREL.CbyX)
                {
                    LicensedMode = GetLicensedModeFromCloudLicense();
                }
                else
                {
                    // A separate one-off license client is used here, not m_licenseServer, so no
                    // extra OnChange handler is attached.
                    ATSingleLicenseClient licenseServer = ATLicenseServices.CreateSingleLicenseClient(CreateLicenseRequestServer());
                    UpdateLicensedMode(licenseServer);
                }

            }
            catch (Exception err)
            {
                Log.Common.LOG_ERROR("CALBEREL.Atlas.VDir.VDConfig.CheckLicensedMode", err);
            }

            // The adapter count is refreshed even when the mode check threw, so the count always
            // matches whatever mode is current.
            MaxAdapterCount = GetMaxAdapterCount();

            RefreshLicenseInfo();

            return LicensedMode;
        }

        public bool VDirEngineRestarted
        {
            get
            {
                // Read-once flag: the getter returns the value and resets it, so one restart is
                // reported to one caller only.
                bool vdirEngineRestarted = m_vdirEngineRestarted;
                m_vdirEngineRestarted = false;
                return vdirEngineRestarted;
            }
            private set
            {
                m_vdirEngineRestarted = value;
            }
        }

        public bool VDirEngineActivated
        {
            get
            {
                // EngineServices is read twice, so each read queries the loader again.
                return  EngineServices != null ? EngineServices.State == VDEngineState.VDES_Activated : false;
            }
        }

        List<string> GetAllApplicationIds()
        {
            HashSet<string> ids = new HashSet<string>();
            // The HashSet removes ids that appear in several directories or in both the configured
            // and default lists.
            foreach (ATGuid vdirGuid in GetVDirGuids())
            {
                // This uses the cached m_engine field, not the EngineServices getter.
                foreach (string id in m_engine.GetConfiguredDbApplicationIds(vdirGuid))
                    ids.Add(id);
                // Some external web client might use old default application ids.
                foreach (string id in m_engine.GetDefaultDbApplicationIds(vdirGuid))
                    ids.Add(id);
            }
            List<string> sorted = ids.ToList();
            // The list is sorted with the default string comparer, so the order is stable for
            // callers.
            sorted.Sort();
            return sorted;
        }

        /// <summary>
        /// Check and create Licenses
        /// </summary>
        void CheckAndCreateLicenses()
        {
            // No license check on client
            if (ATProcessInfo.IsClientProcess)
            {
                // Client processes always run in Personal mode, and no license server is
                // contacted.
                LicensedMode = VDLicensedMode.Personal;
                return;
            }

            // The mode starts at Unlicensed, so any failure below leaves the process unlicensed
            // rather than keeping an older mode.
            LicensedMode = VDLicensedMode.Unlicensed;

            try
            {
                if (this.Product == ATProductCALBEREL.CbyX)
                {
                    LicensedMode = GetLicensedModeFromCloudLicense();
                }
                else
                {
                    // The license client is created once and reused on later calls, so the
                    // OnChange handler is attached only once.
                    m_licenseServer = CreateLicenseServerAndAttachToOnChange(m_licenseServer, CreateLicenseRequestServer);
                    UpdateLicensedMode(m_licenseServer);
                }

            }
            catch (Exception err)
            {
                Log.Common.LOG_ERROR("CALBEREL.Atlas.VDir.VDConfig.CheckAndCreateLicense", err);
            }

            MaxAdapterCount = GetMaxAdapterCount();

            RefreshLicenseInfo();
        }

        private ATSingleLicenseClient CreateLicenseServerAndAttachToOnChange(ATSingleLicenseClient licenseServer, Func<ATLicenseRequest> createLicenseRequest)
        {
            // An existing client is returned unchanged, which keeps this call idempotent.
            if (licenseServer != null)
            {
                return licenseServer;
            }
            licenseServer = ATLicenseServices.CreateSingleLicenseClient(createLicenseRequest());
            // Two minutes, matching the VDConfig timer interval.
            licenseServer.PollCycleInterval = TimeSpan.FromMinutes(2);
            licenseServer.OnChange += new ATDelegateOnChangeSingleLicense(m_licenseVdir_OnChange);
            return licenseServer;
        }

        private ATLicenseRequest CreateLicenseRequestServer()
        {
            return new ATLicenseRequest()
            {
                ProductCode = 9,
                Edition = 0,
                Version = 9,
                UsedBy = ATGuid.EmptyGuid().ToString(),
                ValidTo = ATVersionDateResolver.GetCurrentBuildDate() 
            };
        }


        private bool IsLicenseValid(ATSingleLicenseClient license)
        {
            // Only LS_LICENSED counts as valid, and every other state is treated as unlicensed.
            bool isValidLicense = license.LicenseState == ATSingleLicenseClient.enumLicenseState.LS_LICENSED;
            Log.Common.LOG_DEBUGHIGH("CALBEREL.Atlas.VDir.VDConfig.IsLicenseValid", "isValidLicense is '{0}'.", isValidLicense);
            return isValidLicense;
        }


        /// <summary>
        /// Register a delegate to receive notifications, if the license state changes
        /// </summary>
        /// <param name="a_sender">The ATSingleLicenseClient-object, that raised the event</param>
        /// <param name="a_flags">ATLicenseServices.LicenseChangeFlag.LCF_LICENSE_STATE: the license state has changed</param>
        /// <param name="a_licenseGuid">Guid of the license</param>
        void m_licenseVdir_OnChange(IATLicenseStateClient a_sender, ATLicenseServices.LicenseChangeFlags a_flags, ATGuid a_licenseGuid)
        {
            //
            // Only the server can check the licensed mode
            //
            if (ATProcessInfo.IsClientProcess)
            {
                LicensedMode = VDLicensedMode.Personal;
                return;
            }

            // Same flow as the timer handler, except that this path also sets VDirEngineRestarted.
            // It does not check m_startingEngine.
            VDLicensedMode oldLicensedMode = LicensedMode;

            if (this.Product == ATProductCALBEREL.CbyX)
            {
                LicensedMode = GetLicensedModeFromCloudLicense();
            }
            else
            {
                UpdateLicensedMode(m_licenseServer);
            }

            int oldMaxAdapterCount = MaxAdapterCount;

            MaxAdapterCount = GetMaxAdapterCount();

            // As with the timer, only a lower mode or a lower adapter count forces a restart.
            if (oldMaxAdapterCount > MaxAdapterCount || oldLicensedMode > LicensedMode)
            {
                // We have to restart the engine
                ShutdownEngine();
                StartupEngine(Product, LicensedMode, MaxAdapterCount);
                RefreshLicenseInfo();

                VDirEngineRestarted = true;
            }
        }


        /// <summary>
        /// Get the maximum number of adapters, responding to the licensed count
        /// </summary>
        /// <returns></returns>
        int GetMaxAdapterCount()
        {
            // The result depends on the product. Integrated adds the cloud and file counts, for
            // example 0 + 3 = 3 in Personal mode with no valid cloud license.
            int adapterCount = 0;

            switch (Product)
            {
                case ATProductCALBEREL.Integrated:
                    adapterCount = GetMaxAdapterCountFromCloudLicense() + GetMaxAdapterCountFromLicenseFile(LicensedMode);
                    break;

                case ATProductCALBEREL.CbyX:
                    adapterCount = GetMaxAdapterCountFromCloudLicense();
                    break;

                default:
                    adapterCount = GetMaxAdapterCountFromLicenseFile(LicensedMode);
                    break;
            }

            Log.Common.LOG_DEBUGHIGH("CALBEREL.Atlas.VDir.VDConfig.GetMaxAdapterCount", "MaxAdapterCount is '{0}', LicensedMode is '{1}'.", adapterCount, LicensedMode.ToString());

            return adapterCount;
        }

        int GetMaxAdapterCountFromLicenseFile(VDLicensedMode licensedMode)
        {
            const int VdirLicenseAdapterId = 37;

            // Every mode other than Personal and Licensed also gets 3, because this initial value
            // is kept.
            int adapterCount = 3;

            switch (licensedMode)
            {
                case VDLicensedMode.Personal:
                    adapterCount = 3;
                    break;

                case VDLicensedMode.Licensed:
                    // Licensed mode starts at 10 and adds one for each licensed entry. For
                    // example, 2 licensed entries give 12.
                    adapterCount = 10;

                    ATMultibleLicenseClient mlc = ATLicenseServices.CreateMultipleLicenseClient(
                        new ATLicenseRequest()
                        {
                            ProductCode = VdirLicenseAdapterId,
                            Edition = 1,
                            Version = 9,
                            UsedBy = m_licenseClientGuid.ToString(),
                            ValidTo = ATVersionDateResolver.GetCurrentBuildDate() 
                        });
                    // A missing client or license list leaves the count at 10.
                    if (mlc != null && mlc.Licenses != null)
                    {
                        foreach (ATSingleLicenseClient slc in mlc.Licenses)
                        {
                            if (slc.LicenseState == ATSingleLicenseClient.enumLicenseState.LS_LICENSED)
                            {
                                adapterCount++;
                            }
                        }
                    }
                    break;
            }

            Log.Common.LOG_DEBUGHIGH(
                "CALBEREL.Atlas.VDir.VDConfig.GetMaxAdapterCountFromLicenseFile", 
                "FileLicenseCount is '{0}'.", 
                adapterCount);

            return adapterCount;
        }

        private int GetMaxAdapterCountFromCloudLicense()
        {
            if (ATProcessInfo.IsClientProcess)
                return 0;

            // The fallback is 3 for CbyX and 0 for every other product. It is returned on any
            // failure, on an expired license and on exceptions.
            var adapterCount = 0;
            if (this.Product == ATProductCALBEREL.CbyX)
                adapterCount = 3;

            try
            {
                VDResult<VDCloudLicenseInfo> cloudLicenseInfoResult = GetCloudLicenseInfo(false);
                if (cloudLicenseInfoResult.IsFailure)
                {
                    Log.Common.LOG_ERROR(
                     "CALBEREL.Atlas.VDir.VDConfig.GetMaxAdapterCountFromCloudLicense",
                      cloudLicenseInfoResult.Error);
                    return adapterCount;
                }

                // Expiry is compared in UTC, so LicenseValidUntil is expected to be a UTC time.
                if (cloudLicenseInfoResult.Value.LicenseValidUntil < DateTime.UtcNow)
                {
                    Log.Common.LOG_ERROR(
                     "CALBEREL.Atlas.VDir.VDConfig.GetMaxAdapterCountFromCloudLicense",
                      string.Format("License is not valid. Expiration date is: {0}", cloudLicenseInfoResult.Value.LicenseValidUntil));

                    return adapterCount;
                }

                // A non-CbyX server with an unlicensed cloud license gets no cloud adapters. CbyX
                // instead uses the count the cloud reports.
                if (this.Product != ATProductCALBEREL.CbyX && cloudLicenseInfoResult.Value.LicensedMode == VDLicensedMode.Unlicensed)
                {
                    Log.Common.LOG_DEBUGHIGH(
                    "CALBEREL.Atlas.VDir.VDConfig.GetMaxAdapterCountFromCloudLicense",
                    "CloudLicenseCount is 0, because Server is in '{0}' mode.", this.Product.ToString());
                    
                    return 0;
                }
                            
                adapterCount = cloudLicenseInfoResult.Value.AdapterCount;

                Log.Common.LOG_DEBUGHIGH(
                    "CALBEREL.Atlas.VDir.VDConfig.GetMaxAdapterCountFromCloudLicense",
                    "CloudLicenseCount is '{0}'.", adapterCount);

                return adapterCount;
            }
            catch (Exception ex)
            {
                Log.Common.LOG_ERROR("CALBEREL.Atlas.VDir.VDConfig.GetMaxAdapterCountFromCloudLicense",
                    ex);
            }
            return adapterCount;
        }

        /// <summary>
        /// Client processes keep m_licenseInfo unset, and the engine is told only when it can be
        /// loaded.
        /// </summary>
        void RefreshLicenseInfo()
        {
            try
            {
                if (ATProcessInfo.IsClientProcess)
                    return;

                m_licenseInfo = CreateVDLicenseInfo();

                if (EngineServices != null)
                {
                    EngineServices.SetLicenseInfo(m_licenseInfo);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        VDLicenseInfo CreateVDLicenseInfo()
        {
            // CreateVDLicenseInfo also stores its result in m_licenseInfo, so callers that only
            // use the return value still refresh the cached info.
            IATLicenseConfiguration2 licenseConfig = ATLicenseServices.GetLicenseConfiguration();
            if (licenseConfig != null)
            {
                Dictionary<int, int> productCodeToCount = licenseConfig.GetValidProductCodeToCount();
                // Product codes missing from the dictionary count as zero, and a null license
                // configuration gives all zeros.
                if (!productCodeToCount.TryGetValue(0, out int officeCount))
                    officeCount = 0;
                if (!productCodeToCount.TryGetValue(45, out int appLinkCount))
                    appLinkCount = 0;
                if (!productCodeToCount.TryGetValue(196608, out int officePlusCount))
                    officePlusCount = 0;

                m_licenseInfo = new VDLicenseInfo(officeCount, officePlusCount, appLinkCount);

                Log.Common.LOG_DEBUGHIGH(
                    "CALBEREL.Atlas.VDir.VDConfig.CreateVDLicenseInfo",
                    "officeCount is '{0}', appLinkCount is '{1}', officePlusCount is '{2}'.", officeCount, appLinkCount, officePlusCount);
            }
            else
            {
                m_licenseInfo = new VDLicenseInfo(0, 0, 0);

                Log.Common.LOG_DEBUGHIGH(
                    "CALBEREL.Atlas.VDir.VDConfig.CreateVDLicenseInfo",
                    "licenseConfig is null, officeCount is 0, appLinkCount is 0, officePlusCount is 0.");
            }

            return m_licenseInfo;
        }


        private VDLicensedMode GetLicensedModeFromCloudLicense()
        {
            // Client processes always report Personal, matching CheckAndCreateLicenses.
            if (ATProcessInfo.IsClientProcess)
                return VDLicensedMode.Personal;

            // Failure, expiry or an exception all leave the mode at Unlicensed.
            VDLicensedMode licensedMode = VDLicensedMode.Unlicensed;

            try
            {
                VDResult<VDCloudLicenseInfo> cloudLicenseMaxClients = GetCloudLicenseInfo(false);
                if (cloudLicenseMaxClients.IsFailure)
                {
                    Log.Common.LOG_ERROR(
                        "CALBEREL.Atlas.VDir.VDConfig.GetLicensedModeFromCloudLicense",
                        cloudLicenseMaxClients.Error);
                    return licensedMode;
                }

                if (cloudLicenseMaxClients.Value.LicenseValidUntil < DateTime.UtcNow)
                {
                    Log.Common.LOG_ERROR(
                        "CALBEREL.Atlas.VDir.VDConfig.GetLicensedModeFromCloudLicense",
                         string.Format("License is not valid. Expiration date is: {0}", cloudLicenseMaxClients.Value.LicenseValidUntil));

                    return licensedMode;
                }

                licensedMode = cloudLicenseMaxClients.Value.LicensedMode;
            }
            catch (Exception ex)
            {
                Log.Common.LOG_ERROR("CALBEREL.Atlas.VDir.VDConfig.GetLicensedModeFromCloudLicense", ex);
            }

            return licensedMode;
        }

        private string GetVersion()
        {
            try
            {
                var fileVersion = FileVersionInfo.GetVersionInfo(typeof(VDConfig).Assembly.Location).ProductVersion;

                while (fileVersion.EndsWith(".0") && fileVersion.Length > ".0".Length)
                {
                    fileVersion = fileVersion.Substring(0, fileVersion.Length - ".0".Length);
                }

                return fileVersion;
            }
            catch (Exception ex)
            {
                Log.Common.LOG_ERROR("CALBEREL.Atlas.VDir.VDConfig.GetVersion", ex);
                // "unknown" is reported when the assembly location or version info cannot be read.
                return "unknown";
            }
        }

        private void UpdateLicensedMode(ATSingleLicenseClient licenseServer)
        {
            //  At the moment, the AppLink license is the only one, we inspect 
            VDLicenseInfo licenseInfo = CreateVDLicenseInfo();

            VDLicensedMode oldLicensedMode = LicensedMode;

            // Licensed needs both a valid license client state and at least one product license.
            // Otherwise the mode falls back to Unlicensed, never to Personal.
            if (IsLicenseValid(licenseServer) && licenseInfo.HasAnyLicense())
            {
                LicensedMode = VDLicensedMode.Licensed;
            }
            else
            {
                LicensedMode = VDLicensedMode.Unlicensed;
            }

            Log.Common.LOG_DEBUGHIGH(
                "CALBEREL.Atlas.VDir.VDConfig.UpdateLicensedMode",
                "oldLicensedMode is '{0}', newLicensedMode is '{1}'.", oldLicensedMode.ToString(), LicensedMode.ToString());
        }

        #region Internal API

        internal IVDAdapterAdmin GetAdapterAdmin(ATGuid a_vdGuid, ATGuid a_adapterGuid)
        {
            return this.GetAdapter(a_vdGuid, a_adapterGuid);
        }

        /// <summary>
        /// Gets a new or existing adapter config as requested.
        /// </summary>
        /// <param name="a_vdGuid">The guid of a XPhone Connect Directory.</param>
        /// <param name="a_adapterGuid">The adapter guid of the existing adapter configuration. If the value is ATGuid.EmptyGuid(), a new adapter configuration is returned</param>
        /// <returns></returns>
        public IVDAdapterAdminConfig GetAdapterAdminConfig(ATGuid a_vdGuid, ATGuid a_adapterGuid)
        {
            // Without an initializer, a cached config is returned as it is.
            return GetAdapterAdminConfig(a_vdGuid, a_adapterGuid, null);
        }


        /// <summary>
        /// Gets a new or existing adapter config as requested and returns a "configuration adapter", if it is
        /// already activated. This is used to perform a "testconnection", because if adapter is activated
        /// (and a "real adapter" instance exists), it is better to use "real adapter" to test the connection.
        /// The real benefit is, that the caller uses (optionally) the same user as
        /// xphonesrvreferat as the default config.
        /// </summary>

        /*
         * Warning should be taken, when you access the AtlasDB-ConfigNetObjectMapping or 
         * AtlasDB-ProxyNetObjectMapping. If you change them after serializing, they have the following state:
         * m_objTypeName.Length = m_object.Length   and m_objTypeName.Length <> m_mapping.Length
         * You shouldnt execute the rest of the code, that is called by the serialization, AddConfiguration, 
         * ModifyConfiguration, BeginAddAdapter or BeginModifyAdapter of xphonesrvreferat. 
         * In the hope to use the change of the map. 
         * Reason: AtlasDB-ConfigNetObjectMapping or AtlasDB-ProxyNetObjectMapping are in serialized state.
         * The serialized object is only revised, when you call GetCurrentMapping() after the change of the
         * map is finished. Please call Serialization after changing the map. This is done to serialize 
         * the AtlasDB-ConfigNetObjectMapping or AtlasDB-ProxyNetObjectMapping absolutly correct to the  
         * actual state. */

        /// <param name="a_vdGuid">The guid of a XPhone Connect Directory.</param>
        /// <param name="a_adapterGuid">The adapter guid of the existing adapter configuration.</param>
        /// <param name="a_fnInitializeConfig">Delegate function, that is called giving the adapter config object, if it is activated.</param>
        /// <returns></returns>
        public IVDAdapterAdminConfig GetAdapterAdminConfig(ATGuid a_vdGuid, ATGuid a_adapterGuid, Func<VDAdapterConfigProxyBase, bool> a_fnInitializeConfig)
        {
            // Query cached config.
            VDAdapterConfigProxyBase config = null;
            // Cache access is under m_syncRoot because the public API, the timer and license
            // callbacks can run on different threads.
            lock (m_syncRoot)
            {
                // The defaultAdapterGuid is not registered as a config proxy.
                if (m_configProxies.ContainsKey(a_adapterGuid))
                {
                    config = m_configProxies[a_adapterGuid] as VDAdapterConfigProxyBase;

                    if (config != null)
                    {
                        // A disposed proxy is evicted and rebuilt from the adapter instance below,
                        // never handed out.
                        if (config.IsDisposed())
                        {
                            // If already disposed, do not use outdated proxy instance.
                            try { m_configProxies.Remove(a_adapterGuid); }
                            catch { }
                            // New config object will be created later outside of this lock statement.
                            config = null;
                        }
                        else if (a_fnInitializeConfig != null)
                        {
                            // Give caller a chance to initialize or reset this cached configuration.
                            try
                            {
                                // Exceptions from the caller's initializer are swallowed, so the
                                // cached config is still returned.
                                a_fnInitializeConfig(config);
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }
            } // end lock section

            if (config == null)
            {
                // Query the current config from adapter instance.
                IVDAdapterAdmin admin = null;
                try
                {
                    // GetAdapter throws when the engine is not activated or the proxy cannot be
                    // built. Both cases are treated as "no adapter", which yields null.
                    admin = this.GetAdapter(a_vdGuid, a_adapterGuid);
                }
                catch
                {
                    // The adapter instance for this config may not exist.
                    // Check if default config is requested.
                    admin = null;
                }
                if (admin != null)
                {
                    // A config fetched from a live adapter is cached under its own guid, so the
                    // next lookup hits the cache.
                    config = admin.GetAdapterConfig() as VDAdapterConfigProxyBase;
                    lock (m_syncRoot)
                    {
                        m_configProxies[config.Guid] = config;
                    }
                }
            }

            return config;
        }


        /// <summary>
        /// Gets the endpoint from the configuration
        /// </summary>
        /// <param name="a_vdGuid">The guid of a XPhone Connect Directory.</param>
        /// <param name="a_endpointGuid"></param>
        /// <returns></returns>
        internal IVDEndpointAdmin GetEndpointAdmin(ATGuid a_vdGuid, ATGuid a_endpointGuid)
        {
            return this.GetEndpoint(a_vdGuid, a_endpointGuid);
        }

        /// <summary>
        /// Gets a new or existing endpoint config as requested.
        /// </summary>
        /// <param name="a_vdGuid">The guid of a XPhone Connect Directory.</param>
        /// <param name="a_endpointGuid">The endpoint guid of the existing endpoint configuration. If the value is ATGuid.EmptyGuid(), a new endpoint configuration is returned</param>
        /// <returns></returns>
        public IVDEndpointAdminConfig GetEndpointAdminConfig(ATGuid a_vdGuid, ATGuid a_endpointGuid)
        {
            // Query cached config.
            IVDEndpointAdminConfig config = null;
            // The lock covers only the cache read. The engine lookup below runs outside it, so two
            // threads may both fetch and cache a config for the same guid.
            lock (m_syncRoot)
            {
                // The defaultEndpointGuid is not registered as a config proxy.
                if (m_configProxies.ContainsKey(a_endpointGuid))
                {
                    config = m_configProxies[a_endpointGuid] as IVDEndpointAdminConfig;
                }
            }
            if (config == null)
            {
                // Query the current config from endpoint instance.
                IVDEndpointAdmin admin = null;
                try
                {
                    // As for adapters, any failure from GetEndpoint is treated as "no endpoint"
                    // and gives null.
                    admin = this.GetEndpoint(a_vdGuid, a_endpointGuid);
                }
                catch
                {
                    // The endpoint instance for this config may not exist.
                    // Check if default config is requested.
                    admin = null;
                }
                if (admin != null)
                {
                    config = admin.GetEndpointConfig();
                    lock (m_syncRoot)
                    {
                        // The config is cached under its own guid, so SaveEndpoint and the other
                        // calls find it on the next lookup.
                        m_configProxies[config.Guid] = config as VDEndpointConfigProxyBase;
                    }
                }
            }
            return config;
        }

        #endregion Internal API

        /// <summary>
        /// We initialize it via Singleton, because we need the class itself to resolve it into the object container.  
        /// It would be better to use ConfigureXXXX if Singleton ConfigureApplicationContainer could register itself 
        /// (if not already done) and the register complete module.
        /// </summary>
        public static readonly IVDConfig Instance = new VDConfig();
    }
}
