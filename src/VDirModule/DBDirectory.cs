/*
 * Keeps one virtual directory entry in the directory store, along with in-memory caches of its
 * endpoints and adapters keyed by guid. Read loads the entry and rebuilds both caches from its
 * child objects. The Add, Modify and Remove methods check a serial, write the change to the store
 * and only then update the cache. Save writes the directory first and then every cached child
 * under it. Name and config arrive from a VDDirectorySerial through CopyFrom or CopyConfigFrom and
 * leave through GetDirectorySerial, while endpoints and adapters travel separately as their own
 * serials.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Collections.Specialized;

using Unity;

using CALBEREL.Atlas.Directory;

using CALBEREL.Atlas.VDir.Endpoint;
using CALBEREL.Atlas.VDir.Adapter;

namespace CALBEREL.Atlas.VDir
{
    /// <summary>
    /// Registered under DBDefines.VDIR_OBJECT_CLASS. Its endpoints and adapters are found in Read
    /// by their own object class constants.
    /// </summary>
    [ATDirectoryClassAttribute(DBDefines.VDIR_OBJECT_CLASS)]
    internal class DBDirectory : ATDirectoryClass
    {
        #region DIRECTORY

        #region MEMBERS

        /// <summary>
        /// The two attributed fields are tied to directory attribute keys through
        /// ATDirectoryClassMemberAttribute. The two dictionaries below carry no attribute and are
        /// filled by Read instead.
        /// </summary>
        [ATDirectoryClassMemberAttribute(DBDefines.VDIR_NAME)]
        private string m_name;

        [ATDirectoryClassMemberAttribute(DBDefines.VDIR_CONFIG)]
        private StringCollection m_config = new StringCollection();

        /// <summary>
        /// Caches keyed by child guid. AddEndpoint and AddAdapter reject a guid that is already
        /// present, and Read clears before refilling so that Dictionary.Add does not throw on a
        /// repeated read.
        /// </summary>
        private Dictionary<ATGuid, DBEndpoint> m_endpoints = new Dictionary<ATGuid,DBEndpoint>();
        private Dictionary<ATGuid, DBAdapter> m_adapters = new Dictionary<ATGuid,DBAdapter>();

        #endregion

        #region PUBLIC

        /// <summary>
        /// Creates a directory with a fresh guid, no name and an empty config.
        /// </summary>
        public DBDirectory()
            : base(ATGuid.NewGuid())
        {
        }

        public DBDirectory(ATGuid a_key)
            : base(a_key)
        {
        }

        /// <summary>
        /// Takes the guid from the serial and then name and config. Both child caches start empty
        /// because CopyFrom clears them.
        /// </summary>
        public DBDirectory(VDDirectorySerial a_vdSerial)
            : base(a_vdSerial.Guid)
        {
            CopyFrom(a_vdSerial);
        }

        #endregion

        #region PROPERTIES

        public ATGuid Guid
        {
            get { return ObjectGuid; }
        }

        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        #endregion
		
        #region FUNCTIONS

        /// <summary>
        /// The entry name is VDIR_RDN, a hyphen and this guid, so each directory gets a distinct
        /// name under a_parentGuid. The directory is inserted first, then each endpoint and adapter
        /// is saved with this object's guid as its parent.
        /// </summary>
        public void Save(ATGuid a_parentGuid)
        {
            StringBuilder dn = new StringBuilder(DBDefines.VDIR_RDN);
            dn.Append("-");
            dn.Append(this.ObjectGuid.ToString());

            Insert(dn.ToString(), a_parentGuid);

            foreach (DBEndpoint endpoint in m_endpoints.Values)
                endpoint.Save(ObjectGuid);

            foreach (DBAdapter adapter in m_adapters.Values)
                adapter.Save(ObjectGuid); 
        }

        /// <summary>
        /// Reloads this entry, then replaces both caches. Each child of a_guid queried with the
        /// adapter or endpoint object class is read into a new DBAdapter or DBEndpoint and added
        /// under its guid.
        /// </summary>
        public override void Read(ATGuid a_guid)
        {
            base.Read(a_guid);
            
            m_adapters.Clear();
            foreach (ATDirectoryObject objAdapter in ATDirectoryServices.GetChildObjects(a_guid, new string[] { }, new string[] { DBDefines.ADAPTER_OBJECT_CLASS }, false))
            {
                DBAdapter adapter = new DBAdapter(objAdapter.ObjectGuid);
                adapter.Read(objAdapter.ObjectGuid);
                m_adapters.Add(adapter.Guid, adapter);
            }

            m_endpoints.Clear();
            foreach (ATDirectoryObject objEndpoint in ATDirectoryServices.GetChildObjects(a_guid, new string[] { }, new string[] { DBDefines.ENDPOINT_OBJECT_CLASS }, false))
            {
                DBEndpoint endpoint = new DBEndpoint(objEndpoint.ObjectGuid);
                endpoint.Read(objEndpoint.ObjectGuid);
                m_endpoints.Add(endpoint.Guid, endpoint);
            }
        }

        /// <summary>
        /// Builds a new list from the cache. Endpoints whose serial comes back null are left out,
        /// so the count can be lower than the number cached.
        /// </summary>
        public List<VDEndpointSerial> GetEndpoints()
        {
            List<VDEndpointSerial> endpoints = new List<VDEndpointSerial>();

            foreach (DBEndpoint dbEndpoint in m_endpoints.Values)
            {
                VDEndpointSerial endpoint = dbEndpoint.GetEndpointSerial();
                if (endpoint != null)
                {
                    endpoints.Add(endpoint);
                }
            }
            return endpoints;
        }

        /// <summary>
        /// An unknown guid raises VDObjectNotFoundException rather than returning null.
        /// </summary>
        public VDEndpointSerial GetEndpoint(ATGuid a_endpointGuid)
        {
            if (!m_endpoints.ContainsKey(a_endpointGuid))
                throw new VDObjectNotFoundException("Endpoint", a_endpointGuid);

            return m_endpoints[a_endpointGuid].GetEndpointSerial();
        }

        /// <summary>
        /// Names are compared ignoring case, so "Main" and "MAIN" clash. The entry with the same
        /// guid is skipped, so a modify that keeps its own name passes. Two null names also compare
        /// as equal.
        /// </summary>
        private void CheckForDoubleEndpointNames(DBEndpoint a_endpoint)
        {
            foreach (DBEndpoint dbEndpoint in m_endpoints.Values)
            {
                if (string.Compare(dbEndpoint.Name, a_endpoint.Name, true) == 0
                    && dbEndpoint.Guid != a_endpoint.Guid)
                {
                    throw new VDObjectNameExistsException("ClientInterface", a_endpoint.Name);
                }
            }
        }

        /// <summary>
        /// Order: null check, CanSave on a DBEndpoint built from the serial, duplicate-guid check,
        /// name check, then Save under this directory. The cache is updated only after Save
        /// returns, so a throwing save leaves it unchanged.
        /// </summary>
        public void AddEndpoint(VDEndpointSerial a_endpointSerial)
        {
            if (a_endpointSerial == null)
                throw new ArgumentNullException("a_endpointSerial");

            DBEndpoint endpoint = new DBEndpoint(a_endpointSerial);
            if (!endpoint.CanSave())
                throw new ArgumentException("a_endpointSerial");

            if (m_endpoints.ContainsKey(a_endpointSerial.Guid))
                throw new ArgumentException("a_endpointSerial.Guid");

            CheckForDoubleEndpointNames(endpoint);

            endpoint.Save(ObjectGuid);
            m_endpoints.Add(endpoint.Guid, endpoint);
        }

        public void ModifyEndpoint(VDEndpointSerial a_endpointSerial)
        {
            if (a_endpointSerial == null)
                throw new ArgumentNullException("a_endpointSerial");

            // This instance serves only CanSave and the name check. The cached endpoint is the one
            // that receives the values and is written by Modify.
            DBEndpoint endpoint = new DBEndpoint(a_endpointSerial);
            if (!endpoint.CanSave())
                throw new ArgumentException("a_endpointSerial");

            if (!m_endpoints.ContainsKey(a_endpointSerial.Guid))
                throw new VDObjectNotFoundException("Endpoint", a_endpointSerial.Guid);

            CheckForDoubleEndpointNames(endpoint);

            endpoint = m_endpoints[a_endpointSerial.Guid];
            endpoint.CopyFrom(a_endpointSerial);
            endpoint.Modify(false);
        }

        /// <summary>
        /// Delete runs before the cache entry is dropped, so if Delete throws, the endpoint stays
        /// cached.
        /// </summary>
        public void RemoveEndpoint(ATGuid a_endpointGuid)
        {
            if (!m_endpoints.ContainsKey(a_endpointGuid))
                throw new VDObjectNotFoundException("Endpoint", a_endpointGuid);

            m_endpoints[a_endpointGuid].Delete();
            m_endpoints.Remove(a_endpointGuid);
        }

        /// <summary>
        /// As with GetEndpoints, adapters whose serial is null are skipped.
        /// </summary>
        public List<VDAdapterSerial> GetAdapters()
        {
            List<VDAdapterSerial> adapters = new List<VDAdapterSerial>();

            foreach (DBAdapter dbAdapter in m_adapters.Values)
            {
                VDAdapterSerial adapter = dbAdapter.GetAdapterSerial();
                if (adapter != null)
                {
                    adapters.Add(adapter);
                }
            }
            return adapters;
        }

        public VDAdapterSerial GetAdapter(ATGuid a_adapterGuid)
        {
            if (!m_adapters.ContainsKey(a_adapterGuid))
                throw new VDObjectNotFoundException("Adapter", a_adapterGuid);

            return m_adapters[a_adapterGuid].GetAdapterSerial();
        }

        /// <summary>
        /// Same case-insensitive rule as for endpoint names, skipping the adapter that has the same
        /// guid.
        /// </summary>
        private void CheckForDoubleAdapterNames(DBAdapter a_adapter)
        {
            foreach (DBAdapter dbAdapter in m_adapters.Values)
            {
                if (string.Compare(dbAdapter.Name, a_adapter.Name, true) == 0
                    && dbAdapter.Guid != a_adapter.Guid)
                {
                    throw new VDObjectNameExistsException("Adapter", a_adapter.Name);
                }
            }
        }

        /// <summary>
        /// Same order as AddEndpoint: validate, check guid and name, save, then cache.
        /// </summary>
        public void AddAdapter(VDAdapterSerial a_adapterSerial)
        {
            if (a_adapterSerial == null)
                throw new ArgumentNullException("a_adapterSerial");

            DBAdapter adapter = new DBAdapter(a_adapterSerial);
            if (!adapter.CanSave())
                throw new ArgumentException("a_adapterSerial");

            if (m_adapters.ContainsKey(a_adapterSerial.Guid))
                throw new ArgumentException("a_adapterSerial.Guid");

            CheckForDoubleAdapterNames(adapter);

            adapter.Save(ObjectGuid);
            m_adapters.Add(adapter.Guid, adapter);
        }

        public void ModifyAdapter(VDAdapterSerial a_adapterSerial)
        {
            if (a_adapterSerial == null)
                throw new ArgumentNullException("a_adapterSerial");

            // Used only for validation; the cached adapter is the one updated and modified.
            DBAdapter adapter = new DBAdapter(a_adapterSerial);
            if (!adapter.CanSave())
                throw new ArgumentException("a_adapterSerial");

            if (!m_adapters.ContainsKey(a_adapterSerial.Guid))
                throw new VDObjectNotFoundException("Adapter", a_adapterSerial.Guid);

            CheckForDoubleAdapterNames(adapter);

            adapter = m_adapters[a_adapterSerial.Guid];
            adapter.CopyFrom(a_adapterSerial);
            adapter.Modify(false);
        }

        public void RemoveAdapter(ATGuid a_adapterGuid)
        {
            if (!m_adapters.ContainsKey(a_adapterGuid))
                throw new VDObjectNotFoundException("Adapter", a_adapterGuid);

            // Removed from the store before the cache, so a throwing Delete keeps the adapter
            // cached.
            m_adapters[a_adapterGuid].Delete();

            //remove entry from collection of DBAdapters
            m_adapters.Remove(a_adapterGuid);
        }

        /// <summary>
        /// Replaces name and config and empties both caches. A directory built from a serial
        /// therefore knows no children until Read runs.
        /// </summary>
        private void CopyFrom(VDDirectorySerial a_vdSerial)
        {
            if (a_vdSerial == null)
                throw new ArgumentNullException("a_vdSerial");

            m_name = a_vdSerial.Name;
            m_config = a_vdSerial.ConfigStringCollection;

            m_endpoints.Clear();
            m_adapters.Clear();
        }

        /// <summary>
        /// Replaces only the config, leaving name and both caches as they are.
        /// </summary>
        public void CopyConfigFrom(VDDirectorySerial a_vdSerial)
        {
            if (a_vdSerial == null)
                throw new ArgumentNullException("a_vdSerial");

            m_config = a_vdSerial.ConfigStringCollection;
        }

        /// <summary>
        /// The serial carries guid, name and config only. Endpoints and adapters are fetched
        /// through GetEndpoints and GetAdapters.
        /// </summary>
        public VDDirectorySerial GetDirectorySerial()
        {
            return new VDDirectorySerial(base.ObjectGuid) { Name = m_name, ConfigStringCollection = m_config };
        }

        #endregion

        #endregion
    }
}
