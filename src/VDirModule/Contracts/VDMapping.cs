using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CALBEREL.Atlas.VDir.Mapping
{
    /// <summary>
    /// A column of the source or the destination of a mapping.
    /// </summary>
    public interface IVDColumn
    {
        string Id { get; }
        string DisplayName { get; }
    }

    /// <summary>
    /// Binds a destination column to a source column, or to a constant value.
    /// </summary>
    [DataContract]
    public class VDMappingEntry
    {
        public VDMappingEntry(string a_key, string a_source, string a_value)
        {
            Key = a_key;
            Source = a_source;
            Value = a_value;
        }

        /// <summary>Id of the destination column.</summary>
        [DataMember]
        public string Key { get; private set; }

        /// <summary>Id of the source column, or null for a constant.</summary>
        [DataMember]
        public string Source { get; set; }

        /// <summary>The constant, where there is no source column.</summary>
        [DataMember]
        public string Value { get; set; }
    }

    /// <summary>
    /// The entries that map the columns of a source to those of a destination.
    /// </summary>
    [DataContract]
    public class VDMapping
    {
        [DataMember]
        private List<VDMappingEntry> m_entries = new List<VDMappingEntry>();

        public VDMapping(string a_name, int a_version)
        {
            Name = a_name;
            Version = a_version;
        }

        [DataMember]
        public string Name { get; private set; }

        [DataMember]
        public int Version { get; set; }

        public IEnumerable<VDMappingEntry> Entries
        {
            get { return m_entries; }
        }

        public bool ContainsMappingEntry(string a_key)
        {
            return TryGetMappingEntry(a_key, out VDMappingEntry entry);
        }

        public bool TryGetMappingEntry(string a_key, out VDMappingEntry a_entry)
        {
            a_entry = m_entries.Find(e => e.Key == a_key);
            return a_entry != null;
        }

        public void AddMappingEntry(VDMappingEntry a_entry)
        {
            m_entries.Add(a_entry);
        }
    }

    /// <summary>
    /// A record of column ids and values.
    /// </summary>
    [DataContract]
    public class VDRecord
    {
        [DataMember]
        public Dictionary<string, string> Values { get; private set; } = new Dictionary<string, string>();
    }

    /// <summary>
    /// Transfers source records into destination records through a mapping.
    /// </summary>
    public class VDTransferer
    {
        private readonly VDMapping m_mapping;

        public VDTransferer(VDMapping a_mapping)
        {
            m_mapping = a_mapping;
        }

        public VDRecord Transfer(VDRecord a_source)
        {
            var result = new VDRecord();
            foreach (VDMappingEntry entry in m_mapping.Entries)
            {
                string value = entry.Value;
                if (entry.Source != null)
                {
                    a_source.Values.TryGetValue(entry.Source, out value);
                }
                result.Values[entry.Key] = value;
            }
            return result;
        }
    }
}
