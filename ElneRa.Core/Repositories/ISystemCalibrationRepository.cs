/*
 * A contract that exposes cloud system calibrations as an observable collection and creates or
 * validates a calibration record for a device id.
 */
namespace ElneRa.Core.Repositories
{
    using System.Collections.ObjectModel;
    using Azure.Data.Tables;
    using ElneRa.Core.Models;

    public interface ISystemCalibrationRepository
    {
        ObservableCollection<SystemCalibration> CloudCalibrations { get; }


        SystemCalibration DeviceValidated(string deviceId, string userId);

        SystemCalibration CreateDevice(string deviceId);
    }
}
