/*
 * Mirrors the adapter contracts for endpoints: admin interfaces for a running endpoint and its
 * configuration, engine-side interfaces, and the state and error enums. It also defines
 * VDEndpointSerial as the data-contract form of a configuration. VDEndpointTypes supplies the
 * fixed type keys and descriptions that VDEndpointDescription reads.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Runtime.Serialization;

using CALBEREL.Atlas.VDir.Mapping;

namespace CALBEREL.Atlas.VDir.Endpoint
{
    /// <summary>
    /// Admin access to the configuration of an endpoint.
    /// </summary>
    public interface IVDEndpointAdminConfig : IDisposable
    {
        ATGuid Guid { get; }
        ATGuid VDirGuid { get; }
        VDEndpointConfigState State { get; }
        string EndpointType { get; }
        string Name { get; set; }
        string Description { get; set; }
        ATGuid DialParamGuid { get; set; }
        VDPhoneNumberFormat PhoneNumberFormat { get; set; }
        bool Autostart { get; set; }
        int SizeLimit { get; set; }
        int GetConfigHashCode();
    }

    /// <summary>
    /// Admin access to a running endpoint.
    /// </summary>
    public interface IVDEndpointAdmin
    {
        ATGuid Guid { get; }
        ATGuid VDirGuid { get; }
        string GetProxyType();
        string GetEndpointType();
        VDEndpointState State { get; }
        VDEndpointConfigErrorFlags ConfigErrorFlags { get; }
        string Name { get; }
        string GetLastError();
        void ResetLastError();
        /// <summary>
        /// The configuration is available as an IVDEndpointAdminConfig object or, through
        /// GetEndpointConfigXml, as an XML string.
        /// </summary>
        IVDEndpointAdminConfig GetEndpointConfig();
        string GetEndpointConfigXml();
        VDSearchStatistic GetSearchStatistic();
    }

    /// <summary>
    /// An endpoint configuration of the engine.
    /// </summary>
    public interface IVDEndpointConfig
    {
        VDEndpointSerial GetConfiguration();
        string GetProxyType();
        void ModifyEndpoint();
    }

    /// <summary>
    /// An endpoint of the engine.
    /// </summary>
    public interface IVDEndpoint
    {
        string GetProxyType();
    }

    public interface IVDEndpointServices
    {
        void SetLyncDefaultConfig(IVDEndpointConfig a_endpointConfig);
    }

    /// <summary>
    /// Unchanged is 0, so it is the format an unset value reads as.
    /// </summary>
    public enum VDPhoneNumberFormat
    {
        Unchanged = 0,
        E164 = 1
    }

    public enum VDEndpointConfigState
    {
        New,
        Existing
    }

    public enum VDEndpointState
    {
        Stopped,
        Running
    }

    /// <summary>
    /// NameMissing is the only error bit. Because None is zero, HasFlag(None) is always true, so
    /// test with a bitwise AND.
    /// </summary>
    [Flags]
    public enum VDEndpointConfigErrorFlags
    {
        None = 0,
        NameMissing = 1
    }

    /// <summary>
    /// Configuration of an endpoint, as stored and handed to the engine.
    /// </summary>
    [DataContract]
    public class VDEndpointSerial
    {
        [DataMember]
        public ATGuid Guid { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public string EndpointType { get; set; }

        [DataMember]
        public string SerialData { get; set; }

        [DataMember]
        public StringCollection ConfigStringCollection { get; set; }

        [DataMember]
        public ATGuid DialParamGuid { get; set; }

        [DataMember]
        public VDPhoneNumberFormat PhoneNumberFormat { get; set; }

        [DataMember]
        public bool Autostart { get; set; }

        [DataMember]
        public int SizeLimit { get; set; }

        /// <summary>
        /// Unlike VDAdapterSerial.Mapping, this setter is public, so the whole dictionary can be
        /// replaced, including with null.
        /// </summary>
        [DataMember]
        public Dictionary<string, VDMapping> Mapping { get; set; } = new Dictionary<string, VDMapping>();
    }

    public class VDEndpointDescription
    {
        public VDEndpointDescription(string a_type)
        {
            Type = a_type;
            // An unknown type falls back to the type string itself through
            // VDEndpointTypes.GetDescription.
            Description = VDEndpointTypes.GetDescription(a_type);
        }

        public string Type { get; private set; }
        public string Description { get; private set; }
    }

    public class VDEndpointLicenseInfo
    {
        public VDEndpointLicenseInfo(string a_type, bool a_isLicensed)
        {
            Type = a_type;
            IsLicensed = a_isLicensed;
        }

        public string Type { get; private set; }
        /// <summary>
        /// IsLicensed is fixed at construction here, while VDAdapterLicenseInfo allows setting it
        /// later.
        /// </summary>
        public bool IsLicensed { get; private set; }
    }

    /// <summary>
    /// The endpoint types with their descriptions.
    /// </summary>
    public static class VDEndpointTypes
    {
        /// <summary>
        /// Keys compare ordinally and case-sensitively under the default comparer.
        /// </summary>
        private static readonly Dictionary<string, string> s_descriptions = new Dictionary<string, string>
        {
            { "COMMANDER", "XPhone Connect Commander" },
            { "WEBCLIENT", "AppLink web client" },
            { "CBYX", "XPhone Connect for Citrix" },
            { "LYNC", "Microsoft Lync" },
            { "XPS", "XPhone Server" },
        };

        public static IEnumerable<string> Types
        {
            // Returns the live key collection, whose enumeration order Dictionary does not
            // guarantee.
            get { return s_descriptions.Keys; }
        }

        public static string GetDescription(string a_type)
        {
            // GetDescription("webclient") returns "webclient", since only "WEBCLIENT" is a key. A
            // null type throws ArgumentNullException from TryGetValue.
            return s_descriptions.TryGetValue(a_type, out string description) ? description : a_type;
        }
    }
}
