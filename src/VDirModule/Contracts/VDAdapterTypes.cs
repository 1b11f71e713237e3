/*
 * Defines the adapter side of the contracts: admin interfaces for a running adapter and its
 * configuration, the engine-side IVDAdapterConfig and IVDAdapter, and the state and error enums.
 * It also defines VDAdapterSerial, the data-contract form of a configuration. VDAdapterTypes holds
 * the fixed table of type keys and descriptions that VDAdapterDescription reads when built from a
 * type string.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Runtime.Serialization;

using CALBEREL.Atlas.VDir.Mapping;
using CALBEREL.Atlas.VDir.Security;

namespace CALBEREL.Atlas.VDir.Adapter
{
    /// <summary>
    /// Admin access to the configuration of an adapter.
    /// </summary>
    public interface IVDAdapterAdminConfig : IDisposable
    {
        ATGuid Guid { get; }
        ATGuid VDirGuid { get; }
        VDAdapterConfigState State { get; }
        string AdapterType { get; }
        string Name { get; set; }
        string DisplayName { get; set; }
        string Description { get; set; }
        VDAccessControlList Acl { get; set; }
        ATGuid DialParamGuid { get; set; }
        bool Autostart { get; set; }
        VDAdapterCache Cache { get; set; }
        string Classification { get; set; }
        int Priority { get; set; }
        bool UseFuzzySearch { get; set; }
        int GetConfigHashCode();
        string DbApplicaton { get; set; }
    }

    /// <summary>
    /// Admin access to a running adapter.
    /// </summary>
    public interface IVDAdapterAdmin
    {
        ATGuid Guid { get; }
        ATGuid VDirGuid { get; }
        string GetProxyType();
        string GetAdapterType();
        VDAdapterState State { get; }
        VDAdapterConfigErrorFlags ConfigErrorFlags { get; }
        string Name { get; }
        string DisplayName { get; }
        string GetLastError();
        void ResetLastError();
        /// <summary>
        /// The configuration is available both as an IVDAdapterAdminConfig object and, through
        /// GetAdapterConfigXml, as an XML string.
        /// </summary>
        IVDAdapterAdminConfig GetAdapterConfig();
        string GetAdapterConfigXml();
        VDSearchStatistic GetSearchStatistic();
        VDIndexInfo GetIndexInfo();
    }

    /// <summary>
    /// An adapter configuration of the engine.
    /// </summary>
    public interface IVDAdapterConfig
    {
        VDAdapterSerial GetConfiguration();
        string GetProxyType();
        void ModifyAdapter();
    }

    /// <summary>
    /// An adapter of the engine.
    /// </summary>
    public interface IVDAdapter
    {
        string GetProxyType();
    }

    public interface IVDAdapterServices
    {
        void SetXpsUserDefaultConfig(IVDAdapterConfig a_adapterConfig);
    }

    public enum VDAdapterConfigState
    {
        New,
        Existing
    }

    public enum VDAdapterState
    {
        /// <summary>
        /// Stopped is 0, so an unset VDAdapterState reads as Stopped.
        /// </summary>
        Stopped,
        Running
    }

    /// <summary>
    /// None is zero, so HasFlag(None) is always true. Test LicenseExceeded with a bitwise AND
    /// instead.
    /// </summary>
    [Flags]
    public enum VDAdapterConfigErrorFlags
    {
        None = 0,
        LicenseExceeded = 1
    }

    [DataContract]
    public class VDAdapterCache
    {
        [DataMember]
        public bool Enabled { get; set; }
    }

    public class VDIndexInfo
    {
        public int RecordCount { get; set; }
    }

    /// <summary>
    /// Configuration of an adapter, as stored and handed to the engine.
    /// </summary>
    [DataContract]
    public class VDAdapterSerial
    {
        [DataMember]
        public ATGuid Guid { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string DisplayName { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public string AdapterType { get; set; }

        [DataMember]
        public string SerialData { get; set; }

        [DataMember]
        public StringCollection ConfigStringCollection { get; set; }

        [DataMember]
        public VDAccessControlList Acl { get; set; }

        [DataMember]
        public ATGuid DialParamGuid { get; set; }

        [DataMember]
        public bool Autostart { get; set; }

        [DataMember]
        public VDAdapterCache Cache { get; set; }

        [DataMember]
        public string Classification { get; set; }

        [DataMember]
        public int Priority { get; set; }

        [DataMember]
        public bool UseFuzzySearch { get; set; }

        /// <summary>
        /// The private setter keeps the dictionary object fixed, and callers add mappings into it.
        /// DataContractSerializer skips initializers, so after deserialization the dictionary holds
        /// only what the data carried.
        /// </summary>
        [DataMember]
        public Dictionary<string, VDMapping> Mapping { get; private set; } = new Dictionary<string, VDMapping>();
    }

    public class VDAdapterDescription
    {
        public VDAdapterDescription(string a_type)
        {
            Type = a_type;
            // The description comes from VDAdapterTypes, which returns the type string itself for
            // an unknown type.
            Description = VDAdapterTypes.GetDescription(a_type);
        }

        public string Type { get; private set; }
        public string Description { get; private set; }
    }

    public class VDAdapterLicenseInfo
    {
        public VDAdapterLicenseInfo(string a_type, bool a_isLicensed)
        {
            Type = a_type;
            IsLicensed = a_isLicensed;
        }

        public string Type { get; private set; }
        /// <summary>
        /// IsLicensed has a public setter, so it can change after construction, while Type cannot.
        /// </summary>
        public bool IsLicensed { get; set; }
    }

    /// <summary>
    /// The adapter types with their descriptions.
    /// </summary>
    public static class VDAdapterTypes
    {
        /// <summary>
        /// Keys use the default ordinal, case-sensitive comparison, so lookups must use the exact
        /// upper-case keys shown.
        /// </summary>
        private static readonly Dictionary<string, string> s_descriptions = new Dictionary<string, string>
        {
            { "SAMPLEDATA", "Sample data" },
            { "XPSUSER", "XPhone Server users" },
            { "MSCRM", "Microsoft Dynamics CRM" },
            { "NAVISION", "Microsoft Dynamics NAV" },
            { "MAPICF", "MAPI contact folder" },
            { "AD", "Active Directory" },
            { "LDAP", "LDAP directory" },
            { "GOOGLE_PRIVATE", "Google contacts" },
            { "NOTES_PUBLIC", "Notes public address book" },
            { "NOTES_PRIVATE", "Notes personal address book" },
        };

        public static IEnumerable<string> Types
        {
            // Exposes the dictionary's live key collection, and Dictionary makes no promise about
            // its enumeration order.
            get { return s_descriptions.Keys; }
        }

        public static string GetDescription(string a_type)
        {
            // Unknown types fall back to the input: GetDescription("ldap") returns "ldap" because
            // only "LDAP" is a key. A null type makes TryGetValue throw ArgumentNullException.
            return s_descriptions.TryGetValue(a_type, out string description) ? description : a_type;
        }
    }
}
