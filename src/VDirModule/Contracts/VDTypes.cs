/*
 * Shared contract types of the virtual-directory module: licence data, result wrappers, directory
 * configuration, exceptions, the module log, mapping serialisation, fixed resource texts and a
 * static stop event. Most types are plain holders whose values are set in constructors and read
 * through getters. VDDirectorySerial keeps its tenant and client ids as prefixed lines inside its
 * config string collection, which GetM365Config parses and SetM365Config rewrites.
 * VDMappingSerialisationServices turns a VDMapping into a Base64 string and back through one
 * shared serializer, so both directions use the same root type.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Runtime.Serialization;
using System.Xml;

using CALBEREL.Atlas.Log;
using CALBEREL.Atlas.VDir.Mapping;

namespace CALBEREL.Atlas.VDir
{
    #region Licensing

    /// <summary>
    /// Licence mode of the engine, ordered: Unlicensed &lt; Personal &lt; Licensed.
    /// </summary>
    public enum VDLicensedMode
    {
        /// <summary>
        /// Explicit values set the numeric order, so modes can be compared with &lt; and &gt; and
        /// cast to and from int regardless of declaration order.
        /// </summary>
        Unlicensed = 0,
        Personal = 1,
        Licensed = 2
    }

    /// <summary>
    /// Counts of the licences the engine looks at.
    /// </summary>
    public class VDLicenseInfo
    {
        private readonly int m_officeCount;
        private readonly int m_officePlusCount;
        private readonly int m_appLinkCount;

        public VDLicenseInfo(int a_officeCount, int a_officePlusCount, int a_appLinkCount)
        {
            m_officeCount = a_officeCount;
            m_officePlusCount = a_officePlusCount;
            m_appLinkCount = a_appLinkCount;
        }

        /// <summary>
        /// Only the app link count has a getter; the two office counts are read solely by
        /// HasAnyLicense.
        /// </summary>
        public int GetAppLinkLicenseCount()
        {
            return m_appLinkCount;
        }

        public bool HasAnyLicense()
        {
            // True when at least one count is positive; zero or negative counts all mean none.
            // Example: (0, 0, 2) gives true, (0, -1, 0) gives false.
            return m_officeCount > 0 || m_officePlusCount > 0 || m_appLinkCount > 0;
        }
    }

    /// <summary>
    /// A warning of the engine about a licence limit.
    /// </summary>
    public class VDLicenseWarning
    {
        public string Message { get; set; }
    }

    public class VDLicensePackage
    {
        /// <summary>
        /// The collection is held by reference, so later changes made by the caller show through
        /// Licenses.
        /// </summary>
        public VDLicensePackage(string a_licenseNumber, StringCollection a_licenses)
        {
            LicenseNumber = a_licenseNumber;
            Licenses = a_licenses;
        }

        public string LicenseNumber { get; private set; }

        public StringCollection Licenses { get; private set; }
    }

    public class VDLicensePackageCbyX
    {
        /// <summary>Product code to name and count.</summary>
        public Dictionary<int, Tuple<string, int>> Products { get; } = new Dictionary<int, Tuple<string, int>>();

        public void Add(int a_code, string a_name, int a_count)
        {
            // The indexer overwrites an earlier entry with the same code instead of throwing, so
            // Add(7, "A", 5) followed by Add(7, "B", 2) leaves one entry holding ("B", 2).
            Products[a_code] = Tuple.Create(a_name, a_count);
        }
    }

    public class VDProductLicenseListEntry
    {
        public VDProductLicenseListEntry(string a_productName, string a_licenseType, int a_totalCount, int a_leasedCount)
        {
            ProductName = a_productName;
            LicenseType = a_licenseType;
            TotalCount = a_totalCount;
            LeasedCount = a_leasedCount;
        }

        public string ProductName { get; private set; }
        public string LicenseType { get; private set; }
        public int TotalCount { get; private set; }
        public int LeasedCount { get; private set; }
    }

    public class VDAppLinkConfigInfo
    {
        public VDAppLinkConfigInfo(bool a_isLicensed, List<string> a_applicationIds)
        {
            IsLicensed = a_isLicensed;
            // The list is held by reference and shared with the caller.
            ApplicationIds = a_applicationIds;
        }

        public bool IsLicensed { get; private set; }

        public List<string> ApplicationIds { get; private set; }
    }

    public class VDCloudLicenseInfo
    {
        public DateTime LicenseValidUntil { get; set; }
        public VDLicensedMode LicensedMode { get; set; }
        public int AdapterCount { get; set; }
    }

    #endregion

    #region Results

    public class VDResultError
    {
        public VDResultError(string a_message)
        {
            Message = a_message;
        }

        public string Message { get; private set; }
    }

    /// <summary>
    /// A value, or the error that prevented it.
    /// </summary>
    public class VDResult<T>
    {
        /// <summary>
        /// A result fails exactly when Error is non-null, and Value is kept either way, so callers
        /// check IsFailure before trusting it. Example: new VDResult&lt;int&gt;(5, "timeout")
        /// reports failure while Value is still 5.
        /// </summary>
        public VDResult(T a_value, string a_error)
        {
            Value = a_value;
            Error = a_error;
        }

        public bool IsFailure
        {
            get { return Error != null; }
        }

        public T Value { get; private set; }

        public string Error { get; private set; }
    }

    /// <summary>
    /// A value, or the error that prevented it.
    /// </summary>
    public class VDResult<T, TError> where TError : class
    {
        /// <summary>
        /// The class constraint on TError lets IsFailure compare Error with null; a value-type
        /// error could never be null, so failure could not be told apart.
        /// </summary>
        public VDResult(T a_value, TError a_error)
        {
            Value = a_value;
            Error = a_error;
        }

        public bool IsFailure
        {
            get { return Error != null; }
        }

        public T Value { get; private set; }

        public TError Error { get; private set; }
    }

    public enum VDTenantRegistrationState
    {
        NotRegistered,
        Registered
    }

    #endregion

    #region Information

    /// <summary>
    /// The fields of a virtual directory.
    /// </summary>
    public class VDConfigSchema
    {
        public string[] Fields { get; set; }
    }

    public class VDWebHelpInfo
    {
        public string WebUrl { get; set; }
    }

    public class VDLogCategoryInfo
    {
        public string Description { get; set; }
        public string Key { get; set; }
        public string Name { get; set; }
        public ATLogLevel LogLevel { get; set; }
    }

    /// <summary>
    /// Counters of the searches of an adapter or endpoint.
    /// </summary>
    public class VDSearchStatistic
    {
        public int SearchCount { get; set; }
        public int RecordCount { get; set; }
    }

    #endregion

    #region Directory

    /// <summary>
    /// Configuration of a virtual directory.
    /// </summary>
    [DataContract]
    public class VDDirectorySerial
    {
        /// <summary>
        /// Config lines starting with these prefixes carry the tenant and client ids; the rest of
        /// each line after the prefix is the id itself.
        /// </summary>
        private const string M365TenantPrefix = "M365TenantId=";
        private const string M365ClientPrefix = "M365ClientId=";

        public VDDirectorySerial(ATGuid a_guid)
        {
            Guid = a_guid;
        }

        /// <summary>
        /// Delegates to the guid constructor with a fresh guid, so every directory created by name
        /// gets a new identity.
        /// </summary>
        public VDDirectorySerial(string a_name)
            : this(ATGuid.NewGuid())
        {
            Name = a_name;
        }

        [DataMember]
        public ATGuid Guid { get; private set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public StringCollection ConfigStringCollection { get; set; } = new StringCollection();

        /// <summary>The Microsoft 365 app configuration kept in the config strings, or null.</summary>
        public VDM365AppConfig GetM365Config()
        {
            VDM365AppConfig config = null;
            // A null collection is read as empty; DataContract deserialisation does not run
            // property initializers, so ConfigStringCollection can be null after loading.
            foreach (string line in ConfigStringCollection ?? new StringCollection())
            {
                // The result is null only if no line has either prefix; with only a tenant line,
                // ClientId stays null. When a prefix appears twice, the later line wins. Example:
                // lines "M365TenantId=a", "X=1", "M365TenantId=b" give TenantId "b" and ClientId
                // null.
                if (line.StartsWith(M365TenantPrefix))
                {
                    config = config ?? new VDM365AppConfig();
                    config.TenantId = line.Substring(M365TenantPrefix.Length);
                }
                else if (line.StartsWith(M365ClientPrefix))
                {
                    config = config ?? new VDM365AppConfig();
                    config.ClientId = line.Substring(M365ClientPrefix.Length);
                }
            }
            return config;
        }

        public void SetM365Config(VDM365AppConfig a_config)
        {
            var lines = new StringCollection();
            // Keeps every line without either prefix, in its original order, and drops all
            // prefixed lines, duplicates included, before the new pair is added.
            foreach (string line in ConfigStringCollection ?? new StringCollection())
            {
                if (!line.StartsWith(M365TenantPrefix) && !line.StartsWith(M365ClientPrefix))
                {
                    lines.Add(line);
                }
            }
            // A null config only removes the ids. Otherwise both lines are written together, and a
            // null id becomes the bare prefix, which GetM365Config reads back as an empty string
            // rather than null.
            if (a_config != null)
            {
                lines.Add(M365TenantPrefix + a_config.TenantId);
                lines.Add(M365ClientPrefix + a_config.ClientId);
            }
            // The property receives a new collection, so anyone still holding the old one does not
            // see the change.
            ConfigStringCollection = lines;
        }
    }

    /// <summary>
    /// The Microsoft 365 app of a virtual directory.
    /// </summary>
    public class VDM365AppConfig
    {
        public string TenantId { get; set; }
        public string ClientId { get; set; }
    }

    #endregion

    #region Exceptions

    public class VDGeneralException : Exception
    {
        /// <summary>
        /// a_inner must not be null: its Message is read for the base constructor, so a null inner
        /// fails with a NullReferenceException before the exception is built.
        /// </summary>
        public VDGeneralException(Exception a_inner)
            : base(a_inner.Message, a_inner)
        {
        }
    }

    public class VDEngineNotStartedException : Exception
    {
        public VDEngineNotStartedException()
            : base("The VDir engine is not activated.")
        {
        }
    }

    public class VDObjectNotFoundException : Exception
    {
        /// <summary>
        /// Example: kind "Adapter" gives "Adapter '&lt;guid text&gt;' not found.", with the guid
        /// formatted by its ToString.
        /// </summary>
        public VDObjectNotFoundException(string a_kind, ATGuid a_guid)
            : base(string.Format("{0} '{1}' not found.", a_kind, a_guid))
        {
        }
    }

    public class VDObjectNameExistsException : Exception
    {
        public VDObjectNameExistsException(string a_kind, string a_name)
            : base(string.Format("{0} '{1}' exists already.", a_kind, a_name))
        {
        }
    }

    #endregion

    #region Services

    /// <summary>
    /// The logs of the VDir module (module id "VDir").
    /// </summary>
    public static class Log
    {
        /// <summary>
        /// Created once, when Log is first used, and shared by every caller of the module's common
        /// log.
        /// </summary>
        public static ATLog Common { get; } = new ATLog("VDir", "Common", ATLogLevel.Error);
    }

    /// <summary>
    /// Stores mappings as strings: DataContract in binary XML, Base64 encoded.
    /// </summary>
    public static class VDMappingSerialisationServices
    {
        /// <summary>
        /// One serializer rooted at VDMapping serves both methods, so a string written by
        /// ToBinaryString reads back through FromBinaryString with the same root type.
        /// </summary>
        private static readonly DataContractSerializer s_serializer = new DataContractSerializer(typeof(VDMapping));

        public static string ToBinaryString(VDMapping a_mapping, StreamingContext a_context)
        {
            using (var stream = new MemoryStream())
            {
                // The writer is disposed before ToArray so its buffered binary XML is flushed into
                // the stream; reading the stream while the writer is still open could return
                // incomplete data.
                using (XmlDictionaryWriter writer = XmlDictionaryWriter.CreateBinaryWriter(stream))
                {
                    s_serializer.WriteObject(writer, a_mapping);
                }
                // Base64 makes the binary XML storable as text at four characters per three bytes.
                // Example: 300 bytes become 400 characters.
                return Convert.ToBase64String(stream.ToArray());
            }
        }

        public static object FromBinaryString(string a_data, StreamingContext a_context)
        {
            // Invalid Base64 throws FormatException before any XML is read. Max quotas lift the
            // reader's default limits on depth, string length and array size, so large mappings
            // load. The result comes back as object, and callers cast it to VDMapping.
            using (XmlDictionaryReader reader = XmlDictionaryReader.CreateBinaryReader(Convert.FromBase64String(a_data), XmlDictionaryReaderQuotas.Max))
            {
                return s_serializer.ReadObject(reader);
            }
        }
    }

    public static class VDServices
    {
        /// <summary>
        /// Releases the module's services on stop. VDConfig keeps its own state; nothing else is held.
        /// </summary>
        public static void Deinit()
        {
        }
    }

    #endregion

    #region Resources

    public static class VDirSrvResX
    {
        public static string Ids_ModuleDisplayName
        {
            get { return "XPhone Connect Directory"; }
        }

        public static string Ids_defaultCommanderEndpointName
        {
            get { return "Commander"; }
        }

        public static string Ids_DefaultLyncEndpointName
        {
            get { return "Lync"; }
        }

        public static string Ids_DefaultXPSUserAdapterName
        {
            get { return "XPhone Server Users"; }
        }

        public static string Ids_DefaultXPSEndpointName
        {
            get { return "XPhone Server"; }
        }

        public static string Ids_VDEngineCouldNotBeLoaded
        {
            get { return "The VDir engine could not be loaded."; }
        }

        public static string Ids_VDRootCouldNotBeCreated(string a_error)
        {
            return string.Format("The VDir root entry could not be created: {0}", a_error);
        }

        public static string Ids_VDObjectCouldNotBeCreated(string a_kind, string a_what)
        {
            return string.Format("The {0} could not be created: {1}", a_kind, a_what);
        }

        public static string Ids_VDObjectCouldNotBeAdded(string a_kind, string a_name, string a_error)
        {
            return string.Format("The {0} '{1}' could not be added: {2}", a_kind, a_name, a_error);
        }
    }

    public static class VDirCltResX
    {
        public static string Ids_VDEndpointDescriptionCbyXName
        {
            get { return "CbyX"; }
        }
    }

    #endregion
}

namespace CALBEREL.Atlas.VDir.Config.M365
{
    /// <summary>
    /// The permissions granted to the Microsoft 365 app of a virtual directory.
    /// </summary>
    public class VDM365AppPermissions
    {
    }
}

namespace CALBEREL.Atlas.VDir.ExternalProcess.Server
{
    /// <summary>
    /// Tells external processes of the engine that the module stops.
    /// </summary>
    public static class VDStopNotifier
    {
        /// <summary>
        /// A static event: subscribers stay referenced until they unsubscribe.
        /// </summary>
        public static event EventHandler Close;

        /// <summary>
        /// The handler is copied first so that a subscriber removed between the null check and the
        /// call cannot cause a NullReferenceException; sender is null because the event is static.
        /// </summary>
        public static void RaiseCloseEvent()
        {
            EventHandler handler = Close;
            if (handler != null)
            {
                handler(null, EventArgs.Empty);
            }
        }
    }
}
