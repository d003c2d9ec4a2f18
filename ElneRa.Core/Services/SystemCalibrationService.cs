/*
 * Identifies this machine by a string built from its MAC address, processor ID and motherboard
 * serial number, computed once in the constructor. That string is the key used to validate and
 * look up the device's calibration in the repository, and a device without a cloud entry is
 * created on first lookup.
 */
using ElneRa.Core.Models;
using ElneRa.Core.Repositories;
using System.Linq;
using DeviceId;

namespace ElneRa.Core.Services
{
    public class SystemCalibrationService : ISystemCalibrationService
    {
        private string _deviceId;

        public ISystemCalibrationRepository _systemCalibrationRepository { get; }

        public SystemCalibrationService(ISystemCalibrationRepository systemCalibrationRepository)
        {
            _systemCalibrationRepository = systemCalibrationRepository;
            _deviceId = DeviceId();
        }

        public SystemCalibration ValidateCalibration(string userId)
        {
            return this._systemCalibrationRepository.DeviceValidated(_deviceId, userId);
        }

        /// <summary>
        /// Looks for a cloud calibration whose RowKey equals the device string and creates a device
        /// entry when none matches.
        /// </summary>
        public SystemCalibration CurrentCalibration()
        {
            var calibration = _systemCalibrationRepository.CloudCalibrations.FirstOrDefault(x=> x.RowKey == _deviceId);
            if (calibration != null)
            {
                return calibration;
            }
            else return _systemCalibrationRepository.CreateDevice(_deviceId);
        }

        /// <summary>
        /// DeviceIdBuilder combines the listed hardware values, so the same hardware gives the same
        /// string across runs.
        /// </summary>
        public static string DeviceId()
        {
            return new DeviceIdBuilder()
                        .AddMacAddress()
                        .AddProcessorId()
                        .AddMotherboardSerialNumber()
                        .ToString();
        }
    }
}
