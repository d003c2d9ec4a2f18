/*
 * Builds the comma-separated audit string and reads such strings back into AuditInfo. The string
 * takes its values from the logged-in identity or the offline name set by SetOfflineName, from the
 * active sensor and from device settings. Reading back resolves user ids that start with "auth0"
 * through the API service.
 */
using System;
using System.Threading.Tasks;
using ElneRa.Core.Models;
using Microsoft.Extensions.Logging;

namespace ElneRa.Core.Services.Audit
{
    public class AuditInfoService : IAuditInfoService, Services.IAuditInfoService
    {
        /// <summary>
        /// Identity singleton from the client currently logged in.
        /// </summary>
        private readonly IAuthService _authService;

        private readonly IActiveSensorService _activeSensorService;
        private readonly ISettingsService _settingsService;
        private readonly ILogger<AuditInfoService> _logger;

        /// <summary>
        /// Used as the user name only while _authService.Identity is null; a logged-in identity
        /// takes precedence.
        /// </summary>
        private string _currentOfflineName;
        private readonly IApiService _apiService;

        public AuditInfoService(IApiService apiService, IAuthService authService, IActiveSensorService activeSensorService, ISettingsService settingsService, ILogger<AuditInfoService> logger)
        {
            _apiService = apiService;
            _authService = authService;
            _activeSensorService = activeSensorService;
            _settingsService = settingsService;
            _logger = logger;
        }

        public void SetOfflineName(string name)
        {
            _currentOfflineName = name;
        }

        public async Task<AuditInfo> GetAuditInfoFromString(string str)
        {
            var info =  new AuditInfo(str);

            // Ids starting with "auth0" are looked up through the API. Any other id is used as the
            // user text unchanged.
            if (info.UserId.StartsWith("auth0"))
            {
                info.User = await _apiService.GetUserInfo(info.UserId);
            }
            else
            {
                info.User = info.UserId;
            }

            return info;
        }

        /// <summary>
        /// Get Audit string. 
        /// 
        /// If no user is logged in, the offline name is inserted.
        /// string format: {user id},{device id},{unit},{zeroValueFromCurrentSensor},{device id},{version},{current sensor name}
        /// </summary>
        /// <returns>Audit string.</returns>
        public string AuditString
        {
            get
            {
                try
                {
                    var id = _authService.Identity;
                    var username = _currentOfflineName;
                    var activeSensor = _activeSensorService.ActiveSensor;

                    string zeroValueFromCurrentSensor = "?";
                    string sensorName = "?";
                    if (activeSensor != null)
                    {
                        var zeroVal = _activeSensorService.ActiveSensor.ZeroValueFromCalibration;
                        // F2 rounds to two decimals in the current culture, and the comma is then
                        // replaced by a dot so it cannot split a field. For example, 3.456 under a
                        // comma-decimal culture gives "3,46" and then "3.46". A missing zero value
                        // yields null, which becomes an empty field.
                        zeroValueFromCurrentSensor = zeroVal != null ? zeroVal.Value.ToString("F2").Replace(",", ".") : null;
                        sensorName = _activeSensorService.ActiveSensor.DisplayName;
                    }
                    var devId = _settingsService.DeviceId;
                    var version = _settingsService.GetRunningVersion();

                    if (id != null)
                    {
                        username = id.UserId;
                    }

                    // A comma or percent sign in a name or id is written as %2C or %25, so it
                    // cannot split its field; AuditInfo reads it back.
                    string Escape(string text) => text?.Replace("%", "%25").Replace(",", "%2C");

                    // With no active sensor the zero-value and sensor-name fields both read "?".
                    // Unit and version are written without escaping.
                    return $"{Escape(username)},{Escape(_settingsService.DeviceId)},{_settingsService.Unit},{zeroValueFromCurrentSensor},{Escape(devId)},{version},{Escape(sensorName)}";
                }
                catch (Exception e)
                {
                    // Any exception while gathering the values is logged, and the whole string
                    // falls back to "?".
                    _logger.LogError(e, "Could not create audit string");
                }

                return "?";
            }
        }
    }
}
