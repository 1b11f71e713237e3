/*
 * Lists the four built-in access paths (Anonymous, Authenticated, Everyone and Auto Attendants),
 * filtered by an optional name prefix that ignores case. They are added to the caller's list. The
 * set is built once, on first use, under a static lock and cached in a dictionary keyed by id.
 * Every later call gets a new list over the same path objects.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace CALBEREL.Atlas.VDir.Security
{
    internal static class VDWellknownPathObjects
    {
        internal static void GetUsers(ArrayList a_userList)
        {
            GetUsers(a_userList, null);
        }

        internal static void GetUsers(ArrayList a_userList, AccessPathSearch a_search)
        {
            // A null list returns at once. A null search means no prefix, so all four entries are
            // added.
            if (a_userList == null) { return; }

            string prefix = null;
            if (a_search != null)
            {
                prefix = a_search.Prefix;
            }
            getEntries(a_userList, prefix);
        }


        private static void getEntries(ArrayList a_userList, string a_namePrefix)
        {
            VDAccessWellknownPath userInfo;
            string name;
            List<IVDAccessPath> ids =  getIds();
            if (ids == null) { return; }

            foreach(IVDAccessPath entry in ids)
            {
                // Entries that are null, have a null name or are not VDAccessWellknownPath are
                // skipped. The entry is added only after that type check.
                if (entry == null) { continue; }
                name = entry.Name;
                if (name == null) { continue; }
                if (isNameValid(name, a_namePrefix))
                {
                    userInfo = entry as VDAccessWellknownPath;
                    if (userInfo == null) { continue; }
                    a_userList.Add(entry);
                }
            }
        }


        /// <summary>
        /// IsNameValid checks the name of the well-known against a prefix with the following rules. Null returns always true; "" (empty string) returns always true. Any letter is supported.
        /// </summary>
        private static bool isNameValid(string a_name, string a_namePrefix)
        {
            if (a_namePrefix == null) { return true; }//search all
            if (a_namePrefix.Length < 1) { return true; }//search all.
            if (a_name == null) { return false; }

            // Compares the first prefix-length characters, ignoring case. For example, "auth"
            // matches "Authenticated" but "Automatic" does not.
            int ret = string.Compare(a_namePrefix, 0, a_name, 0, a_namePrefix.Length, true);
            if (ret == 0) { return true; }
            return false;
        }


        /// <summary>
        /// Guards the lazy creation of s_ids, so concurrent first calls build the dictionary only
        /// once.
        /// </summary>
        private static object s_lock = new object();
        private static Dictionary<string, IVDAccessPath> s_ids = null;
        private static List<IVDAccessPath> getIds()
        {
            List<IVDAccessPath> ret = null;
            lock (s_lock)
            {
                if (s_ids != null)
                {
                    // ToList returns a new list each time, so callers cannot change the cached set
                    // of entries, though they share the same path objects.
                    return s_ids.Values.ToList();
                }
                // Only the first call reaches here. Ids must be unique, because Dictionary.Add
                // throws on a duplicate key.
                s_ids = new Dictionary<string, IVDAccessPath>();

                string id = "wn_anon";
                string defName = "Anonymous";
                s_ids.Add(id, new VDAccessWellknownPath(id, defName));

                id = "wn_auth";
                defName = "Authenticated";
                s_ids.Add(id, new VDAccessWellknownPath(id, defName));

                id = "wn_ever";
                defName = "Everyone";
                s_ids.Add(id, new VDAccessWellknownPath(id, defName));

                id = "wn_aa";
                defName = "Auto Attendants";
                s_ids.Add(id, new VDAccessWellknownPath(id, defName));

                ret = s_ids.Values.ToList();
            }
            return ret;
        }

    }
}
