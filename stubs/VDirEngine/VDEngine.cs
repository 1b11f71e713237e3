// Stand-in of the VDir engine module "VDirEngine" (objects "VDEngine" and "VDEndpointXPS"): holds the VDirs
// with their adapters and endpoints in memory and answers the configuration's calls. It has no connection to
// the XPhone cloud or to Microsoft 365: those calls answer a failure result. See README.md.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CALBEREL.Atlas.Loader;
using CALBEREL.Atlas.Log;
using CALBEREL.Atlas.VDir.Adapter;
using CALBEREL.Atlas.VDir.Config.M365;
using CALBEREL.Atlas.VDir.Endpoint;
using CALBEREL.Atlas.VDir.Mapping;
using CALBEREL.Atlas.VDir.Security;

namespace CALBEREL.Atlas.VDir.Engine
{
    /// <summary>
    /// The engine module.
    /// </summary>
    public class VDEngineModuleInfo : ATModuleInfo
    {
        public override string ModuleId
        {
            get { return "VDirEngine"; }
        }

        public override string ModuleName
        {
            get { return "VDir engine (stand-in)"; }
        }

        public override int SetupIdCurrent
        {
            get { return 1; }
        }

        protected override ATModuleInitResult InitInternal()
        {
            return ATModuleInitResult.OK;
        }

        protected override object GetObjectInternal(string a_name)
        {
            if (State != ATModuleState.Started)
            {
                return null;
            }
            switch (a_name)
            {
                case "VDEngine":
                    return VDEngine.Instance;
                case "VDEndpointXPS":
                    return VDEndpointXPS.Instance;
            }
            return null;
        }
    }

    /// <summary>
    /// The engine: Stopped, BeginConfiguration, Activate, Activated; BeginShutdown, Stopped.
    /// </summary>
    public class VDEngine : IVDEngine
    {
        public const string ProxyType = "Standard";
        private const string NoCloud = "No cloud connection: the VDir engine stand-in does not reach the XPhone cloud or Microsoft 365.";

        internal class VDir
        {
            public VDDirectorySerial Serial { get; set; }
            public Dictionary<ATGuid, VDEngineAdapter> Adapters { get; } = new Dictionary<ATGuid, VDEngineAdapter>();
            public Dictionary<ATGuid, VDEngineEndpoint> Endpoints { get; } = new Dictionary<ATGuid, VDEngineEndpoint>();
        }

        public static VDEngine Instance { get; } = new VDEngine();

        #region MEMBERS

        private readonly object m_lock = new object();
        private Dictionary<ATGuid, VDir> m_vdirs = new Dictionary<ATGuid, VDir>();
        private int m_maxAdapterCount;

        #endregion

        #region PROPERTIES

        public VDEngineState State { get; private set; }
        public VDLicensedMode LicensedMode { get; private set; }
        public VDLicenseInfo LicenseInfo { get; private set; }
        public ATProductCALBEREL Product { get; private set; }
        public string ReportedVersion { get; private set; }

        internal IEnumerable<VDir> VDirs
        {
            get
            {
                lock (m_lock)
                {
                    return m_vdirs.Values.ToList();
                }
            }
        }

        #endregion

        /// <summary>The running adapters of a VDir: they deliver its records.</summary>
        internal IEnumerable<VDEngineAdapter> RunningAdapters(ATGuid a_vdGuid)
        {
            return VDirs.Where(v => v.Serial.Guid == a_vdGuid).SelectMany(v => v.Adapters.Values).Where(a => a.State == VDAdapterState.Running);
        }

        /// <summary>The records an adapter serves: the sample file for SAMPLEDATA, none for the others.</summary>
        public static IEnumerable<VDRecord> GetRecords(VDAdapterSerial a_adapter)
        {
            return a_adapter.AdapterType == "SAMPLEDATA" ? VDEngineData.Samples : new List<VDRecord>();
        }

        #region IVDEngine Members

        public bool IsShutdown
        {
            get { return State == VDEngineState.VDES_Stopped; }
        }

        public void BeginConfiguration(ATProductCALBEREL a_product, VDLicensedMode a_licensedMode, int a_maxAdapterCount)
        {
            if (State != VDEngineState.VDES_Stopped)
            {
                throw new InvalidOperationException("The engine is not stopped.");
            }
            Product = a_product;
            LicensedMode = a_licensedMode;
            m_maxAdapterCount = a_maxAdapterCount;
            State = VDEngineState.VDES_Configuring;
        }

        public void Activate()
        {
            State = VDEngineState.VDES_Activated;
        }

        public void BeginShutdown()
        {
            lock (m_lock)
            {
                m_vdirs = new Dictionary<ATGuid, VDir>();
            }
            State = VDEngineState.VDES_Stopped;
        }

        public void SetLicenseMode(VDLicensedMode a_licensedMode)
        {
            LicensedMode = a_licensedMode;
        }

        public void SetMaxAdapterCount(int a_maxAdapterCount)
        {
            m_maxAdapterCount = a_maxAdapterCount;
        }

        public void SetLicenseInfo(VDLicenseInfo a_licenseInfo)
        {
            LicenseInfo = a_licenseInfo;
        }

        private VDir GetVDir(ATGuid a_vdGuid)
        {
            lock (m_lock)
            {
                return GetOrThrow(m_vdirs, a_vdGuid, "Virtual Directory");
            }
        }

        public void AddVDir(VDDirectorySerial a_vdir)
        {
            lock (m_lock)
            {
                m_vdirs.Add(a_vdir.Guid, new VDir { Serial = a_vdir });
            }
        }

        public void RenameVDir(ATGuid a_vdGuid, string a_newName)
        {
            GetVDir(a_vdGuid).Serial.Name = a_newName;
        }

        public void RemoveVDir(ATGuid a_vdGuid)
        {
            lock (m_lock)
            {
                RemoveOrThrow(m_vdirs, a_vdGuid, "Virtual Directory");
            }
        }

        /// <summary>The fields of a VDir: the destination columns of its adapters.</summary>
        public VDConfigSchema GetVDirSchema(ATGuid a_vdGuid)
        {
            var fields = new List<string>(VDEngineData.ContactFields.Concat(VDEngineData.AdapterFields));
            foreach (VDEngineAdapter adapter in GetVDir(a_vdGuid).Adapters.Values)
            {
                var config = (VDEngineAdapterConfig)adapter.GetAdapterConfig();
                fields.AddRange(config.GetDestinationColumns(VDEngineData.MappingKey, null).Select(c => c.Id).Except(fields));
            }
            return new VDConfigSchema { Fields = fields.ToArray() };
        }

        public IEnumerable<string> GetConfiguredDbApplicationIds(ATGuid a_vdGuid)
        {
            return GetVDir(a_vdGuid).Adapters.Values.Select(a => VDEngineAdapterConfig.GetDbApplication(a.Serial)).Where(id => !string.IsNullOrEmpty(id)).ToList();
        }

        public IEnumerable<string> GetDefaultDbApplicationIds(ATGuid a_vdGuid)
        {
            GetVDir(a_vdGuid);
            return new[] { "XPhoneConnect" };
        }

        public VDResult<string, VDResultError> TryRegisterTenant(string a_accessToken, string a_companyName, string a_companyAddress, string a_adminName, string a_adminEmail)
        {
            return new VDResult<string, VDResultError>(null, new VDResultError(NoCloud));
        }

        public VDResult<string, VDResultError> TryUnregisterTenant(string a_accessToken)
        {
            return new VDResult<string, VDResultError>(null, new VDResultError(NoCloud));
        }

        public VDResult<VDTenantRegistrationState> GetRegistrationState()
        {
            return new VDResult<VDTenantRegistrationState>(VDTenantRegistrationState.NotRegistered, NoCloud);
        }

        public VDResult<VDCloudLicenseInfo> GetCloudLicenseInfo(bool a_forceRefresh)
        {
            return new VDResult<VDCloudLicenseInfo>(null, NoCloud);
        }

        public VDResult<string, VDResultError> GetCloudConnectionState()
        {
            return new VDResult<string, VDResultError>(null, new VDResultError(NoCloud));
        }

        public ATOperationResult<VDM365AppPermissions> GetM365AppPermissions(VDM365AppConfig a_appConfig)
        {
            return new ATOperationResult<VDM365AppPermissions>(null, NoCloud);
        }

        public VDResult<string, VDResultError> GetVDirLicenseUrl()
        {
            return new VDResult<string, VDResultError>(null, new VDResultError(NoCloud));
        }

        public void ReportVDirInfo(string a_version, ATProductCALBEREL a_product)
        {
            ReportedVersion = a_version;
            Product = a_product;
        }

        private static string UniqueName(IEnumerable<string> a_used, string a_name)
        {
            string name = a_name;
            for (int i = 2; a_used.Contains(name, StringComparer.OrdinalIgnoreCase); i++)
            {
                name = a_name + " (" + i + ")";
            }
            return name;
        }

        public ArrayList GetAdapterTypesEx(IATLog a_log)
        {
            return new ArrayList(VDAdapterTypes.Types.Select(t => new VDAdapterDescription(t)).ToList());
        }

        /// <summary>
        /// A new configuration of a known type, with a new guid and an unused name (the adapter's id).
        /// </summary>
        public IVDAdapterConfig CreateAdapterConfig(ATGuid a_vdGuid, string a_type)
        {
            VDir vdir = GetVDir(a_vdGuid);
            if (!VDAdapterTypes.Types.Contains(a_type))
            {
                return null;
            }
            var serial = new VDAdapterSerial
            {
                Guid = ATGuid.NewGuid(),
                AdapterType = a_type,
                Name = UniqueName(vdir.Adapters.Values.Select(a => a.Name), a_type.ToLowerInvariant()),
                Acl = VDAccessControlList.EveryoneReadOnly,
                DialParamGuid = ATGuid.EmptyGuid(),
                Autostart = true,
                Cache = new VDAdapterCache(),
                Classification = "common",
                Priority = 300,
                UseFuzzySearch = true
            };
            serial.Mapping.Add(VDEngineData.MappingKey, VDEngineAdapterConfig.CreateDefaultMapping(serial.Classification));
            return new VDEngineAdapterConfig(this, a_vdGuid, serial, VDAdapterConfigState.New);
        }

        public IVDAdapterConfig ImportAdapterConfig(ATGuid a_vdGuid, string a_configXml)
        {
            VDir vdir = GetVDir(a_vdGuid);
            var serial = VDEngineData.FromXml<VDAdapterSerial>(a_configXml);
            serial.Guid = ATGuid.NewGuid();
            serial.Name = UniqueName(vdir.Adapters.Values.Select(a => a.Name), serial.Name);
            return new VDEngineAdapterConfig(this, a_vdGuid, serial, VDAdapterConfigState.New);
        }

        public IVDAdapter CreateAdapter(ATGuid a_vdGuid, VDAdapterSerial a_adapter)
        {
            var adapter = new VDEngineAdapter(this, a_vdGuid, a_adapter);
            lock (m_lock)
            {
                GetVDir(a_vdGuid).Adapters.Add(adapter.Guid, adapter);
                if (a_adapter.Autostart)
                {
                    StartAdapter(adapter);
                }
            }
            return adapter;
        }

        internal void ModifyAdapter(ATGuid a_vdGuid, VDAdapterSerial a_adapter)
        {
            GetAdapterOrThrow(a_vdGuid, a_adapter.Guid).Serial = a_adapter;
        }

        private VDEngineAdapter GetAdapterOrThrow(ATGuid a_vdGuid, ATGuid a_adapterGuid)
        {
            return GetOrThrow(GetVDir(a_vdGuid).Adapters, a_adapterGuid, "Adapter");
        }

        private static T GetOrThrow<T>(Dictionary<ATGuid, T> a_objects, ATGuid a_guid, string a_kind)
        {
            if (!a_objects.TryGetValue(a_guid, out T obj))
            {
                throw new VDObjectNotFoundException(a_kind, a_guid);
            }
            return obj;
        }

        private static void RemoveOrThrow<T>(Dictionary<ATGuid, T> a_objects, ATGuid a_guid, string a_kind)
        {
            if (!a_objects.Remove(a_guid))
            {
                throw new VDObjectNotFoundException(a_kind, a_guid);
            }
        }

        public IVDAdapter GetAdapter(ATGuid a_vdGuid, ATGuid a_adapterGuid)
        {
            GetVDir(a_vdGuid).Adapters.TryGetValue(a_adapterGuid, out VDEngineAdapter adapter);
            return adapter;
        }

        public void RemoveAdapter(ATGuid a_vdGuid, ATGuid a_adapterGuid)
        {
            RemoveOrThrow(GetVDir(a_vdGuid).Adapters, a_adapterGuid, "Adapter");
        }

        /// <summary>The adapter types that only a licensed engine starts.</summary>
        private static readonly string[] s_licensedAdapterTypes = { "MSCRM", "NAVISION", "MAPICF", "AD", "LDAP", "GOOGLE_PRIVATE", "NOTES_PUBLIC", "NOTES_PRIVATE" };

        /// <summary>
        /// Starts an adapter if the licensed mode covers its type and fewer than MaxAdapterCount adapters run;
        /// otherwise it stays stopped with a licence warning.
        /// </summary>
        private void StartAdapter(VDEngineAdapter a_adapter)
        {
            int running = VDirs.SelectMany(v => v.Adapters.Values).Count(a => a.State == VDAdapterState.Running && a != a_adapter);
            string refusal = null;
            if (LicensedMode <= VDLicensedMode.Personal && s_licensedAdapterTypes.Contains(a_adapter.GetAdapterType()))
            {
                refusal = string.Format("The licensed mode {0} does not cover the adapter type {1}.", LicensedMode, a_adapter.GetAdapterType());
            }
            else if (running >= m_maxAdapterCount)
            {
                refusal = string.Format("The licence allows {0} active adapters.", m_maxAdapterCount);
            }
            if (refusal != null)
            {
                a_adapter.State = VDAdapterState.Stopped;
                a_adapter.ConfigErrorFlags = VDAdapterConfigErrorFlags.LicenseExceeded;
                a_adapter.LastError = refusal;
            }
            else
            {
                a_adapter.State = VDAdapterState.Running;
                a_adapter.ConfigErrorFlags = VDAdapterConfigErrorFlags.None;
            }
        }

        public void ActivateAdapter(ATGuid a_vdGuid, ATGuid a_adapterGuid)
        {
            lock (m_lock)
            {
                StartAdapter(GetAdapterOrThrow(a_vdGuid, a_adapterGuid));
            }
        }

        public void DeactivateAdapter(ATGuid a_vdGuid, ATGuid a_adapterGuid)
        {
            VDEngineAdapter adapter = GetAdapterOrThrow(a_vdGuid, a_adapterGuid);
            adapter.State = VDAdapterState.Stopped;
            adapter.ConfigErrorFlags = VDAdapterConfigErrorFlags.None;
        }

        public void UpdateAdapterIndex(ATGuid a_vdGuid, ATGuid a_adapterGuid)
        {
            VDEngineAdapter adapter = GetAdapterOrThrow(a_vdGuid, a_adapterGuid);
            adapter.IndexInfo.RecordCount = GetRecords(adapter.Serial).Count();
        }

        public Dictionary<ATGuid, Dictionary<string, VDLicenseWarning>> GetLicenseWarning()
        {
            var result = new Dictionary<ATGuid, Dictionary<string, VDLicenseWarning>>();
            foreach (VDir vdir in VDirs)
            {
                foreach (VDEngineAdapter adapter in vdir.Adapters.Values.Where(a => a.ConfigErrorFlags.HasFlag(VDAdapterConfigErrorFlags.LicenseExceeded)))
                {
                    if (!result.ContainsKey(vdir.Serial.Guid))
                    {
                        result.Add(vdir.Serial.Guid, new Dictionary<string, VDLicenseWarning>());
                    }
                    result[vdir.Serial.Guid][adapter.Name] = new VDLicenseWarning { Message = adapter.LastError };
                }
            }
            return result;
        }

        public ArrayList GetEndpointTypes()
        {
            return new ArrayList(VDEndpointTypes.Types.Select(t => new VDEndpointDescription(t)).ToList());
        }

        public IVDEndpointConfig CreateEndpointConfig(ATGuid a_vdGuid, string a_type)
        {
            GetVDir(a_vdGuid);
            if (!VDEndpointTypes.Types.Contains(a_type))
            {
                return null;
            }
            var serial = new VDEndpointSerial
            {
                Guid = ATGuid.NewGuid(),
                EndpointType = a_type,
                DialParamGuid = ATGuid.EmptyGuid(),
                Autostart = true,
                SizeLimit = 100
            };
            serial.Mapping.Add(VDEngineData.MappingKey, VDEngineEndpointConfig.CreateDefaultMapping());
            return new VDEngineEndpointConfig(this, a_vdGuid, serial, VDEndpointConfigState.New);
        }

        public IVDEndpointConfig ImportEndpointConfig(ATGuid a_vdGuid, string a_configXml)
        {
            VDir vdir = GetVDir(a_vdGuid);
            var serial = VDEngineData.FromXml<VDEndpointSerial>(a_configXml);
            serial.Guid = ATGuid.NewGuid();
            serial.Name = UniqueName(vdir.Endpoints.Values.Select(e => e.Name), serial.Name);
            return new VDEngineEndpointConfig(this, a_vdGuid, serial, VDEndpointConfigState.New);
        }

        public IVDEndpoint CreateEndpoint(ATGuid a_vdGuid, VDEndpointSerial a_endpoint)
        {
            var endpoint = new VDEngineEndpoint(this, a_vdGuid, a_endpoint) { State = a_endpoint.Autostart ? VDEndpointState.Running : VDEndpointState.Stopped };
            lock (m_lock)
            {
                GetVDir(a_vdGuid).Endpoints.Add(endpoint.Guid, endpoint);
            }
            return endpoint;
        }

        internal void ModifyEndpoint(ATGuid a_vdGuid, VDEndpointSerial a_endpoint)
        {
            GetEndpointOrThrow(a_vdGuid, a_endpoint.Guid).Serial = a_endpoint;
        }

        private VDEngineEndpoint GetEndpointOrThrow(ATGuid a_vdGuid, ATGuid a_endpointGuid)
        {
            return GetOrThrow(GetVDir(a_vdGuid).Endpoints, a_endpointGuid, "Endpoint");
        }

        public IVDEndpoint GetEndpoint(ATGuid a_vdGuid, ATGuid a_endpointGuid)
        {
            GetVDir(a_vdGuid).Endpoints.TryGetValue(a_endpointGuid, out VDEngineEndpoint endpoint);
            return endpoint;
        }

        public void RemoveEndpoint(ATGuid a_vdGuid, ATGuid a_endpointGuid)
        {
            RemoveOrThrow(GetVDir(a_vdGuid).Endpoints, a_endpointGuid, "Endpoint");
        }

        public void ActivateEndpoint(ATGuid a_vdGuid, ATGuid a_endpointGuid)
        {
            GetEndpointOrThrow(a_vdGuid, a_endpointGuid).State = VDEndpointState.Running;
        }

        public void DeactivateEndpoint(ATGuid a_vdGuid, ATGuid a_endpointGuid)
        {
            GetEndpointOrThrow(a_vdGuid, a_endpointGuid).State = VDEndpointState.Stopped;
        }

        #endregion
    }
}
