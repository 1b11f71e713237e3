/*
 * Tests that each access-path type answers a name-prefix search over the seeded principals, the
 * endpoints and the Well3 names, and that an AD path's search range selects either the object
 * itself or its direct members. The static constructor fills the shared principal sources before
 * any test runs. Each test starts from Host.FirstStart. It then queries either a VDConfigUser with
 * a path type and prefix, or the config with a path object that carries its own search settings.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CALBEREL.Atlas;
using CALBEREL.Atlas.Principals;
using CALBEREL.Atlas.VDir;
using CALBEREL.Atlas.VDir.Security;
using Xunit;

namespace VDir.Tests
{
    public class AccessPathTests
    {
        private static readonly ATPrincipal Sales = new ATPrincipal { Id = "ad-1", Name = "Sales" };

        /// <summary>
        /// A static constructor runs once for the type, so the static sources are filled once
        /// however many tests run. Sales (ad-1) is a group whose members are ad-2 and ad-3, which
        /// the range test relies on.
        /// </summary>
        static AccessPathTests()
        {
            Sales.MemberIds.AddRange(new[] { "ad-2", "ad-3" });
            ATPrincipalSources.ActiveDirectory.AddRange(new[] { Sales, new ATPrincipal { Id = "ad-2", Name = "Sam Smith" }, new ATPrincipal { Id = "ad-3", Name = "Paula Poe" } });
            ATPrincipalSources.AtlasUsers.AddRange(new[] { new ATPrincipal { Id = "u1", Name = "admin" }, new ATPrincipal { Id = "u2", Name = "Operators" } });
            ATPrincipalSources.M365Tenants["tenant-a"] = new List<ATPrincipal> { new ATPrincipal { Id = "m1", Name = "Alex Wilber" }, new ATPrincipal { Id = "m2", Name = "Megan Bowen" } };
        }

        /// <summary>
        /// Sorts the names so that the assertions do not depend on the order in which a search
        /// returns its paths.
        /// </summary>
        private static string[] Names(ArrayList a_paths)
        {
            return a_paths.Cast<IVDAccessPath>().Select(p => p.Name).OrderBy(n => n).ToArray();
        }

        [Fact]
        public void EachPathTypeAnswersAPrefixSearch()
        {
            IVDConfig config = Host.FirstStart();
            ATGuid vd = config.GetVDirGuid("VDir");
            // Points the VDir's M365 configuration at tenant-a, the tenant seeded above, so the
            // M365 path search at the end has principals to find.
            config.SetVDirM365Config(vd, new VDM365AppConfig { TenantId = "tenant-a" });
            var user = new VDConfigUser();

            Assert.Equal(new[] { "AppLink" }, Names(user.GetAccessPathObjects(config, AccessPathType.Endpoint, "app")));
            var endpoint = (VDAccessEPPath)user.GetAccessPathObjects(config, AccessPathType.Endpoint, null)[0];
            Assert.Equal((vd.ToString(), Host.Guids(config.GetEndpointGuids(vd))[0].ToString()), (endpoint.VDirGuid, endpoint.Id));
            // The prefix "A" is expected to give three Well3 names, while the empty prefix below
            // gives four, so an empty prefix matches every name.
            Assert.Equal(new[] { "Anonymous", "Authenticated", "Auto Attendants" }, Names(user.GetAccessPathObjects(config, AccessPathType.Well3, "A")));
            Assert.Equal(4, user.GetAccessPathObjects(config, AccessPathType.Well3, "").Count);
            // The lower-case prefix "op" must find "Operators", and "app" must find "AppLink"
            // above, so the prefix match ignores case.
            Assert.Equal(new[] { "Operators" }, Names(user.GetAccessPathObjects(config, AccessPathType.Atlas, "op")));
            Assert.Equal(new[] { "Sales", "Sam Smith" }, Names(user.GetAccessPathObjects(config, AccessPathType.ADPath, "Sa")));
            var m365 = new VDAccessM365Path(vd.ToString(), null, null) { Search = { Prefix = "meg" } };
            Assert.Equal(new[] { "Megan Bowen" }, Names(config.GetAccessPathObjects(m365)));
        }

        [Fact]
        public void AnADObjectIsFoundByItsIdWithRangeObjectAndItsMembersWithOneLevel()
        {
            IVDConfig config = Host.FirstStart();

            // On the same group ad-1, Object returns the group itself, OneLevel returns its two
            // members, OneLevel with "Pa" keeps only Paula Poe, and Subtree is expected to return
            // nothing.
            var self = new VDAccessADPath("ad-1", null) { Search = { Range = AccessPath.SearchRange.Object } };
            var members = new VDAccessADPath("ad-1", null) { Search = { Range = AccessPath.SearchRange.OneLevel } };
            var membersByPrefix = new VDAccessADPath("ad-1", null) { Search = { Prefix = "Pa", Range = AccessPath.SearchRange.OneLevel } };
            var subtree = new VDAccessADPath("ad-1", null) { Search = { Range = AccessPath.SearchRange.Subtree } };
            Assert.Equal(new[] { "Sales" }, Names(config.GetAccessPathObjects(self)));
            Assert.Equal(new[] { "Paula Poe", "Sam Smith" }, Names(config.GetAccessPathObjects(members)));
            Assert.Equal(new[] { "Paula Poe" }, Names(config.GetAccessPathObjects(membersByPrefix)));
            Assert.Empty(config.GetAccessPathObjects(subtree));
        }
    }
}
