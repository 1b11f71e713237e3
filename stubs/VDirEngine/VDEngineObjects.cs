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
            m_serial.ConfigStringCollection = m_serial.ConfigStringCollection ?? new StringCollection();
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

        #region IVDAdapterConfig

        public void ModifyAdapter()
        {
            m_engine.ModifyAdapter(VDirGuid, GetConfiguration());
        }

        #endregion

        #region IVDAdapterAdminConfig

        public ATGuid Guid { get { return m_serial.Guid; } }
        public VDAdapterConfigState State { get; private set; }
        public string AdapterType { get { return m_serial.AdapterType; } }
        public string Name { get { return m_serial.Name; } set { m_serial.Name = value; } }
        public string DisplayName { get { return m_serial.DisplayName; } set { m_serial.DisplayName = value; } }
        public string Description { get { return m_serial.Description; } set { m_serial.Description = value; } }
        public VDAccessControlList Acl { get { return m_serial.Acl; } set { m_serial.Acl = value; } }
        public ATGuid DialParamGuid { get { return m_serial.DialParamGuid; } set { m_serial.DialParamGuid = value; } }
        public bool Autostart { get { return m_serial.Autostart; } set { m_serial.Autostart = value; } }
        public VDAdapterCache Cache { get { return m_serial.Cache; } set { m_serial.Cache = value; } }
        public string Classification { get { return m_serial.Classification; } set { m_serial.Classification = value; } }
        public int Priority { get { return m_serial.Priority; } set { m_serial.Priority = value; } }
        public bool UseFuzzySearch { get { return m_serial.UseFuzzySearch; } set { m_serial.UseFuzzySearch = value; } }

        /// <summary>The database application that AppLink clients use for this adapter's data.</summary>
        public string DbApplicaton
        {
            get
            {
                return GetDbApplication(m_serial);
            }
            set
            {
                string old = GetDbApplication(m_serial);
                m_serial.ConfigStringCollection.Remove(DbApplicationPrefix + old);
                if (!string.IsNullOrEmpty(value))
                {
                    m_serial.ConfigStringCollection.Add(DbApplicationPrefix + value);
                }
            }
        }

        #endregion

        #region mapping admin

        protected override Dictionary<string, VDMapping> Mappings { get { return m_serial.Mapping; } }
        protected override StringCollection ConfigStrings { get { return m_serial.ConfigStringCollection; } }
        protected override IEnumerable<string> SourceColumnIds { get { return VDEngineData.SourceColumns; } }
        protected override IEnumerable<string> DestinationColumnIds { get { return VDEngineData.ContactFields.Concat(VDEngineData.AdapterFields); } }
        protected override IEnumerable<VDRecord> SourceData { get { return VDEngine.GetRecords(m_serial); } }

        public override VDMapping GetDefaultMapping(string a_mappingKey)
        {
            return a_mappingKey == VDEngineData.MappingKey ? CreateDefaultMapping("common") : null;
        }

        #endregion
    }

    /// <summary>
    /// An adapter of the engine.
    /// </summary>
    public class VDEngineAdapter : IVDAdapter, IVDAdapterAdmin
    {
        private readonly VDEngine m_engine;

        public VDEngineAdapter(VDEngine a_engine, ATGuid a_vdGuid, VDAdapterSerial a_serial)
        {
            m_engine = a_engine;
            VDirGuid = a_vdGuid;
            Serial = a_serial;
        }

        public VDAdapterSerial Serial { get; set; }
        public VDAdapterState State { get; set; }
        public VDAdapterConfigErrorFlags ConfigErrorFlags { get; set; }
        public string LastError { get; set; }
        public VDSearchStatistic Statistic { get; } = new VDSearchStatistic();
        public VDIndexInfo IndexInfo { get; } = new VDIndexInfo();

        public ATGuid Guid { get { return Serial.Guid; } }
        public ATGuid VDirGuid { get; private set; }
        public string Name { get { return Serial.Name; } }
        public string DisplayName { get { return Serial.DisplayName; } }
        public string GetProxyType() { return VDEngine.ProxyType; }
        public string GetAdapterType() { return Serial.AdapterType; }
        public string GetLastError() { return LastError; }
        public void ResetLastError() { LastError = null; }
        public string GetAdapterConfigXml() { return VDEngineData.ToXml(Serial); }
        public VDSearchStatistic GetSearchStatistic() { return Statistic; }
        public VDIndexInfo GetIndexInfo() { return IndexInfo; }

        /// <summary>The records of this adapter with its mapping applied: the records of its VDir.</summary>
        public IEnumerable<VDRecord> GetVDirRecords()
        {
            var transferer = new VDTransferer(Serial.Mapping[VDEngineData.MappingKey]);
            return VDEngine.GetRecords(Serial).Select(transferer.Transfer);
        }

        public IVDAdapterAdminConfig GetAdapterConfig()
        {
            return new VDEngineAdapterConfig(m_engine, VDirGuid, VDEngineData.Clone(Serial), VDAdapterConfigState.Existing);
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
            m_serial.ConfigStringCollection = m_serial.ConfigStringCollection ?? new StringCollection();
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

        #region IVDEndpointConfig

        public void ModifyEndpoint()
        {
            m_engine.ModifyEndpoint(VDirGuid, GetConfiguration());
        }

        #endregion

        #region IVDEndpointAdminConfig

        public ATGuid Guid { get { return m_serial.Guid; } }
        public VDEndpointConfigState State { get; private set; }
        public string EndpointType { get { return m_serial.EndpointType; } }
        public string Name { get { return m_serial.Name; } set { m_serial.Name = value; } }
        public string Description { get { return m_serial.Description; } set { m_serial.Description = value; } }
        public ATGuid DialParamGuid { get { return m_serial.DialParamGuid; } set { m_serial.DialParamGuid = value; } }
        public VDPhoneNumberFormat PhoneNumberFormat { get { return m_serial.PhoneNumberFormat; } set { m_serial.PhoneNumberFormat = value; } }
        public bool Autostart { get { return m_serial.Autostart; } set { m_serial.Autostart = value; } }
        public int SizeLimit { get { return m_serial.SizeLimit; } set { m_serial.SizeLimit = value; } }

        #endregion

        #region mapping admin

        protected override Dictionary<string, VDMapping> Mappings { get { return m_serial.Mapping; } }
        protected override StringCollection ConfigStrings { get { return m_serial.ConfigStringCollection; } }
        protected override IEnumerable<string> SourceColumnIds { get { return VDEngineData.ContactFields.Concat(VDEngineData.AdapterFields); } }
        protected override IEnumerable<string> DestinationColumnIds { get { return VDEngineData.ContactFields; } }
        protected override IEnumerable<VDRecord> SourceData { get { return VDEndpointXPS.RunningAdapters(VDirGuid).SelectMany(a => a.GetVDirRecords()); } }

        public override VDMapping GetDefaultMapping(string a_mappingKey)
        {
            return a_mappingKey == VDEngineData.MappingKey ? CreateDefaultMapping() : null;
        }

        #endregion
    }

    /// <summary>
    /// An endpoint of the engine.
    /// </summary>
    public class VDEngineEndpoint : IVDEndpoint, IVDEndpointAdmin
    {
        private readonly VDEngine m_engine;

        public VDEngineEndpoint(VDEngine a_engine, ATGuid a_vdGuid, VDEndpointSerial a_serial)
        {
            m_engine = a_engine;
            VDirGuid = a_vdGuid;
            Serial = a_serial;
        }

        public VDEndpointSerial Serial { get; set; }
        public VDEndpointState State { get; set; }
        public string LastError { get; set; }
        public VDSearchStatistic Statistic { get; } = new VDSearchStatistic();

        public ATGuid Guid { get { return Serial.Guid; } }
        public ATGuid VDirGuid { get; private set; }
        public string Name { get { return Serial.Name; } }
        public string GetProxyType() { return VDEngine.ProxyType; }
        public string GetEndpointType() { return Serial.EndpointType; }
        public string GetLastError() { return LastError; }
        public void ResetLastError() { LastError = null; }
        public string GetEndpointConfigXml() { return VDEngineData.ToXml(Serial); }
        public VDSearchStatistic GetSearchStatistic() { return Statistic; }

        public VDEndpointConfigErrorFlags ConfigErrorFlags
        {
            get { return string.IsNullOrEmpty(Serial.Name) ? VDEndpointConfigErrorFlags.NameMissing : VDEndpointConfigErrorFlags.None; }
        }

        public IVDEndpointAdminConfig GetEndpointConfig()
        {
            return new VDEngineEndpointConfig(m_engine, VDirGuid, VDEngineData.Clone(Serial), VDEndpointConfigState.Existing);
        }
    }
}
