using System.Linq;

namespace ElneRa.Core.Services.Audit
{
	/// <summary>
	/// Parses a comma-separated audit string; any field that is absent stays "?".
	/// </summary>
	public class AuditInfo
	{
		public AuditInfo(string data)
		{
			UserId = "?";
			DeviceId = "?";
			Unit = "?";
			CalibrationZero = "?";
			Equipment = "?";
			Version = "?";
			Sensor = "?";

			
			// Null or empty data leaves every field as "?"; otherwise fields are read by position
			// in a fixed order, and a %2C or %25 in a field is read back as a comma or percent sign.
			if (!string.IsNullOrEmpty(data)) {

				var parsedInfo = data.Split(',').Select(f => f.Replace("%2C", ",").Replace("%25", "%")).ToArray();
				// Split always yields at least one element, so index 0 needs no length check.
				UserId = parsedInfo[0];
				DeviceId = parsedInfo.Length > 1 ? parsedInfo[1] : "?";
				Unit = parsedInfo.Length > 2 ? parsedInfo[2] : "?";
				CalibrationZero = parsedInfo.Length > 3 ? parsedInfo[3] : "?";
				Equipment = parsedInfo.Length > 4 ? parsedInfo[4] : "?";
				Version = parsedInfo.Length > 5 ? parsedInfo[5] : "?";
				Sensor = parsedInfo.Length > 6 ? parsedInfo[6] : "?";
			}

		}

		public string UserId { get; }
		public string DeviceId { get; }
		public string Unit { get; }
		public string CalibrationZero { get; }
		public string Equipment { get; }
		public string Version { get; }
		public string Sensor { get; }
		public string User { get; set; }
	}
}
