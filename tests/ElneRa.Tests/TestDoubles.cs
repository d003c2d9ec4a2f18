/*
 * In-memory replacements that the tests pass where the program expects its settings and its
 * service container. TestSettings is a plain property bag for ISettingsService; its only
 * non-default values are the device id, a disabled premeasurement sync and version 1.0.
 * TestLocator answers CommonServiceLocator lookups from the objects given to its constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommonServiceLocator;
using ElneRa.Core.Hardware.Max2;
using ElneRa.Core.Models;
using ElneRa.Core.Services;

namespace ElneRa.Tests
{
    /// <summary>
    /// Settings held in memory: the program's SettingsService can't load here (it names MessageBox).
    /// </summary>
    internal sealed class TestSettings : ISettingsService
    {
        public int ScanTimeoutInSeconds { get; set; }
        public List<SettingsGroup> SettingsGroups { get; } = new List<SettingsGroup>();
        public Max2Unit Unit { get; set; }
        public double DefaultGain { get; set; }
        public double CaptureThreshold { get; set; }
        public double GainLimit { get; set; }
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
        public bool PreMeasure { get; set; }
        public string ApiEndpoint { get; set; }
        /// <summary>
        /// Defaults to "test"; tests that check the device id in output set their own.
        /// </summary>
        public string DeviceId { get; set; } = "test";
        public bool PremeasurementSyncEnabled => false;
        /// <summary>
        /// Saving does nothing, so changes live only in this instance.
        /// </summary>
        public void Save() { }
        public Version GetRunningVersion() => new Version(1, 0);
    }

    /// <summary>
    /// What the program's container hands out through CommonServiceLocator, reduced to the given services.
    /// </summary>
    internal sealed class TestLocator : ServiceLocatorImplBase
    {
        private readonly object[] _services;

        public TestLocator(params object[] services)
        {
            _services = services;
        }

        /// <summary>
        /// The first given object assignable to the requested type wins, and the key is ignored. An
        /// unmatched type throws ActivationException naming that type.
        /// </summary>
        protected override object DoGetInstance(Type serviceType, string key) =>
            _services.FirstOrDefault(serviceType.IsInstanceOfType) ?? throw new ActivationException(serviceType.Name + " is not set up here");

        /// <summary>
        /// Returns every assignable object in constructor order, and an empty sequence when none
        /// match.
        /// </summary>
        protected override IEnumerable<object> DoGetAllInstances(Type serviceType) => _services.Where(serviceType.IsInstanceOfType);
    }
}
