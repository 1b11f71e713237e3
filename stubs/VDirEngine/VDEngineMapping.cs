// Stand-in of the VDir engine: the mapping admin of its adapter and endpoint configurations, its columns
// and the sample data. See README.md.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml;
using CALBEREL.Atlas.VDir.Mapping;

namespace CALBEREL.Atlas.VDir.Engine
{
    public class VDEngineColumn : IVDColumn
    {
        public VDEngineColumn(string a_id, string a_displayName)
        {
            Id = a_id;
            DisplayName = a_displayName;
        }

        public string Id { get; private set; }
        public string DisplayName { get; private set; }
    }

    /// <summary>
    /// The columns the engine knows and its sample data.
    /// </summary>
    public static class VDEngineData
    {
        public const string MappingKey = "Contact";

        /// <summary>The contact fields of a VDir, which the endpoints offer.</summary>
        public static readonly string[] ContactFields = { "displayName", "firstName", "lastName", "company", "phoneBusiness", "phoneMobile", "email" };

        /// <summary>The fields of a VDir that rank and mark an adapter's records.</summary>
        public static readonly string[] AdapterFields = { "adapterClassification", "priority", "fuzzyMatch", "aggregatedMatch", "iconIndex", "hasPhoto", "jpegPhoto" };

        /// <summary>Columns of the adapters' data: the header of the sample file.</summary>
        public static string[] SourceColumns { get; private set; }

        /// <summary>The records of the sample file, which the SAMPLEDATA adapter serves.</summary>
        public static List<VDRecord> Samples { get; } = new List<VDRecord>();

        static VDEngineData()
        {
            using (var reader = new StreamReader(typeof(VDEngineData).Assembly.GetManifestResourceStream("SampleData.csv")))
            {
                SourceColumns = reader.ReadLine().Split(',');
                for (string line = reader.ReadLine(); !string.IsNullOrEmpty(line); line = reader.ReadLine())
                {
                    string[] values = line.Split(',');
                    var record = new VDRecord();
                    for (int i = 0; i < SourceColumns.Length; i++)
                    {
                        record.Values[SourceColumns[i]] = values[i];
                    }
                    Samples.Add(record);
                }
            }
        }

        public static string ToXml<T>(T a_value)
        {
            var writer = new StringWriter();
            using (var xml = XmlWriter.Create(writer))
            {
                new DataContractSerializer(typeof(T)).WriteObject(xml, a_value);
            }
            return writer.ToString();
        }

        public static T FromXml<T>(string a_xml)
        {
            using (var xml = XmlReader.Create(new StringReader(a_xml)))
            {
                return (T)new DataContractSerializer(typeof(T)).ReadObject(xml);
            }
        }

        public static T Clone<T>(T a_value)
        {
            return FromXml<T>(ToXml(a_value));
        }
    }

    /// <summary>
    /// Configuration of an adapter or endpoint: its serial, edited until the engine adds or modifies the object
    /// with it, and the mapping admin: one mapping, "Contact", from the source's columns to the destination's.
    /// Custom destination columns are kept in the configuration's strings as "Column=id=display name".
    /// </summary>
    public abstract class VDEngineMappingConfig<TSerial> : IVDMappingAdminConfig
    {
        private const string ColumnPrefix = "Column=";
        private IEnumerator<VDRecord> m_sourceData;
        private readonly VDEngine m_engine;
        private readonly TSerial m_serial;

        protected VDEngineMappingConfig(VDEngine a_engine, ATGuid a_vdGuid, TSerial a_serial)
        {
            m_engine = a_engine;
            VDirGuid = a_vdGuid;
            m_serial = a_serial;
        }

        public ATGuid VDirGuid { get; private set; }

        protected VDEngine Engine
        {
            get { return m_engine; }
        }

        /// <summary>The serial that this configuration edits.</summary>
        protected TSerial Serial
        {
            get { return m_serial; }
        }

        /// <summary>A copy of the serial, so that later edits do not reach the object it configures.</summary>
        public TSerial GetConfiguration()
        {
            return VDEngineData.Clone(m_serial);
        }

        public string GetProxyType()
        {
            return VDEngine.ProxyType;
        }

        public int GetConfigHashCode()
        {
            return VDEngineData.ToXml(m_serial).GetHashCode();
        }

        public void Dispose()
        {
        }

        protected abstract Dictionary<string, VDMapping> Mappings { get; }

        protected abstract StringCollection ConfigStrings { get; }

        protected abstract IEnumerable<string> SourceColumnIds { get; }

        protected abstract IEnumerable<string> DestinationColumnIds { get; }

        protected abstract IEnumerable<VDRecord> SourceData { get; }

        public abstract VDMapping GetDefaultMapping(string a_mappingKey);

        protected IEnumerable<IVDColumn> CustomColumns
        {
            get
            {
                return ConfigStrings.Cast<string>().Where(s => s.StartsWith(ColumnPrefix))
                    .Select(s => s.Substring(ColumnPrefix.Length).Split(new[] { '=' }, 2)).Select(p => new VDEngineColumn(p[0], p[1]));
            }
        }

        public string[] GetMappingKeys()
        {
            return new[] { VDEngineData.MappingKey };
        }

        public VDMapping GetCurrentMapping(string a_mappingKey)
        {
            if (!Mappings.ContainsKey(a_mappingKey))
            {
                Mappings[a_mappingKey] = GetDefaultMapping(a_mappingKey);
            }
            return Mappings[a_mappingKey];
        }

        public void SetCurrentMapping(string a_mappingKey, VDMapping a_mapping)
        {
            VerifyMapping(a_mappingKey, a_mapping);
            Mappings[a_mappingKey] = a_mapping;
        }

        /// <summary>
        /// Refuses a mapping of another key, or one whose entries name a column that does not exist.
        /// </summary>
        public void VerifyMapping(string a_mappingKey, VDMapping a_mapping)
        {
            if (a_mappingKey != VDEngineData.MappingKey || a_mapping == null)
            {
                throw new ArgumentException("Unknown mapping: " + a_mappingKey);
            }
            foreach (VDMappingEntry entry in a_mapping.Entries)
            {
                if (!GetDestinationColumns(a_mappingKey, null).Any(c => c.Id == entry.Key))
                {
                    throw new ArgumentException("Unknown destination column: " + entry.Key);
                }
                if (entry.Source != null && !SourceColumnIds.Contains(entry.Source))
                {
                    throw new ArgumentException("Unknown source column: " + entry.Source);
                }
            }
        }

        public IVDColumn[] GetSourceColumns(string a_mappingKey, string a_sid)
        {
            return SourceColumnIds.Select(id => (IVDColumn)new VDEngineColumn(id, id)).ToArray();
        }

        public bool CanCreateNewSourceColumns(string a_mappingKey)
        {
            return false;
        }

        public IVDColumn CreateNewSourceColumn(string a_mappingKey, string a_displayName, string a_id)
        {
            throw new NotSupportedException("The source columns are those of the data source.");
        }

        public IVDColumn[] GetDestinationColumns(string a_mappingKey, string a_sid)
        {
            return DestinationColumnIds.Select(id => (IVDColumn)new VDEngineColumn(id, id)).Concat(CustomColumns).ToArray();
        }

        public bool CanCreateNewDestinationColumns(string a_mappingKey)
        {
            return true;
        }

        public IVDColumn CreateNewDestinationColumn(string a_mappingKey, string a_displayName, string a_id)
        {
            if (GetDestinationColumns(a_mappingKey, null).Any(c => c.Id == a_id))
            {
                throw new ArgumentException("The column exists already: " + a_id);
            }
            ConfigStrings.Add(ColumnPrefix + a_id + "=" + a_displayName);
            return new VDEngineColumn(a_id, a_displayName);
        }

        public bool AllowMultiSourceBindings(string a_mappingKey)
        {
            return true;
        }

        public bool InitializeSourceDataConnection(string a_mappingKey)
        {
            m_sourceData = SourceData.GetEnumerator();
            return true;
        }

        public VDRecord GetNextSourceData(string a_mappingKey, string a_sid)
        {
            return m_sourceData != null && m_sourceData.MoveNext() ? m_sourceData.Current : null;
        }

        public VDTransferer GetSourceDataTransferer(string a_mappingKey)
        {
            return new VDTransferer(GetCurrentMapping(a_mappingKey));
        }
    }
}
