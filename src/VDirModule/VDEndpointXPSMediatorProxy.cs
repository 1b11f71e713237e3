/*
 * Singleton that implements IVDEndpointXPS by passing each query, adapter-name and activity call,
 * with its out parameters, to the object the loader returns for VDirEngine and VDEndpointXPS. The
 * target is looked up again on every call, so nothing is cached between calls.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Collections;

using CALBEREL.Atlas.Loader;
using CALBEREL.Atlas.Query;
using CALBEREL.Atlas.VDir.Mapping;

namespace CALBEREL.Atlas.VDir
{
    public class VDEndpointXPSMediatorProxy : IVDEndpointXPS
    {
        /// <summary>
        /// The private constructor makes this field the only way to obtain an instance.
        /// </summary>
        public static VDEndpointXPSMediatorProxy Instance = new VDEndpointXPSMediatorProxy();

        private VDEndpointXPSMediatorProxy()
        {

        }

        #region IVDEndpointXPS Members

        public int SyncQuery(string a_endpointName, ATQuery a_query, out DataTable a_table)
        {
            return GetRemotingEndpointXPS().SyncQuery(a_endpointName, a_query, out a_table);
        }

        public int SyncQuery(string a_endpointName, ATQuery a_query, out List<VDRecord> a_results)
        {
            return GetRemotingEndpointXPS().SyncQuery(a_endpointName, a_query, out a_results);
        }

        public ArrayList GetAvailableAdapterNames(string a_endpointName, ATQuery a_query)
        {
            return GetRemotingEndpointXPS().GetAvailableAdapterNames(a_endpointName, a_query);
        }

        public SortedList<string, Tuple<string, string>> GetAvailableAdapterInfos(string a_endpointName, ATQuery a_query)
        {
            return GetRemotingEndpointXPS().GetAvailableAdapterInfos(a_endpointName, a_query);
        }

        public bool TryIsActive(string a_endpointName, out bool a_isActive)
        {
            return GetRemotingEndpointXPS().TryIsActive(a_endpointName, out a_isActive);
        }

        #endregion

        /// <summary>
        /// If the loader returns null or an object that does not implement IVDEndpointXPS, the as
        /// cast yields null and the calling member throws NullReferenceException.
        /// </summary>
        private IVDEndpointXPS GetRemotingEndpointXPS()
        {
            return ATLoaderServices.GetObject("VDirEngine", "VDEndpointXPS") as IVDEndpointXPS;
        }
    }
}
