/*
 * Stores one endpoint's settings as a directory object, in the same way as the adapter
 * counterpart. CopyFrom fills the fields from a VDEndpointSerial and encodes each mapping as a
 * binary string. GetEndpointSerial builds a new serial and decodes them again. The phone number
 * format is kept as an int and cast to VDPhoneNumberFormat on each read. The size limit and the
 * endpoint type have no public property, so they travel only through the serial object. CanSave
 * checks the name, the type and the guid before Save inserts the object under a parent.
 */
using System;
using Directory = CALBEREL.Atlas.Directory;
using Mapping = CALBEREL.Atlas.VDir.Mapping;
using Serialization = System.Runtime.Serialization;
using Text = System.Text;
using Specialized = System.Collections.Specialized;
using System.Collections.Generic;

namespace CALBEREL.Atlas.VDir.Endpoint
{
    /// <summary>
    /// Binds this class to the directory object class named by DBDefines.ENDPOINT_OBJECT_CLASS.
    /// </summary>
    [Directory.ATDirectoryClassAttribute(DBDefines.ENDPOINT_OBJECT_CLASS)]
    class DBEndpoint : Directory.ATDirectoryClass
    {
        // ctor
        public DBEndpoint() { }

        public DBEndpoint(ATGuid a_key)
            : base(a_key)
        {
        }
        /// <summary>
        /// a_endpointSerial must not be null, because its Guid is read before CopyFrom's null
        /// check.
        /// </summary>
        public DBEndpoint(VDEndpointSerial a_endpointSerial)
            : base(a_endpointSerial.Guid)
        {
            CopyFrom(a_endpointSerial);
        }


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
        public string EndpointDescription
        {
            get
            {
                return m_endpointDesc;
            }
            set
            {
                m_endpointDesc = value;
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
        /// <summary>
        /// The value is stored as an int and cast on each read. The default of -1 is handed out by
        /// this cast even though no assignment has been made.
        /// </summary>
        public VDPhoneNumberFormat PhoneNumberFormat
        {
            get
            {
                return (VDPhoneNumberFormat)m_phoneNumberFormatInt;
            }
            set
            {
                m_phoneNumberFormatInt = (int)value;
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
        /// False when the name or type is empty or null, or the guid is empty. Only CopyFrom sets
        /// m_endpointType here.
        /// </summary>
        public bool CanSave()
        {
            if (string.IsNullOrEmpty(m_name)
                || string.IsNullOrEmpty(m_endpointType)
                || ObjectGuid.IsEmptyGuid)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Does not check CanSave. The RDN is ENDPOINT_RDN, a dash and the guid text, inserted
        /// under a_parentGuid.
        /// </summary>
        public void Save(ATGuid a_parentGuid)
        {
            System.Text.StringBuilder rdn = new System.Text.StringBuilder(DBDefines.ENDPOINT_RDN);
            rdn.Append("-");
            rdn.Append(ObjectGuid.ToString());

            Insert(rdn.ToString(), a_parentGuid);
        }

        #region Compatibility
        [Directory.ATDirectoryClassMember(DBDefines.ENDPOINT_NAME)]
        private string m_name;
        [Directory.ATDirectoryClassMember(DBDefines.ENDPOINT_DESCRIPTION)]
        private string m_endpointDesc;
        [Directory.ATDirectoryClassMember(DBDefines.ENDPOINT_TYPE)]
        private string m_endpointType;
        [Directory.ATDirectoryClassMember(DBDefines.ENDPOINT_SERIAL, -1)]
        private string m_serialData;
        [Directory.ATDirectoryClassMember(DBDefines.ENDPOINT_CONFIG)]
        private Specialized.StringCollection m_config;
        [Directory.ATDirectoryClassMember(DBDefines.ENDPOINT_DIALPARAM)]
        private ATGuid m_dialParam = ATGuid.EmptyGuid();
        [Directory.ATDirectoryClassMember(DBDefines.ENDPOINT_PHONENUMBERFORMAT)]
        private int m_phoneNumberFormatInt = -1;
        [Directory.ATDirectoryClassMember(DBDefines.ENDPOINT_AUTOSTART)]
        private bool m_autostart = true;
        [Directory.ATDirectoryClassMember(DBDefines.ENDPOINT_MAPPING)]
        private string[] m_serializedMappings = new string[] { };
        [Directory.ATDirectoryClassMember(DBDefines.ENDPOINT_SIZE_LIMIT)]
        private int m_sizeLimit = 100;

        #endregion

        #region Endpoint Serial

        /// <summary>
        /// Copies every stored field into a new serial and decodes each mapping string with a
        /// Persistence context, adding it under its Name.
        /// </summary>
        public VDEndpointSerial GetEndpointSerial()
        {
            VDEndpointSerial endpointSerial = new VDEndpointSerial();
            endpointSerial.Guid = ObjectGuid;
            endpointSerial.Name = m_name;
            endpointSerial.Description = m_endpointDesc;
            endpointSerial.EndpointType = m_endpointType;
            endpointSerial.SerialData = m_serialData;
            endpointSerial.ConfigStringCollection = m_config;
            endpointSerial.DialParamGuid = m_dialParam;
            endpointSerial.PhoneNumberFormat = (VDPhoneNumberFormat)m_phoneNumberFormatInt;
            endpointSerial.Autostart = m_autostart;
            endpointSerial.SizeLimit = m_sizeLimit;
            foreach (string serializedMapping in m_serializedMappings)
            {
                Mapping.VDMapping mapping = (Mapping.VDMapping)VDMappingSerialisationServices.FromBinaryString(serializedMapping, new Serialization.StreamingContext(Serialization.StreamingContextStates.Persistence));
                endpointSerial.Mapping.Add(mapping.Name, mapping);
            }

            return endpointSerial;
        }

        /// <summary>
        /// Overwrites every field, including the size limit and the int form of the phone format.
        /// </summary>
        public void CopyFrom(VDEndpointSerial a_endpointSerial)
        {
            if (a_endpointSerial == null) { throw new ArgumentNullException("a_endpointSerial"); }

            m_name = a_endpointSerial.Name;
            m_endpointDesc = a_endpointSerial.Description;
            m_endpointType = a_endpointSerial.EndpointType;
            m_serialData = a_endpointSerial.SerialData;
            m_config = a_endpointSerial.ConfigStringCollection;
            m_dialParam = a_endpointSerial.DialParamGuid;
            m_phoneNumberFormatInt = (int)a_endpointSerial.PhoneNumberFormat;
            m_autostart = a_endpointSerial.Autostart;
            m_sizeLimit = a_endpointSerial.SizeLimit;
            // Replaces any earlier mapping strings with a new array sized to the incoming count.
            m_serializedMappings = new string[a_endpointSerial.Mapping.Count];
            int i = 0;
            foreach (KeyValuePair<string, Mapping.VDMapping> entry in a_endpointSerial.Mapping)
            {
                m_serializedMappings[i++] = VDMappingSerialisationServices.ToBinaryString(entry.Value, new Serialization.StreamingContext(Serialization.StreamingContextStates.Persistence));
            }
        }
        #endregion
    }
}
