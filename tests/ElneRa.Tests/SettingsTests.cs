/*
 * Drives DiagnosticsService.SendDiagnostics against a local back end and checks the text it
 * returns in three cases: a sent upload, an HTTP refusal and an unreachable host. The constructor
 * writes the settings file beside the test binaries, and a test may add the projects file.
 * UseBackEnd installs a TestLocator as the global ServiceLocator provider before the call, because
 * the service looks its settings up there. Dispose removes both files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using CommonServiceLocator;
using ElneRa.Core.Hardware.Max2;
using ElneRa.Core.Models;
using ElneRa.Core.Services;
using Xunit;

namespace ElneRa.Tests
{
    /// <summary>
    /// The settings screen's diagnostics job: DiagnosticsService, which finds the settings through
    /// ServiceLocator as in the program, against the back end's stand-in. Classes that set
    /// ServiceLocator share the "ServiceLocator" collection so they don't run at the same time.
    /// </summary>
    [Collection("ServiceLocator")]
    public class SettingsTests : IClassFixture<CloudApiHost>, IDisposable
    {
        private static readonly string SettingsFile = Path.Combine(AppContext.BaseDirectory, "bc_settings.json");
        private static readonly string ProjectsFile = Path.Combine(AppContext.BaseDirectory, "bc.zip");
        private readonly CloudApiHost _cloud;

        public SettingsTests(CloudApiHost cloud)
        {
            _cloud = cloud;
            // Makes code-page encodings, which .NET Core lacks by default, available to the code
            // under test.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            // Rewritten before every test, so its size is always the 2 bytes of "[]" that the
            // first test expects in the answer.
            File.WriteAllText(SettingsFile, "[]");
        }

        public void Dispose()
        {
            File.Delete(SettingsFile);
            // File.Delete does nothing for a missing file, so tests that never write bc.zip clean
            // up without error.
            File.Delete(ProjectsFile);
        }

        [Fact]
        public void DiagnosticsCarryTheFilesBesideTheProgramToTheBackEnd()
        {
            // 1234 zero bytes, giving a size that is easy to match in the answer.
            File.WriteAllBytes(ProjectsFile, new byte[1234]);
            UseBackEnd(_cloud.Address);

            var answer = new DiagnosticsService().SendDiagnostics("1.2.3.4");

            Assert.StartsWith("Diagnostics received", answer);
            Assert.Contains("from test-device running 1.2.3.4", answer);
            Assert.Contains("bc_settings.json (2 bytes)", answer);
            Assert.Contains("bc.zip (1234 bytes)", answer);
        }

        [Fact]
        public void DiagnosticsRefusedByTheServerSayWhy()
        {
            // A path the back end does not serve, so it answers 404.
            UseBackEnd(_cloud.Address + "/elsewhere");

            var answer = new DiagnosticsService().SendDiagnostics("1.2.3.4");

            Assert.StartsWith("The server refused the diagnostics (404", answer);
        }

        [Fact]
        public void DiagnosticsWithoutABackEndSayWhy()
        {
            // Loopback port 1, where the test expects nothing to be listening, so the connection
            // fails.
            UseBackEnd("http://127.0.0.1:1");

            var answer = new DiagnosticsService().SendDiagnostics("1.2.3.4");

            Assert.StartsWith("Could not send diagnostics: ", answer);
        }

        private static void UseBackEnd(string address)
        {
            var locator = new TestLocator(new TestSettings { ApiEndpoint = address, DeviceId = "test-device" });
            // The provider is global to the process, which is why the class runs in the shared
            // collection.
            ServiceLocator.SetLocatorProvider(() => locator);
        }
    }
}
