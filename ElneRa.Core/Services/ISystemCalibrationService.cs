namespace ElneRa.Core.Services
{
    using Models;

public interface ISystemCalibrationService
    {
        /// <summary>
        /// The parameter is spelled Author; named arguments must match that casing.
        /// </summary>
        SystemCalibration ValidateCalibration(string Author);
        SystemCalibration CurrentCalibration();
    }
}
