/*
 * Declares application settings: scan timeout, grouped settings, the Max2 unit and measurement
 * parameters such as gain, threshold, velocity, pulse and damping, calibration validity, and
 * saving them.
 */
using System;
using System.Collections.Generic;
using ElneRa.Core.Hardware.Max2;
using ElneRa.Core.Models;

namespace ElneRa.Core.Services
{
    public interface ISettingsService
    {
        int ScanTimeoutInSeconds { get; set; }
        List<SettingsGroup> SettingsGroups { get; }
        Max2Unit Unit { get; set; }
        double DefaultGain { get; set; }
        double CaptureThreshold { get; set; }
        double GainLimit { get; set; }
        string Max2ComPort { get; set; }
        double Velocity { get; set; }
        double StressFtc { get; set; }
        double TempCoef { get; set; }
        string Pulse { get; set; }
        string PulseVoltage { get; set; }
        string Damping { get; set; }
        double GainStep { get; set; }
        string Digitizer { get; set; }
        string TempMode { get; set; }
        bool IgnoreQuality { get; set; }
        /// <summary>
        /// Days a sensor calibration stays valid.
        /// </summary>
        int CalibrationValidity { get; set; }
        /// <summary>
        /// These flags and identifiers have only getters here, so callers can read but not change
        /// them through this interface.
        /// </summary>
        bool PreMeasure { get; }
        string ApiEndpoint { get; }
        string DeviceId { get; }
        bool PremeasurementSyncEnabled { get; }
        void Save();
        Version GetRunningVersion();
    }
}
