/*
 * Holds the application's settings as a list of groups, each with its own key/value Data map. The
 * list is loaded from a JSON file beside the executable, or built with defaults when that file is
 * absent. Every typed property finds its group by Id with Single, then reads or writes one key in
 * that group's Data; most getters also insert a default when the key is missing. Inserted defaults
 * and values set through the properties stay in memory until Save serializes the whole list back
 * to the same file. Callers construct once, read or change properties, then call Save to persist.
 */
using ElneRa.Core.Extensions;
using ElneRa.Core.Hardware.Max2;
using ElneRa.Core.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;

namespace ElneRa.Core.Services
{
	public class SettingsService : ISettingsService
	{
		const string settingsFileName = "bc_settings.json";

		/// <summary>
		/// Every accessor below depends on this list. If a group is missing from a loaded file, or
		/// appears twice, Single throws InvalidOperationException in each accessor for that group.
		/// </summary>
		public List<SettingsGroup> SettingsGroups { get; }

		public SettingsService()
		{
			// The path is built by concatenating with a backslash, so the file sits directly in
			// the execution directory; Save writes to this same path.
			string path = Utilities.GetExecutionDirectory + "\\" + settingsFileName;

			if (new FileInfo(path).Exists)
            {
				try
				{
					// The whole file is read and parsed as a list of groups; any read or parse
					// exception goes to the handler below.
					var text = File.ReadAllText(path);

					SettingsGroups = JsonConvert.DeserializeObject<List<SettingsGroup>>(text);
				}
				catch (Exception ex)
				{
					ElneRa.Core.Logger.Log(ex);

					MessageBox.Show("There is an error in the bc_settings.json file, so we could not parse it");

					// Rethrowing after logging and showing the message means a malformed file
					// makes construction fail instead of falling back to defaults.
					throw;
				}
			}
			else
            {
                // With no file, the four groups are created here, and nothing is written to disk
                // until Save is called.
                SettingsGroups = new()
				{
					new(SettingGroupNames.System.Description(), SettingGroupNames.System),
					new(SettingGroupNames.Server.Description(), SettingGroupNames.Server),
					new(SettingGroupNames.MaxII.Description(), SettingGroupNames.MaxII),
					new(SettingGroupNames.RFIDScanner.Description(), SettingGroupNames.RFIDScanner),
				};

				// Only these two keys are seeded up front; the getters add other keys lazily.
				// These two are stored as an int and a double, while the getters seed strings, and
				// Convert reads both forms.
				SettingsGroups.Single(s => s.Id == SettingGroupNames.RFIDScanner).Data[nameof(ScanTimeoutInSeconds)] = 10;
				SettingsGroups.Single(s => s.Id == SettingGroupNames.MaxII).Data["GainLimit"] = 60d;
			}
		}

		public void Save()
		{
			// Serializes every group, including defaults the getters inserted since load, and
			// overwrites the whole file.
			var text = JsonConvert.SerializeObject(SettingsGroups, Formatting.Indented);

			File.WriteAllText(Utilities.GetExecutionDirectory + "\\" + settingsFileName, text);
		}

		public Version GetRunningVersion()
        {
			// Returns the version of the assembly that contains this class, which is not
			// necessarily the entry executable.
			return Assembly.GetExecutingAssembly().GetName().Version;
		}

		public double DefaultGain
		{
			get
			{
				var settings = SettingsGroups.Single(s => s.Id == SettingGroupNames.MaxII);

				if (settings.Data.ContainsKey(nameof(DefaultGain)))
				{
					// Invariant culture keeps the dot as the decimal separator, so the seeded text
					// "50.0" reads back as 50 even where the local separator is a comma.
					return Convert.ToDouble(settings.Data[nameof(DefaultGain)], CultureInfo.InvariantCulture);
				}
				else
				{
					// The default is stored as text but returned as the matching number. If one of
					// the two changes, the other must change too, or the first read and later
					// reads will disagree.
					settings.Data.Add(nameof(DefaultGain), "50.0");

					return 50;
				}
			}

			set
			{
                // Setters store the raw double, replacing any seeded string. They never create the
                // group, so it must already exist.
                SettingsGroups.Single(s => s.Id == SettingGroupNames.MaxII).Data[nameof(DefaultGain)] = value;
			}
		}

		public double CaptureThreshold
		{
			get
			{
				var settings = SettingsGroups.Single(s => s.Id == SettingGroupNames.MaxII);

				if (settings.Data.ContainsKey(nameof(CaptureThreshold)))
				{
					return Convert.ToDouble(settings.Data[nameof(CaptureThreshold)], CultureInfo.InvariantCulture);
				}
				else
				{
					settings.Data.Add(nameof(CaptureThreshold), "60.0");

					return 60;
				}
			}

			set
			{
                SettingsGroups.Single(s => s.Id == SettingGroupNames.MaxII).Data[nameof(CaptureThreshold)] = value;
			}
		}

		public double GainLimit
		{
			get
			{
				var settings = SettingsGroups.Single(s => s.Id == SettingGroupNames.MaxII);

				if (settings.Data.ContainsKey(nameof(GainLimit)))
				{
					return Convert.ToDouble(settings.Data[nameof(GainLimit)], CultureInfo.InvariantCulture);
				}
				else
				{
					// A freshly built list already holds 60d from the constructor, so this branch
					// runs only for a loaded file that lacks the key.
					settings.Data.Add(nameof(GainLimit), "60.0");

					return 60;
				}
			}

			set
			{
                SettingsGroups.Single(s => s.Id == SettingGroupNames.MaxII).Data[nameof(GainLimit)] = value;
			}
		}

		public string Max2ComPort
		{
			get
			{
				var settings = SettingsGroups.Single(s => s.Id == SettingGroupNames.MaxII);

				if (settings.Data.ContainsKey(nameof(Max2ComPort)))
				{
					// The direct cast requires the stored value to be a string or null; a value of
					// any other type makes it throw InvalidCastException.
					return (string)settings.Data[nameof(Max2ComPort)];
				}
				else
				{
					settings.Data.Add(nameof(Max2ComPort), "");

					return "";
				}
			}

			set
			{
                SettingsGroups.Single(s => s.Id == SettingGroupNames.MaxII).Data[nameof(Max2ComPort)] = value;
			}
		}

		public double Velocity
		{
			get
			{
				var settings = SettingsGroups.Single(s => s.Id == SettingGroupNames.MaxII);

				if (settings.Data.ContainsKey(nameof(Velocity)))
				{
					return Convert.ToDouble(settings.Data[nameof(Velocity)], CultureInfo.InvariantCulture);
				}
				else
				{
					// As with the other numeric defaults, the seeded text and the returned literal
					// are the same value written twice.
					settings.Data.Add(nameof(Velocity), "5892.8");

					return 5892.8;
				}
			}

			set
			{
                SettingsGroups.Single(s => s.Id == SettingGroupNames.MaxII).Data[nameof(Velocity)] = value;
			}
		}

		public double StressFtc
		{
			get
			{
				var settings = SettingsGroups.Single(s => s.Id == SettingGroupNames.MaxII);

				if (settings.Data.ContainsKey(nameof(StressFtc)))
				{
					return Convert.ToDouble(settings.Data[nameof(StressFtc)], CultureInfo.InvariantCulture);
				}
				else
				{
					settings.Data.Add(nameof(StressFtc), "0.274");

					return 0.274;
				}
			}

			set
			{
                SettingsGroups.Single(s => s.Id == SettingGroupNames.MaxII).Data[nameof(StressFtc)] = value;
			}
		}


		public double TempCoef
		{
			get
			{
				var settings = SettingsGroups.Single(s => s.Id == SettingGroupNames.MaxII);

				if (settings.Data.ContainsKey(nameof(TempCoef)))
				{
					return Convert.ToDouble(settings.Data[nameof(TempCoef)], CultureInfo.InvariantCulture);
				}
				else
				{
					settings.Data.Add(nameof(TempCoef), "102.6");

					return 102.6;
				}
			}

			set
			{
                SettingsGroups.Single(s => s.Id == SettingGroupNames.MaxII).Data[nameof(TempCoef)] = value;
			}
		}

		public string Pulse
		{
			get
			{
				var settings = SettingsGroups.Single(s => s.Id == SettingGroupNames.MaxII);

				if (settings.Data.ContainsKey(nameof(Pulse)))
				{
					// Pulse is kept as text, unlike its numeric neighbours, so whatever string the
					// file holds is returned unchanged.
					return (string)settings.Data[nameof(Pulse)];
				}
				else
				{
					settings.Data.Add(nameof(Pulse), "1");

					return "1";
				}
			}

			set
			{
                SettingsGroups.Single(s => s.Id == SettingGroupNames.MaxII).Data[nameof(Pulse)] = value;
			}
		}

		public string PulseVoltage
		{
			get
			{
				var settings = SettingsGroups.Single(s => s.Id == SettingGroupNames.MaxII);

				if (settings.Data.ContainsKey(nameof(PulseVoltage)))
				{
					return (string)settings.Data[nameof(PulseVoltage)];
				}
				else
				{
					settings.Data.Add(nameof(PulseVoltage), "");

					return "";
				}
			}

			set
			{
                SettingsGroups.Single(s => s.Id == SettingGroupNames.MaxII).Data[nameof(PulseVoltage)] = value;
			}
		}

		public string Damping
		{
			get
			{
				var settings = SettingsGroups.Single(s => s.Id == SettingGroupNames.MaxII);

				if (settings.Data.ContainsKey(nameof(Damping)))
				{
					return (string)settings.Data[nameof(Damping)];
				}
				else
				{
					settings.Data.Add(nameof(Damping), "");

					return "";
				}
			}

			set
			{
                SettingsGroups.Single(s => s.Id == SettingGroupNames.MaxII).Data[nameof(Damping)] = value;
			}
		}

		public double GainStep
		{
			get
			{
				var settings = SettingsGroups.Single(s => s.Id == SettingGroupNames.MaxII);

				if (settings.Data.ContainsKey(nameof(GainStep)))
				{
					return Convert.ToDouble(settings.Data[nameof(GainStep)], CultureInfo.InvariantCulture);
				}
				else
				{
					settings.Data.Add(nameof(GainStep), "0.2");

					return 0.2;
				}
			}

			set
			{
                SettingsGroups.Single(s => s.Id == SettingGroupNames.MaxII).Data[nameof(GainStep)] = value;
			}
		}

		public string Digitizer
		{
			get
			{
				var settings = SettingsGroups.Single(s => s.Id == SettingGroupNames.MaxII);

				if (settings.Data.ContainsKey(nameof(Digitizer)))
				{
					return (string)settings.Data[nameof(Digitizer)];
				}
				else
				{
					settings.Data.Add(nameof(Digitizer), "");

					return "";
				}
			}

			set
			{
                SettingsGroups.Single(s => s.Id == SettingGroupNames.MaxII).Data[nameof(Digitizer)] = value;
			}
		}

		public string TempMode
		{
			get
			{
				var settings = SettingsGroups.Single(s => s.Id == SettingGroupNames.MaxII);

				if (settings.Data.ContainsKey(nameof(TempMode)))
				{
					return (string)settings.Data[nameof(TempMode)];
				}
				else
				{
					settings.Data.Add(nameof(TempMode), "");

					return "";
				}
			}

			set
			{
                SettingsGroups.Single(s => s.Id == SettingGroupNames.MaxII).Data[nameof(TempMode)] = value;
			}
		}

		public int ScanTimeoutInScanWaitForNextTimeSeconds
		{
			get
			{
				// This key lives in the RFIDScanner group, not MaxII, so a file without that group
				// fails here.
				var settings = SettingsGroups.Single(s => s.Id == SettingGroupNames.RFIDScanner);

				if (settings.Data.ContainsKey(nameof(ScanTimeoutInScanWaitForNextTimeSeconds)))
				{
					// If the stored value is a double, Convert.ToInt32 rounds to nearest with ties
					// to even, so 5.5 becomes 6 and 4.5 becomes 4.
					return Convert.ToInt32(settings.Data[nameof(ScanTimeoutInScanWaitForNextTimeSeconds)], CultureInfo.InvariantCulture);
				}
				else
				{
					settings.Data.Add(nameof(ScanTimeoutInScanWaitForNextTimeSeconds), "5");

					return 5;
				}
			}

			set
			{
                SettingsGroups.Single(s => s.Id == SettingGroupNames.RFIDScanner).Data[nameof(ScanTimeoutInScanWaitForNextTimeSeconds)] = value;
			}
		}



		public int ScanTimeoutInSeconds
		{
			get
			{
				// This key is seeded only when the file is created fresh; a loaded file without it
				// gets the same default of 10 seconds.
				var settings = SettingsGroups.Single(s => s.Id == SettingGroupNames.RFIDScanner);
				if (!settings.Data.ContainsKey(nameof(ScanTimeoutInSeconds)))
					settings.Data.Add(nameof(ScanTimeoutInSeconds), 10);
				var settingValue = settings.Data[nameof(ScanTimeoutInSeconds)];

				// No culture is passed here, so a string value is parsed with the current culture,
				// unlike the other numeric getters.
				return Convert.ToInt32(settingValue);
			}

			set
			{
                SettingsGroups.Single(s => s.Id == SettingGroupNames.RFIDScanner).Data[nameof(ScanTimeoutInSeconds)] = value;
			}
		}

		public bool IgnoreQuality
		{
			get
            {
				var settings = SettingsGroups.Single(s => s.Id == SettingGroupNames.System);

				if (settings.Data.ContainsKey(nameof(IgnoreQuality)))
				{
                    // TryParse leaves returnValue false for anything other than "true" or "false"
                    // in any casing. The setter's bool becomes "True" through ToString and parses
                    // back correctly.
                    bool.TryParse(settings.Data[nameof(IgnoreQuality)].ToString(), out bool returnValue);

					return returnValue;
				}
				else
				{
					settings.Data.Add(nameof(IgnoreQuality), false);

					return false;
				}
			}

			set
            {
                SettingsGroups.Single(s => s.Id == SettingGroupNames.System).Data[nameof(IgnoreQuality)] = value;
			}
		}

		public int CalibrationValidity
		{
			get
			{
				var settings = SettingsGroups.Single(s => s.Id == SettingGroupNames.System);

				if (settings.Data.ContainsKey(nameof(CalibrationValidity)))
				{
					// Same conversion as the RFID timeouts: the seeded text "30" parses to 30, and
					// a stored double is rounded.
					return Convert.ToInt32(settings.Data[nameof(CalibrationValidity)], CultureInfo.InvariantCulture);
				}
				else
				{
					settings.Data.Add(nameof(CalibrationValidity), "30");

					return 30;
				}
			}

			set
			{
				SettingsGroups.Single(s => s.Id == SettingGroupNames.System).Data[nameof(CalibrationValidity)] = value;
			}
		}

		public Max2Unit Unit
		{
			get 
			{
				var settings = SettingsGroups.Single(s => s.Id == SettingGroupNames.System);

				if (settings.Data.ContainsKey(nameof(Unit)))
				{
					// The stored text is matched against enum member names. Any other text falls
					// back to MM without rewriting the stored value.
					switch (settings.Data[nameof(Unit)].ToString())
					{
						case nameof(Max2Unit.MM):
							return Max2Unit.MM;

						case nameof(Max2Unit.IN):
							return Max2Unit.IN;

						default:
							return Max2Unit.MM;
					}
				}
				else
				{
					settings.Data.Add(nameof(Unit), nameof(Max2Unit.MM));

					return Max2Unit.MM;
				}
			}
            set
            {
                // The member name is stored rather than the number, so the getter's name match
                // round-trips.
                SettingsGroups.Single(s => s.Id == SettingGroupNames.System).Data[nameof(Unit)] = value.ToString();
            }
        }

		/// <summary>
		/// Read-only. Unlike the properties above, it inserts nothing when the key is absent, so
		/// Save never adds it. It uses the literal key "Premeasure" rather than the property name.
		/// </summary>
		public bool PreMeasure
        {
			get
            {
				var settings = SettingsGroups.Single(s => s.Id == SettingGroupNames.System);

				if (settings.Data.ContainsKey("Premeasure"))
				{
					bool.TryParse(settings.Data["Premeasure"].ToString(), out bool returnValue);

					return returnValue;
				}
				else
                    return false;
			}
		}

		public bool PremeasurementSyncEnabled
		{
			get
			{
				var settings = SettingsGroups.Single(s => s.Id == SettingGroupNames.System);

				// Also read-only with a literal lower-camel key; a missing or unparsable value
				// yields false.
				if (settings.Data.ContainsKey("premeasurementSyncEnabled"))
				{
					bool.TryParse(settings.Data["premeasurementSyncEnabled"].ToString(), out bool returnValue);

					return returnValue;
				}
				else
					return false;
			}
		}

		public string ApiEndpoint
		{
			get
			{
				var settings = SettingsGroups.Single(s => s.Id == SettingGroupNames.System);

				// An empty value counts the same as a missing key, and the built-in local endpoint
				// is returned instead; nothing is written back.
				if (settings.Data.ContainsKey("apiEndpoint") && !string.IsNullOrEmpty(settings.Data["apiEndpoint"].ToString()))
				{
					return settings.Data["apiEndpoint"].ToString();
				}
				else
					return "https://localhost:7183";
			}
		}

		public string DeviceId
		{
			get
			{
				var settings = SettingsGroups.Single(s => s.Id == SettingGroupNames.System);

				// Falls back to a fixed placeholder id when the key is absent or empty, without
				// storing it.
				if (settings.Data.ContainsKey("DeviceId") && !string.IsNullOrEmpty(settings.Data["DeviceId"].ToString()))
				{
					return settings.Data["DeviceId"].ToString();
				}
				else
					return "unknown_device";
			}
        }
	}
}
