/*
 * Stores one adapter's settings as a directory object. The fields marked with
 * ATDirectoryClassMember hold the stored values, and the class converts between those fields and a
 * VDAdapterSerial. CopyFrom fills the fields from a serial object and turns each mapping into a
 * binary string. GetAdapterSerial builds a new serial object and decodes those strings back into
 * mappings. CanSave checks that a name, a type and a non-empty guid are present before Save
 * inserts the object under a parent. Priority is held between 1 and 999 on both read and write.
 */
using System;
using Directory = CALBEREL.Atlas.Directory;
using Mapping = CALBEREL.Atlas.VDir.Mapping;
using Security = CALBEREL.Atlas.VDir.Security;
using Serialization = System.Runtime.Serialization;
using Text = System.Text;
using Specialized = System.Collections.Specialized;
using System.Collections.Generic;

namespace CALBEREL.Atlas.VDir.Adapter
{

    /// <summary>
    /// Binds this class to the directory object class named by DBDefines.ADAPTER_OBJECT_CLASS.
    /// </summary>
    [Directory.ATDirectoryClassAttribute(DBDefines.ADAPTER_OBJECT_CLASS)]
    class DBAdapter : Directory.ATDirectoryClass
    {
        // ctor
        public DBAdapter()
        {
        }

        /// <summary>
        /// Uses an existing key, so every field keeps its declared default until it is set or
        /// copied in.
        /// </summary>
        internal DBAdapter(ATGuid a_key)
            : base(a_key)
        {
        }
        /// <summary>
        /// a_adapterSerial must not be null, because its Guid is read for the base constructor
        /// before CopyFrom and its null check run.
        /// </summary>
        internal DBAdapter(VDAdapterSerial a_adapterSerial)
            : base(a_adapterSerial.Guid)
        {
            CopyFrom(a_adapterSerial);
        }

        #region Adapter Data

        /// <summary>
        /// Read-only, because the identity comes from the base object's ObjectGuid, which is fixed
        /// at construction.
        /// </summary>
        public ATGuid Guid
        {
            get { return ObjectGuid; }
        }

        public string Name
        {
            get
            {
                return m_name;
            }
            set
            {
                m_name = value;
            }
        }
        public string DisplayName
        {
            get
            {
                return m_displayName;
            }
            set
            {
                m_displayName = value;
            }
        }
        public string AdapterDescription
        {
            get
            {
                return m_adapterDesc;
            }
            set
            {
                m_adapterDesc = value;
            }
        }
        public Security.VDAccessControlList Acl
        {
            get
            {
                return m_acl;
            }
            set
            {
                m_acl = value;
            }
        }
        public ATGuid DialParam
        {
            get
            {
                return m_dialParam;
            }
            set
            {
                m_dialParam = value;
            }
        }
        public bool Autostart
        {
            get
            {
                return m_autostart;
            }
            set
            {
                m_autostart = value;
            }
        }
        /// <summary>
        /// The getter clamps too and writes the clamped value back, so a field value that never
        /// went through the setter is normalized on first read. For example, 0 becomes 1 and 1500
        /// becomes 999.
        /// </summary>
        public int Priority
        {
            get
            {
                if (m_priority > 999)
                {
                    m_priority = 999;
                }
                if (m_priority < 1)
                {
                    m_priority = 1;
                }
                return m_priority;
            }
            set
            {
                // Out-of-range values are clamped rather than rejected: 0 is stored as 1 and 5000
                // as 999.
                if (value > 999)
                {
                    m_priority = 999;
                    return;
                }
                else if (value < 1)
                {
                    m_priority = 1;
                    return;
                }
                m_priority = value;
            }
        }
        public bool UseFuzzySearch
        {
            get
            {
                return m_useFuzzySearch;
            }
            set
            {
                m_useFuzzySearch = value;
            }
        }
        /// <summary>
        /// Returns false when the name or type is null or empty, or the guid is empty. Within this
        /// class only CopyFrom sets m_adapterType, so an adapter built without a serial cannot be
        /// saved.
        /// </summary>
        public bool CanSave()
        {
            if (string.IsNullOrEmpty(m_name) || string.IsNullOrEmpty(m_adapterType) || ObjectGuid.IsEmptyGuid)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Save does not call CanSave itself. The RDN is ADAPTER_RDN, a dash and the guid text, so
        /// the RDN is unique per guid under the given parent.
        /// </summary>
        public void Save(ATGuid a_parentGuid)
        {
            System.Text.StringBuilder rdn = new System.Text.StringBuilder(DBDefines.ADAPTER_RDN);
            rdn.Append("-");
            rdn.Append(ObjectGuid.ToString());

            Insert(rdn.ToString(), a_parentGuid);
        }

        #endregion

        #region Compatibility
        [Directory.ATDirectoryClassMember(DBDefines.ADAPTER_NAME)]
        private string m_name;
        [Directory.ATDirectoryClassMember(DBDefines.ADAPTER_DISPLAYNAME)]
        private string m_displayName;
        [Directory.ATDirectoryClassMember(DBDefines.ADAPTER_DESCRIPTION)]
        private string m_adapterDesc;
        [Directory.ATDirectoryClassMember(DBDefines.ADAPTER_TYPE)]
        private string m_adapterType;
        [Directory.ATDirectoryClassMember(DBDefines.ADAPTER_SERIAL, -1)]
        private string m_serialData;
        [Directory.ATDirectoryClassMember(DBDefines.ADAPTER_CONFIG)]
        private Specialized.StringCollection m_config;
        [Directory.ATDirectoryClassMember(DBDefines.ADAPTER_ACL, -1)]
        private Security.VDAccessControlList m_acl = Atlas.VDir.Security.VDAccessControlList.EveryoneReadOnly;
        [Directory.ATDirectoryClassMember(DBDefines.ADAPTER_DIALPARAM)]
        private ATGuid m_dialParam = ATGuid.EmptyGuid();
        [Directory.ATDirectoryClassMember(DBDefines.ADAPTER_AUTOSTART)]
        private bool m_autostart = true;
        [Directory.ATDirectoryClassMember(DBDefines.ADAPTER_MAPPING)]
        private string[] m_serializedMappings = new string[] { };
        [Directory.ATDirectoryClassMember(DBDefines.ADAPTER_CACHE)]
        private VDAdapterCache m_cache = new VDAdapterCache();
        [Directory.ATDirectoryClassMember(DBDefines.ADAPTER_CLASSIFICATION)]
        private string m_classification = "common";
        [Directory.ATDirectoryClassMember(DBDefines.ADAPTER_PRIORITY)]
        private int m_priority = 300;
        [Directory.ATDirectoryClassMember(DBDefines.ADAPTER_USEFUZZYSEARCH)]
        private bool m_useFuzzySearch = true;
        #endregion

        #region Adapter Serial

        /// <summary>
        /// Builds a fresh serial object from the fields. Priority is read through its property, so
        /// an out-of-range stored value leaves clamped.
        /// </summary>
        public VDAdapterSerial GetAdapterSerial()
        {
            VDAdapterSerial adapterSerial = new VDAdapterSerial();
            adapterSerial.Guid = ObjectGuid;
            adapterSerial.Name = m_name;
            adapterSerial.DisplayName = m_displayName;
            adapterSerial.Description = m_adapterDesc;
            adapterSerial.AdapterType = m_adapterType;
            adapterSerial.SerialData = m_serialData;
            adapterSerial.ConfigStringCollection = m_config;
            adapterSerial.Acl = m_acl;
            adapterSerial.DialParamGuid = m_dialParam;
            adapterSerial.Autostart = m_autostart;
            adapterSerial.Cache = m_cache;
            adapterSerial.Classification = m_classification;
            adapterSerial.Priority = Priority;
            adapterSerial.UseFuzzySearch = UseFuzzySearch;

            // Each stored string is decoded with a Persistence streaming context, matching the
            // context CopyFrom uses to encode, and the result is added under the mapping's own
            // Name.
            foreach (string serializedMapping in m_serializedMappings)
            {
                Mapping.VDMapping mapping = (Mapping.VDMapping)VDMappingSerialisationServices.FromBinaryString(serializedMapping, new Serialization.StreamingContext(Serialization.StreamingContextStates.Persistence));
                adapterSerial.Mapping.Add(mapping.Name, mapping);
            }

            return adapterSerial;
        }

        /// <summary>
        /// Mirrors GetAdapterSerial field for field. Priority goes through its setter, so a serial
        /// carrying 0 ends up as 1.
        /// </summary>
        public void CopyFrom(VDAdapterSerial a_adapterSerial)
        {
            if (a_adapterSerial == null) { throw new ArgumentNullException("a_adapterSerial"); }
            m_name = a_adapterSerial.Name;
            m_displayName = a_adapterSerial.DisplayName;
            m_adapterDesc = a_adapterSerial.Description;
            m_adapterType = a_adapterSerial.AdapterType;
            m_serialData = a_adapterSerial.SerialData;
            m_config = a_adapterSerial.ConfigStringCollection;
            m_acl = a_adapterSerial.Acl;
            m_dialParam = a_adapterSerial.DialParamGuid;
            m_autostart = a_adapterSerial.Autostart;
            m_cache = a_adapterSerial.Cache;
            m_classification = a_adapterSerial.Classification;
            Priority = a_adapterSerial.Priority;
            UseFuzzySearch = a_adapterSerial.UseFuzzySearch;
            // A new array sized to the mapping count replaces the old one, so mappings from an
            // earlier copy are dropped. Entries are stored in the dictionary's enumeration order.
            m_serializedMappings = new string[a_adapterSerial.Mapping.Count];
            int i = 0;
            foreach (KeyValuePair<string, Mapping.VDMapping> entry in a_adapterSerial.Mapping)
            {
                m_serializedMappings[i++] = VDMappingSerialisationServices.ToBinaryString(entry.Value, new Serialization.StreamingContext(Serialization.StreamingContextStates.Persistence));
            }
        }
        #endregion
    }
}
