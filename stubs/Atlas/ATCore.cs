// Stand-in of the Atlas host framework: core types (guids, product, settings, process, security, query, MAPI).
// Plain and small; only the members that the VDir module calls. See README.md.
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CALBEREL.Atlas
{
    /// <summary>
    /// Guid of an Atlas object, compared by value.
    /// </summary>
    [DataContract]
    public class ATGuid
    {
        [DataMember]
        private Guid m_value;

        public ATGuid(string a_value)
        {
            m_value = Guid.Parse(a_value);
        }

        private ATGuid(Guid a_value)
        {
            m_value = a_value;
        }

        public static ATGuid NewGuid()
        {
            return new ATGuid(Guid.NewGuid());
        }

        public static ATGuid EmptyGuid()
        {
            return new ATGuid(Guid.Empty);
        }

        public bool IsEmptyGuid
        {
            get { return m_value == Guid.Empty; }
        }

        public override bool Equals(object a_other)
        {
            return a_other is ATGuid other && other.m_value == m_value;
        }

        public override int GetHashCode()
        {
            return m_value.GetHashCode();
        }

        public override string ToString()
        {
            return m_value.ToString().ToUpperInvariant();
        }

        public static bool operator ==(ATGuid a_left, ATGuid a_right)
        {
            return Equals(a_left, a_right);
        }

        public static bool operator !=(ATGuid a_left, ATGuid a_right)
        {
            return !Equals(a_left, a_right);
        }
    }

    /// <summary>
    /// List of guids.
    /// </summary>
    public class ATGuidCollection
    {
        private readonly List<ATGuid> m_guids = new List<ATGuid>();

        public void Add(ATGuid a_guid)
        {
            m_guids.Add(a_guid);
        }

        public IEnumerator<ATGuid> GetEnumerator()
        {
            return m_guids.GetEnumerator();
        }
    }

    /// <summary>
    /// Result of an operation: a value or the error that prevented it.
    /// </summary>
    public class ATOperationResult<T>
    {
        public ATOperationResult(T a_value, string a_error)
        {
            Value = a_value;
            Error = a_error;
        }

        public T Value { get; private set; }

        public string Error { get; private set; }
    }

    /// <summary>
    /// The products of the Atlas server.
    /// </summary>
    public enum ATProductCALBEREL
    {
        Connect,
        Integrated,
        ClickOutlook,
        CTIConnect,
        CbyX
    }

    /// <summary>
    /// Installed product, read from the environment variable ATLAS_PRODUCT (default: Connect).
    /// </summary>
    public class ATProductInfoFromRegistry
    {
        public ATProductCALBEREL GetInstalledProduct()
        {
            string product = Environment.GetEnvironmentVariable("ATLAS_PRODUCT");
            return string.IsNullOrEmpty(product) ? ATProductCALBEREL.Connect : (ATProductCALBEREL)Enum.Parse(typeof(ATProductCALBEREL), product, true);
        }
    }

    public enum ATMapiSupportError
    {
        MAPUS_NOERROR = 0,
        MAPUS_NOTINSTALLED = 1
    }
}

namespace CALBEREL.Atlas.Mapi
{
    public interface IATMapiSupportConnector
    {
        int GetMapiSupport();
    }

    /// <summary>
    /// The MAPI connector needs Windows and Outlook: here it is never installed.
    /// </summary>
    public class ATMapiSupportConnector : IATMapiSupportConnector
    {
        public int GetMapiSupport()
        {
            return (int)ATMapiSupportError.MAPUS_NOTINSTALLED;
        }
    }
}

namespace CALBEREL.Atlas.Resource
{
    public class ATFormatString
    {
        private readonly string m_text;

        public ATFormatString(string a_text)
        {
            m_text = a_text;
        }

        public override string ToString()
        {
            return m_text;
        }
    }
}

namespace CALBEREL.Atlas.Query
{
    /// <summary>
    /// What a search asks for.
    /// </summary>
    public class ATQuery
    {
        public string SearchText { get; set; }
    }
}

namespace CALBEREL.Atlas.ExternalProcess
{
    public static class ATProcessInfo
    {
        /// <summary>Set by the host that boots the Atlas server process.</summary>
        public static bool IsInServerProcess { get; set; }

        public static bool IsClientProcess
        {
            get { return !IsInServerProcess; }
        }
    }
}

namespace CALBEREL.Atlas.Security
{
    public class ATSecurityManager
    {
        public static ATSecurityManager Instance { get; } = new ATSecurityManager();

        public void RegisterAssembly()
        {
        }
    }

    public static class AuthenticationCallContext
    {
        public static void DeleteContext()
        {
        }
    }
}

namespace CALBEREL.Atlas.Config
{
    public static class ATInstallation
    {
        /// <summary>Environment variable ATLAS_LYNC_INTEGRATION ("1" or "true"), default off.</summary>
        public static bool IsLyncIntegrationEnabled()
        {
            string value = Environment.GetEnvironmentVariable("ATLAS_LYNC_INTEGRATION");
            return value == "1" || string.Equals(value, "true", StringComparison.OrdinalIgnoreCase);
        }
    }

    public class ATGeneralSettingsManager
    {
        public static ATGeneralSettingsManager Instance { get; } = new ATGeneralSettingsManager();

        /// <summary>Environment variable ATLAS_URL_DOCUMENTATION.</summary>
        public string UrlDocumentation
        {
            get { return Environment.GetEnvironmentVariable("ATLAS_URL_DOCUMENTATION"); }
        }
    }
}

namespace CALBEREL.Atlas.Principals
{
    /// <summary>
    /// A user or group of a principal source (Atlas users, Active Directory, a Microsoft 365 tenant).
    /// </summary>
    public class ATPrincipal
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public List<string> MemberIds { get; } = new List<string>();
    }

    /// <summary>
    /// In-memory principal sources that a caller fills.
    /// </summary>
    public static class ATPrincipalSources
    {
        public static readonly List<ATPrincipal> AtlasUsers = new List<ATPrincipal>();
        public static readonly List<ATPrincipal> ActiveDirectory = new List<ATPrincipal>();
        public static readonly Dictionary<string, List<ATPrincipal>> M365Tenants = new Dictionary<string, List<ATPrincipal>>();
    }
}
