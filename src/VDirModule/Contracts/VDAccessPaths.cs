/*
 * Models the principals an access list can name as access paths, each carrying a principal id, a
 * name and a search setting. There is one subclass per source, such as endpoints, Atlas users,
 * directory objects and M365 tenants. The internal path-object helpers all delegate to
 * VDAccessPathBase.Find, passing a principal source and a wrapper that turns each matched
 * principal into the matching path class. Find appends its results to the caller's ArrayList. For
 * M365, the source is the tenant found through the VDir's M365 configuration.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;

using CALBEREL.Atlas.Principals;

namespace CALBEREL.Atlas.VDir.Security
{
    /// <summary>
    /// Who may read and write an adapter's data.
    /// </summary>
    [DataContract]
    public class VDAccessControlList
    {
        /// <summary>
        /// DataContractSerializer builds objects without running initializers, so after
        /// deserialization this list holds only what the data contains.
        /// </summary>
        [DataMember]
        public List<string> Readers { get; set; } = new List<string>();

        /// <summary>Everyone may read, nobody may write.</summary>
        public static VDAccessControlList EveryoneReadOnly
        {
            // A new instance is built on each get, so changing its Readers never affects another
            // caller's list.
            get { return new VDAccessControlList { Readers = new List<string> { "wn_ever" } }; }
        }
    }

    public enum AccessPathType
    {
        Endpoint,
        Atlas,
        ADPath,
        Well3,
        M365
    }

    public static class AccessPath
    {
        public enum SearchRange
        {
            Object,
            OneLevel,
            Subtree
        }
    }

    /// <summary>
    /// How an access path is searched: name prefix and range.
    /// </summary>
    public class AccessPathSearch
    {
        /// <summary>
        /// Until set, Prefix is null and Range is Object, the first SearchRange member.
        /// </summary>
        public string Prefix { get; set; }

        public AccessPath.SearchRange Range { get; set; }
    }

    /// <summary>
    /// A principal that an ACL can name.
    /// </summary>
    public interface IVDAccessPath
    {
        string Name { get; }
        AccessPathType PathType { get; }
        AccessPathSearch Search { get; }
    }

    /// <summary>
    /// Base of the access paths: the id of the principal, its name and how to search below it.
    /// </summary>
    public abstract class VDAccessPathBase : IVDAccessPath
    {
        protected VDAccessPathBase(AccessPathType a_pathType, string a_id, string a_name)
        {
            PathType = a_pathType;
            Id = a_id;
            Name = a_name;
        }

        public string Id { get; private set; }
        public string Name { get; private set; }
        public AccessPathType PathType { get; private set; }
        /// <summary>
        /// Starts with a fresh AccessPathSearch, so Find sees range Object and no prefix unless a
        /// caller changes it.
        /// </summary>
        public AccessPathSearch Search { get; set; } = new AccessPathSearch();

        /// <summary>
        /// Finds the principals of a source, or, for a_id, that principal itself (range Object) or its
        /// members (range OneLevel), whose names match the prefix (the endpoints' rule).
        /// </summary>
        internal static void Find(ArrayList a_result, IEnumerable<ATPrincipal> a_source, string a_id, AccessPathSearch a_search, Func<ATPrincipal, IVDAccessPath> a_wrap)
        {
            if (a_result == null || a_source == null)
            {
                return;
            }
            // The source is copied once because the OneLevel case searches it again for each
            // principal's members.
            var principals = new List<ATPrincipal>(a_source);
            string prefix = a_search == null ? null : a_search.Prefix;
            // Without a search object, the prefix is null and the range is Object, so only the
            // principal itself is considered.
            AccessPath.SearchRange range = a_search == null ? AccessPath.SearchRange.Object : a_search.Range;
            foreach (ATPrincipal principal in principals)
            {
                if (a_id != null && principal.Id != a_id)
                {
                    continue;
                }
                var hits = new List<ATPrincipal>();
                // With no id, the range is ignored and every principal counts as its own hit. For
                // a matching id, Object keeps the principal, OneLevel replaces it with its
                // members, and Subtree leaves hits empty. Example: source A(id 1, members 2, 3),
                // B(2), C(3) with id 1 and OneLevel gives B then C. A member id that is not in the
                // source yields nothing.
                if (a_id == null || range == AccessPath.SearchRange.Object)
                {
                    hits.Add(principal);
                }
                else if (range == AccessPath.SearchRange.OneLevel)
                {
                    hits = principals.FindAll(p => principal.MemberIds.Contains(p.Id));
                }
                // Hits are filtered by name through isNameValid with the prefix, then wrapped and
                // appended in source order.
                hits.FindAll(p => VDEndpointPathObjects.isNameValid(p.Name, prefix)).ForEach(p => a_result.Add(a_wrap(p)));
            }
        }
    }

    public class VDAccessWellknownPath : VDAccessPathBase
    {
        public VDAccessWellknownPath(string a_id, string a_name)
            : base(AccessPathType.Well3, a_id, a_name)
        {
        }
    }

    public class VDAccessEPPath : VDAccessPathBase
    {
        public VDAccessEPPath(string a_vdirGuid, string a_endpointGuid, string a_name)
            : base(AccessPathType.Endpoint, a_endpointGuid, a_name)
        {
            VDirGuid = a_vdirGuid;
        }

        public string VDirGuid { get; private set; }
    }

    /// <summary>A user or group of the Atlas server.</summary>
    public class VDAccessAtlasPath : VDAccessPathBase
    {
        public VDAccessAtlasPath(string a_id, string a_name)
            : base(AccessPathType.Atlas, a_id, a_name)
        {
        }
    }

    /// <summary>An Active Directory object by its CMSObjectID.</summary>
    public class VDAccessADPath : VDAccessPathBase
    {
        public VDAccessADPath(string a_cmsObjectId, string a_name)
            : base(AccessPathType.ADPath, a_cmsObjectId, a_name)
        {
        }
    }

    /// <summary>A user or group of the Microsoft 365 tenant of a VDir.</summary>
    public class VDAccessM365Path : VDAccessPathBase
    {
        public VDAccessM365Path(string a_vdirGuid, string a_id, string a_name)
            : base(AccessPathType.M365, a_id, a_name)
        {
            VDirGuid = a_vdirGuid;
        }

        public string VDirGuid { get; private set; }
    }

    internal static class VDAtlasPathObjects
    {
        internal static void GetEntries(ArrayList a_userList, AccessPathSearch a_search)
        {
            // No id is passed, so the search range has no effect and every Atlas user that passes
            // the name check is listed.
            VDAccessPathBase.Find(a_userList, ATPrincipalSources.AtlasUsers, null, a_search, p => new VDAccessAtlasPath(p.Id, p.Name));
        }
    }

    internal static class VDADPathObjects
    {
        internal static void GetUsers(ArrayList a_userList, string a_namePrefix)
        {
            VDAccessPathBase.Find(a_userList, ATPrincipalSources.ActiveDirectory, null, new AccessPathSearch { Prefix = a_namePrefix }, p => new VDAccessADPath(p.Id, p.Name));
        }

        /// <summary>Only Object/OneLevel works; a Subtree search is not implemented.</summary>
        internal static void GetEntries(ArrayList a_userList, VDAccessADPath a_path)
        {
            if (a_path != null)
            {
                // A null path adds nothing. Otherwise the path's own Id and Search select the
                // principal or its members.
                VDAccessPathBase.Find(a_userList, ATPrincipalSources.ActiveDirectory, a_path.Id, a_path.Search, p => new VDAccessADPath(p.Id, p.Name));
            }
        }
    }

    internal static class VDM365PathObjects
    {
        internal static void GetEntries(ArrayList a_userList, VDAccessM365Path a_path)
        {
            if (a_path == null)
            {
                return;
            }
            VDM365AppConfig appConfig = VDConfig.Instance.GetVDirM365Config(new ATGuid(a_path.VDirGuid));
            // Nothing is added when the VDir has no M365 configuration or its tenant id is not in
            // M365Tenants. Wrapped results keep the calling path's VDirGuid.
            if (appConfig != null && ATPrincipalSources.M365Tenants.TryGetValue(appConfig.TenantId, out List<ATPrincipal> tenant))
            {
                VDAccessPathBase.Find(a_userList, tenant, a_path.Id, a_path.Search, p => new VDAccessM365Path(a_path.VDirGuid, p.Id, p.Name));
            }
        }
    }
}
