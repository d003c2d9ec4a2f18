/*
 * Declares validating a calibration for a user and fetching the current calibration.
 */
namespace ElneRa.Core.Services
{
    using Models;

public interface ISystemCalibrationService
    {
        SystemCalibration ValidateCalibration(string userId);
        SystemCalibration CurrentCalibration();
    }
}
