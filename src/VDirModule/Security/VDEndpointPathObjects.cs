/*
 * For every virtual directory the configuration lists, this collects each endpoint whose name
 * starts with an optional prefix, ignoring case. Each match is added to the caller's list as a
 * VDAccessEPPath built from the directory guid, the endpoint guid and the name.
 */
using System.Collections;

namespace CALBEREL.Atlas.VDir.Security
{
    internal static class VDEndpointPathObjects
    {
        internal static void GetEntries(IVDConfig a_config, ArrayList a_userList)
        {
            GetEntries(a_config, a_userList, null);
        }


        /// <summary>
        /// A null configuration, a null list or a null guid collection returns quietly with nothing
        /// added. A null search means no prefix.
        /// </summary>
        internal static void GetEntries(IVDConfig a_config, ArrayList a_userList, AccessPathSearch a_search)
        {
            if (a_config == null) { return; }
            if (a_userList == null) { return; }

            ATGuidCollection vdirGuids = a_config.GetVDirGuids();
            if (null == vdirGuids) { return; }

            string prefix = null;
            if (a_search != null)
            {
                prefix = a_search.Prefix;
            }

            foreach (ATGuid vdirGuid in vdirGuids)
            {
                getEntries(a_config, a_userList, prefix, vdirGuid);
            }
        }


        /// <summary>
        /// Skips endpoints for which GetEndpoint returns null, so the list holds only endpoints
        /// that could be opened.
        /// </summary>
        private static void getEntries(IVDConfig a_config, ArrayList a_userList, string a_namePrefix, ATGuid a_vdirguid)
        {
            VDAccessEPPath userInfo;

            Endpoint.IVDEndpointAdmin epAdmin;
            ATGuidCollection endpGuids = a_config.GetEndpointGuids(a_vdirguid);
            if (null == endpGuids) { return; }

            foreach (ATGuid endpGuid in endpGuids)
            {
                epAdmin = a_config.GetEndpoint(a_vdirguid, endpGuid);
                if ((epAdmin != null) && isNameValid(epAdmin.Name, a_namePrefix))
                {
                    userInfo = new VDAccessEPPath(a_vdirguid.ToString(), endpGuid.ToString(), epAdmin.Name);
                    a_userList.Add(userInfo);
                }
            }
        }


        /// <summary>
        /// IsNameValid checks the name of the endpoint against a prefix with the following rules. Null returns always true; "" (empty string) returns always true. Any letter is supported.
        /// </summary>
        internal static bool isNameValid(string a_name, string a_namePrefix)
        {
            if (a_namePrefix == null) { return true; }//search all
            if (a_namePrefix.Length < 1) { return true; }//search all.
            if (a_name == null) { return false; }

            // Compares the first prefix-length characters, ignoring case. With prefix "Sal", the
            // name "sales" matches, while "Sa" does not, because it is shorter than the prefix.
            int ret = string.Compare(a_namePrefix, 0, a_name, 0, a_namePrefix.Length, true);
            if (ret == 0) { return true; }
            return false;
        }
    }
}
