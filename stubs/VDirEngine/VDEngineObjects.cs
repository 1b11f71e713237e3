// Stand-in of the VDir engine: its adapters, endpoints and their configurations. See README.md.
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using CALBEREL.Atlas.VDir.Adapter;
using CALBEREL.Atlas.VDir.Endpoint;
using CALBEREL.Atlas.VDir.Mapping;
using CALBEREL.Atlas.VDir.Security;

namespace CALBEREL.Atlas.VDir.Engine
{
    /// <summary>
    /// Configuration of an adapter.
    /// </summary>
    public class VDEngineAdapterConfig : VDEngineMappingConfig<VDAdapterSerial>, IVDAdapterConfig, IVDAdapterAdminConfig
    {
        private const string DbApplicationPrefix = "DbApplication=";

        public VDEngineAdapterConfig(VDEngine a_engine, ATGuid a_vdGuid, VDAdapterSerial a_serial, VDAdapterConfigState a_state)
            : base(a_engine, a_vdGuid, a_serial)
        {
            Serial.ConfigStringCollection = Serial.ConfigStringCollection ?? new StringCollection();
            State = a_state;
        }

        public static VDMapping CreateDefaultMapping(string a_classification)
        {
            var mapping = new VDMapping(VDEngineData.MappingKey, 2);
            string[] values = { a_classification, "300", "true", "false", "0", "false", null };
            for (int i = 0; i < VDEngineData.ContactFields.Length; i++)
            {
                mapping.AddMappingEntry(new VDMappingEntry(VDEngineData.ContactFields[i], VDEngineData.SourceColumns[i + 1], null));
            }
            for (int i = 0; i < VDEngineData.AdapterFields.Length; i++)
            {
                mapping.AddMappingEntry(new VDMappingEntry(VDEngineData.AdapterFields[i], null, values[i]));
            }
            return mapping;
        }

        public static string GetDbApplication(VDAdapterSerial a_serial)
        {
            string line = (a_serial.ConfigStringCollection ?? new StringCollection()).Cast<string>().FirstOrDefault(s => s.StartsWith(DbApplicationPrefix));
            return line == null ? null : line.Substring(DbApplicationPrefix.Length);
        }

        #region IVDAdapterConfig Members

        public void ModifyAdapter()
        {
            Engine.ModifyAdapter(VDirGuid, GetConfiguration());
        }

        #endregion

        #region IVDAdapterAdminConfig Members

        public ATGuid Guid
        {
            get { return Serial.Guid; }
        }

        public VDAdapterConfigState State { get; private set; }

        public string AdapterType
        {
            get { return Serial.AdapterType; }
        }

        public string Name
        {
            get { return Serial.Name; }
            set { Serial.Name = value; }
        }

        public string DisplayName
        {
            get { return Serial.DisplayName; }
            set { Serial.DisplayName = value; }
        }

        public string Description
        {
            get { return Serial.Description; }
            set { Serial.Description = value; }
        }

        public VDAccessControlList Acl
        {
            get { return Serial.Acl; }
            set { Serial.Acl = value; }
        }

        public ATGuid DialParamGuid
        {
            get { return Serial.DialParamGuid; }
            set { Serial.DialParamGuid = value; }
        }

        public bool Autostart
        {
            get { return Serial.Autostart; }
            set { Serial.Autostart = value; }
        }

        public VDAdapterCache Cache
        {
            get { return Serial.Cache; }
            set { Serial.Cache = value; }
        }

        public string Classification
        {
            get { return Serial.Classification; }
            set { Serial.Classification = value; }
        }

        public int Priority
        {
            get { return Serial.Priority; }
            set { Serial.Priority = value; }
        }

        public bool UseFuzzySearch
        {
            get { return Serial.UseFuzzySearch; }
            set { Serial.UseFuzzySearch = value; }
        }

        /// <summary>The database application that AppLink clients use for this adapter's data.</summary>
        public string DbApplicaton
        {
            get
            {
                return GetDbApplication(Serial);
            }
            set
            {
                string old = GetDbApplication(Serial);
                Serial.ConfigStringCollection.Remove(DbApplicationPrefix + old);
                if (!string.IsNullOrEmpty(value))
                {
                    Serial.ConfigStringCollection.Add(DbApplicationPrefix + value);
                }
            }
        }

        #endregion

        #region IVDMappingAdminConfig Members

        protected override Dictionary<string, VDMapping> Mappings
        {
            get { return Serial.Mapping; }
        }

        protected override StringCollection ConfigStrings
        {
            get { return Serial.ConfigStringCollection; }
        }

        protected override IEnumerable<string> SourceColumnIds
        {
            get { return VDEngineData.SourceColumns; }
        }

        protected override IEnumerable<string> DestinationColumnIds
        {
            get { return VDEngineData.ContactFields.Concat(VDEngineData.AdapterFields); }
        }

        protected override IEnumerable<VDRecord> SourceData
        {
            get { return VDEngine.GetRecords(Serial); }
        }

        public override VDMapping GetDefaultMapping(string a_mappingKey)
        {
            return a_mappingKey == VDEngineData.MappingKey ? CreateDefaultMapping("common") : null;
        }

        #endregion
    }

    /// <summary>
    /// An adapter or endpoint of the engine: its serial, its VDir, its last error and its search counters.
    /// </summary>
    public abstract class VDEngineObject<TSerial>
    {
        private readonly VDEngine m_engine;

        protected VDEngineObject(VDEngine a_engine, ATGuid a_vdGuid, TSerial a_serial)
        {
            m_engine = a_engine;
            VDirGuid = a_vdGuid;
            Serial = a_serial;
        }

        public TSerial Serial { get; set; }
        public ATGuid VDirGuid { get; private set; }
        public string LastError { get; set; }
        public VDSearchStatistic Statistic { get; } = new VDSearchStatistic();

        protected VDEngine Engine
        {
            get { return m_engine; }
        }

        public string GetProxyType()
        {
            return VDEngine.ProxyType;
        }

        public string GetLastError()
        {
            return LastError;
        }

        public void ResetLastError()
        {
            LastError = null;
        }

        public VDSearchStatistic GetSearchStatistic()
        {
            return Statistic;
        }
    }

    /// <summary>
    /// An adapter of the engine.
    /// </summary>
    public class VDEngineAdapter : VDEngineObject<VDAdapterSerial>, IVDAdapter, IVDAdapterAdmin
    {
        public VDEngineAdapter(VDEngine a_engine, ATGuid a_vdGuid, VDAdapterSerial a_serial)
            : base(a_engine, a_vdGuid, a_serial)
        {
        }

        public VDAdapterState State { get; set; }
        public VDAdapterConfigErrorFlags ConfigErrorFlags { get; set; }
        public VDIndexInfo IndexInfo { get; } = new VDIndexInfo();

        public ATGuid Guid
        {
            get { return Serial.Guid; }
        }

        public string Name
        {
            get { return Serial.Name; }
        }

        public string DisplayName
        {
            get { return Serial.DisplayName; }
        }

        public string GetAdapterType()
        {
            return Serial.AdapterType;
        }

        public string GetAdapterConfigXml()
        {
            return VDEngineData.ToXml(Serial);
        }

        public VDIndexInfo GetIndexInfo()
        {
            return IndexInfo;
        }

        /// <summary>The records of this adapter with its mapping applied: the records of its VDir.</summary>
        public IEnumerable<VDRecord> GetVDirRecords()
        {
            var transferer = new VDTransferer(Serial.Mapping[VDEngineData.MappingKey]);
            return VDEngine.GetRecords(Serial).Select(transferer.Transfer);
        }

        public IVDAdapterAdminConfig GetAdapterConfig()
        {
            return new VDEngineAdapterConfig(Engine, VDirGuid, VDEngineData.Clone(Serial), VDAdapterConfigState.Existing);
        }
    }

    /// <summary>
    /// Configuration of an endpoint.
    /// </summary>
    public class VDEngineEndpointConfig : VDEngineMappingConfig<VDEndpointSerial>, IVDEndpointConfig, IVDEndpointAdminConfig
    {
        public VDEngineEndpointConfig(VDEngine a_engine, ATGuid a_vdGuid, VDEndpointSerial a_serial, VDEndpointConfigState a_state)
            : base(a_engine, a_vdGuid, a_serial)
        {
            Serial.ConfigStringCollection = Serial.ConfigStringCollection ?? new StringCollection();
            State = a_state;
        }

        public static VDMapping CreateDefaultMapping()
        {
            var mapping = new VDMapping(VDEngineData.MappingKey, 2);
            foreach (string field in VDEngineData.ContactFields)
            {
                mapping.AddMappingEntry(new VDMappingEntry(field, field, null));
            }
            return mapping;
        }

        #region IVDEndpointConfig Members

        public void ModifyEndpoint()
        {
            Engine.ModifyEndpoint(VDirGuid, GetConfiguration());
        }

        #endregion

        #region IVDEndpointAdminConfig Members

        public ATGuid Guid
        {
            get { return Serial.Guid; }
        }

        public VDEndpointConfigState State { get; private set; }

        public string EndpointType
        {
            get { return Serial.EndpointType; }
        }

        public string Name
        {
            get { return Serial.Name; }
            set { Serial.Name = value; }
        }

        public string Description
        {
            get { return Serial.Description; }
            set { Serial.Description = value; }
        }

        public ATGuid DialParamGuid
        {
            get { return Serial.DialParamGuid; }
            set { Serial.DialParamGuid = value; }
        }

        public VDPhoneNumberFormat PhoneNumberFormat
        {
            get { return Serial.PhoneNumberFormat; }
            set { Serial.PhoneNumberFormat = value; }
        }

        public bool Autostart
        {
            get { return Serial.Autostart; }
            set { Serial.Autostart = value; }
        }

        public int SizeLimit
        {
            get { return Serial.SizeLimit; }
            set { Serial.SizeLimit = value; }
        }

        #endregion

        #region IVDMappingAdminConfig Members

        protected override Dictionary<string, VDMapping> Mappings
        {
            get { return Serial.Mapping; }
        }

        protected override StringCollection ConfigStrings
        {
            get { return Serial.ConfigStringCollection; }
        }

        protected override IEnumerable<string> SourceColumnIds
        {
            get { return VDEngineData.ContactFields.Concat(VDEngineData.AdapterFields); }
        }

        protected override IEnumerable<string> DestinationColumnIds
        {
            get { return VDEngineData.ContactFields; }
        }

        protected override IEnumerable<VDRecord> SourceData
        {
            get { return Engine.RunningAdapters(VDirGuid).SelectMany(a => a.GetVDirRecords()); }
        }

        public override VDMapping GetDefaultMapping(string a_mappingKey)
        {
            return a_mappingKey == VDEngineData.MappingKey ? CreateDefaultMapping() : null;
        }

        #endregion
    }

    /// <summary>
    /// An endpoint of the engine.
    /// </summary>
    public class VDEngineEndpoint : VDEngineObject<VDEndpointSerial>, IVDEndpoint, IVDEndpointAdmin
    {
        public VDEngineEndpoint(VDEngine a_engine, ATGuid a_vdGuid, VDEndpointSerial a_serial)
            : base(a_engine, a_vdGuid, a_serial)
        {
        }

        public VDEndpointState State { get; set; }

        public ATGuid Guid
        {
            get { return Serial.Guid; }
        }

        public string Name
        {
            get { return Serial.Name; }
        }

        public string GetEndpointType()
        {
            return Serial.EndpointType;
        }

        public string GetEndpointConfigXml()
        {
            return VDEngineData.ToXml(Serial);
        }

        public VDEndpointConfigErrorFlags ConfigErrorFlags
        {
            get { return string.IsNullOrEmpty(Serial.Name) ? VDEndpointConfigErrorFlags.NameMissing : VDEndpointConfigErrorFlags.None; }
        }

        public IVDEndpointAdminConfig GetEndpointConfig()
        {
            return new VDEngineEndpointConfig(Engine, VDirGuid, VDEngineData.Clone(Serial), VDEndpointConfigState.Existing);
        }
    }
}
