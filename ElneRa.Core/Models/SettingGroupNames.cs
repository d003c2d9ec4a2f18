/*
 * Settings categories with fixed numbers 0 to 4 and labels read by Extensions.Description, such as
 * "Max II" for MaxII.
 */
namespace ElneRa.Core.Models
{
    public enum SettingGroupNames
	{
		[System.ComponentModel.Description("Server")]
		Server = 0,
		[System.ComponentModel.Description("Max II")]
		MaxII = 1,
		[System.ComponentModel.Description("RFID Scanner")]
		RFIDScanner = 2,
		[System.ComponentModel.Description("Combi Measurement")]
		CombiMeasurement = 3,
		[System.ComponentModel.Description("System")]
		System = 4,
	}
}
