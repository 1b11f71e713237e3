/*
 * Tests the VDir logging services: enabling logging, lowering a category's level and disabling it,
 * and checks that the handler record stored in the directory is written once and then updated. Log
 * output is checked by temporarily redirecting Console.Error, so these checks rely on the log
 * writing to standard error.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using CALBEREL.Atlas.Directory;
using CALBEREL.Atlas.Loader;
using CALBEREL.Atlas.Log;
using CALBEREL.Atlas.VDir;
using Xunit;

namespace VDir.Tests
{
    public class LoggingTests
    {
        /// <summary>
        /// Runs the action while Console.Error points at a StringWriter and returns what was
        /// written. The finally restores the original writer even if the action throws, so later
        /// output goes to the real stream again.
        /// </summary>
        private static string Logged(Action a_action)
        {
            TextWriter error = Console.Error;
            var capture = new StringWriter();
            Console.SetError(capture);
            try
            {
                a_action();
            }
            finally
            {
                Console.SetError(error);
            }
            return capture.ToString();
        }

        [Fact]
        public void LoggingIsEnabledLoweredAndDisabled()
        {
            IVDConfig config = Host.FirstStart();
            var logging = (IVDLoggingServices)ATLoaderServices.GetObject("VDir", "VDLoggingServices");
            // The loader object and the container resolution must be the same instance.
            Assert.Same(logging, Host.Resolve<IVDLoggingServices>());
            Assert.False(logging.IsLoggingEnabled());

            logging.EnableLogging(true);
            Assert.True(logging.IsLoggingEnabled());
            // With logging enabled, adding a VDir writes a DebugHigh line for the VDir/Common
            // category.
            Assert.Contains("[VDir/Common] DebugHigh", Logged(() => config.AddVDir("Logged")));

            // Categories come back as a Hashtable keyed by category path such as "VDir/Common". A
            // value is changed in place and the whole table is written back with
            // SetLoggingCategories.
            Hashtable categories = logging.GetLoggingCategories();
            var common = (VDLogCategoryInfo)categories["VDir/Common"];
            Assert.Equal(("Common", ATLogLevel.DebugHigh), (common.Name, common.LogLevel));
            common.LogLevel = ATLogLevel.Error;
            logging.SetLoggingCategories(categories);
            Assert.Equal(ATLogLevel.Error, ((VDLogCategoryInfo)logging.GetLoggingCategories()["VDir/Common"]).LogLevel);
            // Lowering the level to Error makes IsLoggingEnabled report false, and a rename then
            // produces no DebugHigh output.
            Assert.False(logging.IsLoggingEnabled());
            Assert.DoesNotContain("DebugHigh", Logged(() => config.RenameVDir(config.GetVDirGuid("Logged"), "Quiet")));

            logging.EnableLogging(false);
            // Disabling sets the VDir/Common level to Off.
            Assert.Equal(ATLogLevel.Off, ((VDLogCategoryInfo)logging.GetLoggingCategories()["VDir/Common"]).LogLevel);
        }

        [Fact]
        public void TheHandlerDataIsInsertedOnceAndModifiedAfter()
        {
            // No FirstStart here; the test uses the running modules as earlier tests left them.
            var logging = Host.Resolve<IVDLoggingServices>();
            logging.EnableLogging(true);
            logging.EnableLogging(false);

            // Queries handler objects under the log handler parent whose key property is
            // "VDir/Common". Assert.Single below proves that enabling and then disabling did not
            // insert a second record.
            var stored = ATDirectoryServices.GetChildObjects(ATLogServices.LogHandlerParentGUID, new[] { "calberelAtlasLogHandler_calberelAtlasKey" }, new[] { "calberelAtlasLogHandler" }, false)
                .Where(o => (string)o.Properties["calberelAtlasLogHandler_calberelAtlasKey"].Values.ValueArray[0] == "VDir/Common").ToList();
            var data = new ATLogHandlerData();
            data.Read(Assert.Single(stored).ObjectGuid);
            // The disable call must have updated the existing record to level 0.
            Assert.Equal(0, data.LogLevel);
        }
    }
}
