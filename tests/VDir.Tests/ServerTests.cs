/*
 * Tests server-level calls of the VDir configuration: dial parameter storage, licence handling
 * without a licence server, cloud calls without a cloud connection, information calls, and the
 * need for a running engine. Errors from these calls surface as VDGeneralException, whose inner
 * exception Host.Inner extracts. Cloud calls instead return result objects whose failure flag or
 * error is checked.
 */
using System;
using System.Linq;
using CALBEREL.Atlas.Telephony.Config;
using CALBEREL.Atlas.VDir;
using Xunit;

namespace VDir.Tests
{
    public class ServerTests
    {
        [Fact]
        public void DialParametersAreCreatedModifiedQueriedAndRemoved()
        {
            IVDConfig config = Host.FirstStart();
            // GetNewDialParam only builds an object. CreateDialParam stores it and takes it by
            // ref, so the call can update the caller's object, whose Guid is used below.
            ATTDialParamObjectSerial dialParam = config.GetNewDialParam();
            dialParam.Name = "Munich";
            config.CreateDialParam(ref dialParam);
            dialParam.Name = "Munich office";
            config.ModifyDialParam(ref dialParam);

            Assert.Equal("Munich office", config.GetDialParam(dialParam.Guid).Name);
            Assert.Contains(config.GetAllDialParams().Cast<ATTDialParamObjectSerial>(), d => d.Guid == dialParam.Guid);
            config.RemoveDialParam(dialParam.Guid);
            // After removal GetDialParam returns null rather than throwing. Removing or modifying
            // the same dial parameter again throws KeyNotFoundException.
            Assert.Null(config.GetDialParam(dialParam.Guid));
            Assert.IsType<System.Collections.Generic.KeyNotFoundException>(Host.Inner(() => config.RemoveDialParam(dialParam.Guid)));
            Assert.IsType<System.Collections.Generic.KeyNotFoundException>(Host.Inner(() => config.ModifyDialParam(ref dialParam)));
        }

        [Fact]
        public void TheLicenceServerRefusesAndTheModuleStaysUnlicensed()
        {
            IVDConfig config = Host.FirstStart();

            // Adding a package fails with InvalidOperationException, while removing package "0" is
            // accepted without error. The module stays unlicensed, which allows 3 adapters.
            Assert.IsType<InvalidOperationException>(Host.Inner(() => config.AddLicensePackage("licence.lic", "KEY")));
            config.RemoveLicensePackage("0");
            Assert.Equal(VDLicensedMode.Unlicensed, config.CheckLicensedMode());
            Assert.Equal(3, config.MaxAdapterCount);
            Assert.False(config.GetAppLinkConfigInfo().IsLicensed);
            // These licence calls trigger no engine restart.
            Assert.False(config.VDirEngineRestarted);
        }

        [Fact]
        public void CloudCallsAnswerAFailureWithoutCloudConnection()
        {
            IVDConfig config = Host.FirstStart();

            Assert.True(config.GetCloudLicenseInfo(true).IsFailure);
            Assert.True(config.GetCloudConnectionState().IsFailure);
            Assert.True(config.GetRegistrationState().IsFailure);
            // TryRegisterTenant reports the missing connection in its error message rather than
            // throwing.
            Assert.Contains("No cloud connection", config.TryRegisterTenant("token", "Company", "Street 1", "Admin", "admin@company.example").Error.Message);
            Assert.True(config.TryUnregisterTenant("token").IsFailure);
            Assert.True(config.GetVDirLicenseUrl().IsFailure);
            // This call is checked through its Error, not a failure flag.
            Assert.NotNull(config.GetM365AppPermissions(new VDM365AppConfig { TenantId = "t" }).Error);
        }

        [Fact]
        public void InformationCalls()
        {
            IVDConfig config = Host.FirstStart();
            // Set after FirstStart, yet GetWebHelpInfo returns it, so the variable is read when
            // the call is made.
            Environment.SetEnvironmentVariable("ATLAS_URL_DOCUMENTATION", "https://docs.example/vdir");

            Assert.Equal("https://docs.example/vdir", config.GetWebHelpInfo().WebUrl);
            Assert.False(config.IsMapiEnabled());
            // The VDir schema lists destination fields such as email.
            Assert.Contains("email", config.GetVDirSchema(config.GetVDirGuid("VDir")).Fields);
        }

        [Fact]
        public void CallsNeedAnActivatedEngine()
        {
            IVDConfig config = Host.FirstStart();
            // Stopping only the VDir module leaves the config object usable but marks the engine
            // as not activated, and calls then throw VDEngineNotStartedException inside
            // VDGeneralException. The finally restarts the module so later tests in the same
            // process find it running.
            Host.VDirModule.Stop();
            try
            {
                Assert.False(config.VDirEngineActivated);
                Assert.IsType<VDEngineNotStartedException>(Host.Inner(() => config.AddVDir("Late")));
                Assert.IsType<VDEngineNotStartedException>(Host.Inner(() => config.GetRegistrationState()));
            }
            finally
            {
                Host.VDirModule.Start();
            }
        }
    }
}
