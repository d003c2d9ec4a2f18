/*
 * Sensor frequencies, with display text read through their Description attributes.
 */
namespace ElneRa.Core.Models.Calibration
{
    using System.ComponentModel;

    public enum SensorFrequency
    {
        [Description("5 MHz")]
        FiveMhz,
        [Description("2.25MHz")]
        TwoPointTwoFiveMHz
    }
}
