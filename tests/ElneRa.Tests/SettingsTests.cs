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
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            File.WriteAllText(SettingsFile, "[]");
        }

        public void Dispose()
        {
            File.Delete(SettingsFile);
            File.Delete(ProjectsFile);
        }

        [Fact]
        public void DiagnosticsCarryTheFilesBesideTheProgramToTheBackEnd()
        {
            File.WriteAllBytes(ProjectsFile, new byte[1234]);
            UseBackEnd(_cloud.Address);

            var answer = new DiagnosticsService().SendDiagnosticsAsync("1.2.3.4");

            Assert.StartsWith("Diagnostics received", answer);
            Assert.Contains("from test-device running 1.2.3.4", answer);
            Assert.Contains("bc_settings.json (2 bytes)", answer);
            Assert.Contains("bc.zip (1234 bytes)", answer);
        }

        [Fact]
        public void DiagnosticsRefusedByTheServerSayWhy()
        {
            UseBackEnd(_cloud.Address + "/elsewhere");

            var answer = new DiagnosticsService().SendDiagnosticsAsync("1.2.3.4");

            Assert.StartsWith("The server refused the diagnostics (404", answer);
        }

        [Fact]
        public void DiagnosticsWithoutABackEndSayWhy()
        {
            UseBackEnd("http://127.0.0.1:1");

            var answer = new DiagnosticsService().SendDiagnosticsAsync("1.2.3.4");

            Assert.StartsWith("Could not send diagnostics: ", answer);
        }

        private static void UseBackEnd(string address)
        {
            var locator = new Locator(new Settings(address));
            ServiceLocator.SetLocatorProvider(() => locator);
        }

        private sealed class Locator : ServiceLocatorImplBase
        {
            private readonly ISettingsService _settings;

            public Locator(ISettingsService settings)
            {
                _settings = settings;
            }

            protected override object DoGetInstance(Type serviceType, string key) =>
                serviceType == typeof(ISettingsService) ? _settings : throw new ActivationException(serviceType.Name + " is not set up here");

            protected override IEnumerable<object> DoGetAllInstances(Type serviceType) => Enumerable.Empty<object>();
        }

        /// <summary>
        /// SettingsService itself can't load here (it names MessageBox).
        /// </summary>
        private sealed class Settings : ISettingsService
        {
            public Settings(string apiEndpoint)
            {
                ApiEndpoint = apiEndpoint;
            }

            public string ApiEndpoint { get; }
            public string DeviceId => "test-device";
            public int ScanTimeoutInSeconds { get; set; }
            public List<SettingsGroup> SettingsGroups { get; } = new List<SettingsGroup>();
            public Max2Unit Unit { get; set; }
            public double DefaultGain { get; set; }
            public double CaptureThreshold { get; set; }
            public string Max2ComPort { get; set; }
            public double Velocity { get; set; }
            public double StressFtc { get; set; }
            public double TempCoef { get; set; }
            public string Pulse { get; set; }
            public string PulseVoltage { get; set; }
            public string Damping { get; set; }
            public double GainStep { get; set; }
            public string Digitizer { get; set; }
            public string TempMode { get; set; }
            public bool IgnoreQuality { get; set; }
            public int CalibrationValidity { get; set; }
            public bool PreMeasure => false;
            public bool PremeasurementSyncEnabled => false;
            public void Save() { }
            public Version GetRunningVersion() => new Version(1, 0);
        }
    }
}
