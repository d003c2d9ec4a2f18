/*
 * Backs a WPF settings screen by exposing values from ISettingsService for binding and writing
 * most edits straight back to that service. Max II gauge settings are different: they are first
 * sent over the serial link through UpdateMax2 and stored only when the gauge answers. Dropdown
 * options for the gauge are built in setMaxIIDropdownValues, and each Selected* getter finds its
 * option by matching the Id stored in the service, so the option lists must exist before those
 * getters run. The constructor loads the system info text from a zip archive read with a key,
 * copies tag rights from the startup service, and fills the groups, version and dropdowns.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using ElneRa.Core;
using ElneRa.Core.Hardware.Max2;
using ElneRa.Core.Models;
using ElneRa.Core.Services;
using CommonServiceLocator;
using Microsoft.Win32;
using Prism.Commands;

namespace ElneRa.Settings.ViewModels
{
	public class SettingsViewModel : ViewModelBase
	{
		/// <summary>
		/// Archive name used with Key both when the constructor reads SystemInfo and each time
		/// SystemInfo is set.
		/// </summary>
		private const string FileName = "info.zip";
		private const string Key = "ZIP_KEY_PLACEHOLDER";
		private readonly ISettingsService _settingsService;
		private readonly IStartUpService _startUpService;
		private readonly ZipConsumer _zc;
		private readonly IMax2Serial _max2Serial;
		private readonly ILegacyImportService _legacyImportService;

		/// <summary>
		/// Filled once in the constructor from the settings service; SelectedGroup starts as its
		/// last entry.
		/// </summary>
		public ObservableCollection<SettingsGroup> SettingGroups { get; } = new ObservableCollection<SettingsGroup>();
		private SettingsGroup _selectedGroup;

		public SettingsGroup SelectedGroup
		{
			get => _selectedGroup;
			set => SetProperty(ref _selectedGroup, value);
		}

		public DelegateCommand<string> ImportTagsCommand
		{
			get { return new DelegateCommand<string>(RaiseImportTagsCommand); }
		}

		private void RaiseImportTagsCommand(string path) { }

		private bool _ignoreQuality;

		public bool IgnoreQuality
		{
			get => _ignoreQuality;
			set
			{
				// Writes through to the settings service on every set, including the constructor's
				// first assignment, which copies the stored value back unchanged.
				SetProperty(ref _ignoreQuality, value);
				_settingsService.IgnoreQuality = value;
			}
		}
		private string _Version;

		public string Version
		{
			get { return _Version; }
			set {  SetProperty(ref _Version, value); }
		}

		private string _SendDiagnosticsText;

		public string SendDiagnosticsText
		{
			get { return _SendDiagnosticsText; }
			set {  SetProperty(ref _SendDiagnosticsText, value); }
		}

		private bool _allowAll;

		public bool AllowAll
		{
			get { return _allowAll; }
			set { SetProperty(ref _allowAll, value); }
		}

		/// <summary>
		/// Read-only text of the service's unit; no change notification is raised for it, so a
		/// binding keeps the value it first read.
		/// </summary>
		public string Unit
		{
			get { return _settingsService.Unit.ToString(); }
		}

		private bool _editInfo;

		public bool EditInfo
		{
			get { return _editInfo; }
			set { SetProperty(ref _editInfo, value); }
		}

		private string _systemInfo;

		public string SystemInfo
		{
			get => _systemInfo;
			set
			{
				// The text is written to the archive before the field changes, so every assignment
				// rewrites the file, even the constructor's load of the same text. If the save
				// throws, the field and the view stay unchanged.
				_zc.Save(FileName, value, Key);

				SetProperty(ref _systemInfo, value);
			}
		}

		private string _importMessages;

		public string ImportMessages
		{
			get { return _importMessages; }
			set
			{
				SetProperty(ref _importMessages, value);
			}
		}

		private string _editPassword;

		public string EditPassword
		{
			get { return _editPassword; }
			set
			{
				SetProperty(ref _editPassword, value);

				// EditInfo is recomputed on every change and is true only while the entered text
				// equals the fixed value; any other text turns editing off again.
				EditInfo = value == "EDIT_PASSWORD_PLACEHOLDER";
			}
		}

		ObservableCollection<string> _AllowedTags;

		/// <summary>
		/// Stays null when the startup service grants all tags; otherwise the constructor fills it
		/// with the allowed tag list.
		/// </summary>
		public ObservableCollection<string> AllowedTags
		{
			get { return _AllowedTags; }
			set { SetProperty(ref _AllowedTags, value); }
		}


		public DelegateCommand SendDiagnostics
		{
			// Like the other command properties here, each read creates a new DelegateCommand with
			// no CanExecute check, so the bound control is always enabled.
			get { return new DelegateCommand(RaiseSendDiagnostics); }
		}

		/// <summary>
		/// Shows the text returned by the diagnostics service, then clears it after four seconds.
		/// </summary>
		private void RaiseSendDiagnostics()
		{
			var diagnosticsService = new DiagnosticsService();
		    SendDiagnosticsText = diagnosticsService.SendDiagnostics(Version);

            // The timer is local and stops itself on its first tick, so each press starts its own
            // timer. For example, presses at 0 s and 2 s: the first timer fires at 4 s and clears
            // the second press's text two seconds early.
            var dt = new DispatcherTimer{Interval = TimeSpan.FromSeconds(4)};
			dt.Tick += (sender, args) =>
			{
			    SendDiagnosticsText = string.Empty;
			    dt.Stop();
			};
		    dt.Start();
			
        }

        private double _DefaultGain;

        /// <summary>
        /// The getter reads the service, not _DefaultGain; the field only lets SetProperty decide
        /// whether to raise change notification. CaptureThreshold and ScanTimeoutInSeconds follow
        /// the same pattern.
        /// </summary>
        public double DefaultGain
        {
            get { return _settingsService.DefaultGain; }
            set
            {
                SetProperty(ref _DefaultGain, value);
                _settingsService.DefaultGain = value;
            }
        }

        private double _CaptureThreshold;

        public double CaptureThreshold
        {
            get { return _settingsService.CaptureThreshold; }
            set
            {
                SetProperty(ref _CaptureThreshold, value);
                _settingsService.CaptureThreshold = value;
            }
        }

        private string _max2ComPort;

        public string Max2ComPort
        {
            get => _settingsService.Max2ComPort;
            set
            {
                // The service is written before SetProperty, so listeners notified of the change
                // already read the new port from the service.
                _settingsService.Max2ComPort = value;
                SetProperty(ref _max2ComPort, value);
            }
        }

        private double _velocity;

        public string Velocity
        {
            get { return _settingsService.Velocity.ToString(CultureInfo.InvariantCulture); }
            set
            {
                // A decimal comma is turned into a point so the text parses under the invariant
                // culture. Text that is not a number is neither sent to the gauge nor stored.
                value = value.Replace(',','.');
                // The text is sent as typed after the comma swap, not re-formatted from the parsed
                // double. For example, "1,250" goes out as "VELOCITY 1.250" plus CR LF, and 1.25
                // is stored only if the gauge answers.
                if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var velocity) && UpdateMax2("VELOCITY {0}\r\n", value))
                {
                    _settingsService.Velocity = velocity;
                    SetProperty(ref _velocity, _settingsService.Velocity);
                }
            }
        }

        private double _stressFtc;

        public string StressFtc
        {
            get { return _settingsService.StressFtc.ToString(CultureInfo.InvariantCulture); }
            set
            {
                value = value.Replace(',', '.');
                // Same parse, send and store sequence as Velocity, using the STRESS command.
                if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var stressFtc) && UpdateMax2("STRESS {0}\r\n", value))
                {
                    _settingsService.StressFtc = stressFtc;
                    SetProperty(ref _stressFtc, _settingsService.StressFtc);
                }
            }
        }

        private double _tempCoef;

        public string TempCoef
        {
            get { return _settingsService.TempCoef.ToString(CultureInfo.InvariantCulture); }
            set
            {
                value = value.Replace(',', '.');
                // Same sequence again with the TEMPCOEF command.
                if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var tempCoef) && UpdateMax2("TEMPCOEF {0}\r\n", value))
                {
                    _settingsService.TempCoef = tempCoef;
                    SetProperty(ref _tempCoef, _settingsService.TempCoef);
                }
            }
        }

        private ObservableCollection<MaxIISettingOption> _pulses;
        public ObservableCollection<MaxIISettingOption> Pulses {
            get
            {
                return _pulses;
            }
            set {
                SetProperty(ref _pulses, value); 
            }
        }
        private MaxIISettingOption _selectedPulse;

        public MaxIISettingOption SelectedPulse
        {
            // Matches the option whose Id equals the stored pulse Id and ignores _selectedPulse.
            // It returns null when no option matches, which setMaxIIDropdownValues uses to pick a
            // default.
            get { return Pulses.Where(x => x.Id == _settingsService.Pulse).FirstOrDefault(); }
            set
            {
                // The gauge is updated first. If it refuses or cannot be reached, neither the
                // field nor the stored Id changes, so the getter keeps returning the previous
                // option.
                if (UpdateMax2("PWIDTH {0}\r\n", value.Id))
                {
                    SetProperty(ref _selectedPulse, value);
                    _settingsService.Pulse = value.Id;
                }
            }
        }

		private ObservableCollection<MaxIISettingOption> _pVolt;
		public ObservableCollection<MaxIISettingOption> PVolt
        {
			get {
				return _pVolt;
			}
			set 
			{
				SetProperty(ref _pVolt, value);
			}
        }

        

        private MaxIISettingOption _selectedVoltage;

        public MaxIISettingOption SelectedVoltage
        {
			get { return PVolt.Where(x => x.Id == _settingsService.PulseVoltage).FirstOrDefault(); }
			set
            {
                // The gauge receives the option's Id, not its display name; for example, choosing
                // 200 sends "PVOLT 2".
                if (UpdateMax2("PVOLT {0}\r\n", value.Id))
                {
                    SetProperty(ref _selectedVoltage, value);
                    _settingsService.PulseVoltage = value.Id;
                }
            }
        }

        private ObservableCollection<MaxIISettingOption> _damping;
        public ObservableCollection<MaxIISettingOption> Damping
		{
			get {
				return _damping;
			}
			set {
				SetProperty(ref _damping, value);
			}
		}
        private MaxIISettingOption _selectedDamping;

        public MaxIISettingOption SelectedDamping
        {
            // Same Id lookup as SelectedPulse, against the stored damping value.
            get { return Damping.Where(x => x.Id == _settingsService.Damping).FirstOrDefault(); }
            set
            {
                if (UpdateMax2("DAMPING {0}\r\n", value.Id))
                {
                    SetProperty(ref _selectedDamping, value);
                    _settingsService.Damping = value.Id;
                }
            }
        }

        private double _gainStep;

        public string GainStep
        {
            get { return _settingsService.GainStep.ToString(CultureInfo.InvariantCulture); }
            set
            {
                var newGainStep = Convert.ToDouble(value.Replace(',', '.'), CultureInfo.InvariantCulture);
                // Rounds down to a multiple of 0.2; no gauge command is sent for this value. The
                // 1e-9 absorbs binary error: 0.6 / 0.2 evaluates to 2.9999999999999996, which
                // would floor to 2 and store 0.4, but with the offset it floors to 3, giving 0.6.
                // An input of 0.7 also floors to 3 and stores 0.6.
                newGainStep = Math.Floor(newGainStep / .2 + 1e-9) * .2;
                _settingsService.GainStep = newGainStep;
                SetProperty(ref _gainStep, newGainStep);
            }
        }

        private ObservableCollection<MaxIISettingOption> _digitizer;
        public ObservableCollection<MaxIISettingOption> Digitizer
		{
			get {
				return _digitizer;
			}
			set {
				SetProperty(ref _digitizer, value);
			}
		}
        private MaxIISettingOption _selectedDigitizer;

        public MaxIISettingOption SelectedDigitizer
        {
            get { return Digitizer.Where(x => x.Id == _settingsService.Digitizer).FirstOrDefault(); }
            set
            {
                if (UpdateMax2("DIGITIZER {0}\r\n", value.Id))
                {
                    SetProperty(ref _selectedDigitizer, value);
                    _settingsService.Digitizer = value.Id;
                }
            }
        }

        private ObservableCollection<MaxIISettingOption> _tempMode;
        public ObservableCollection<MaxIISettingOption> TempMode
		{
			get {
				return _tempMode;
			}
			set {
				SetProperty(ref _tempMode, value);
			}
		}
        private MaxIISettingOption _selectedTempMode;

        public MaxIISettingOption SelectedTempMode
        {
            get { return TempMode.Where(x => x.Id == _settingsService.TempMode).FirstOrDefault(); }
            set
            {
                if (UpdateMax2("TEMPMODE {0}\r\n", value.Id))
                {
                    SetProperty(ref _selectedTempMode, value);
                    _settingsService.TempMode = value.Id;
                }
            }
        }

        /// <summary>
        /// Each list is assigned before its Selected* getter is checked, because the getter
        /// searches that list. When the stored Id matches no option, a default goes through the
        /// setter and so to the gauge: THIN pulse, 100 voltage, 50 damping, 4X digitizer and
        /// AUTOMATIC temperature mode. If the gauge cannot be reached, that selection stays null,
        /// and the connection error box can appear once for each default tried.
        /// </summary>
        private void setMaxIIDropdownValues()
        {
			Pulses = new ObservableCollection<MaxIISettingOption> { 
				new MaxIISettingOption { Id = "0", Name = "SPIKE" }, 
				new MaxIISettingOption { Id = "1", Name = "THIN" }, 
				new MaxIISettingOption { Id = "2", Name = "WIDE" }, 
				new MaxIISettingOption { Id = "3", Name = "HV SPK" }, 
				new MaxIISettingOption { Id = "4", Name = "HV THIN" }, 
				new MaxIISettingOption { Id = "5", Name = "HV WIDE" }, 
				new MaxIISettingOption { Id = "6", Name = "TB10MHZ" }, 
				new MaxIISettingOption { Id = "7", Name = "TB 5MHZ" }, 
				new MaxIISettingOption { Id = "8", Name = "TB 2MHZ" }, 
				new MaxIISettingOption { Id = "9", Name = "TB 1MHZ" }, 
				new MaxIISettingOption { Id = "10", Name = "TB.5MHZ" } 
			};
			if (SelectedPulse == null)
			{
				SelectedPulse = Pulses.ElementAt(1);
			}
			PVolt = new ObservableCollection<MaxIISettingOption> { 
				new MaxIISettingOption { Id = "0", Name = "100" }, 
				new MaxIISettingOption { Id = "1", Name = "150" }, 
				new MaxIISettingOption { Id = "2", Name = "200" } 
			};
			if (SelectedVoltage == null)
			{
				SelectedVoltage = PVolt.First();
			}
			Damping = new ObservableCollection<MaxIISettingOption> { 
				new MaxIISettingOption { Id = "0", Name = "50" }, 
				new MaxIISettingOption { Id = "1", Name = "75" }, 
				new MaxIISettingOption { Id = "2", Name = "100" }, 
				new MaxIISettingOption { Id = "3", Name = "300" }, 
				new MaxIISettingOption { Id = "4", Name = "600" }, 
				new MaxIISettingOption { Id = "5", Name = "1500" } 
			};
			if (SelectedDamping == null)
			{
				SelectedDamping = Damping.First();
			}
			Digitizer = new ObservableCollection<MaxIISettingOption> { 
				new MaxIISettingOption { Id = "0", Name = "1X" }, 
				new MaxIISettingOption { Id = "1", Name = "2X" }, 
				new MaxIISettingOption { Id = "2", Name = "3X" }, 
				new MaxIISettingOption { Id = "3", Name = "4X" } 
			};
			if (SelectedDigitizer == null)
			{
				SelectedDigitizer = Digitizer.ElementAt(3);
			}
			TempMode = new ObservableCollection<MaxIISettingOption> { 
				new MaxIISettingOption { Id = "0", Name = "MANUAL" }, 
				new MaxIISettingOption { Id = "1", Name = "SEMI AUTO" }, 
				new MaxIISettingOption { Id = "2", Name = "AUTOMATIC" } 
			};
			if (SelectedTempMode == null)
			{
				SelectedTempMode = TempMode.Last();
			}
		}


        /// <summary>
        /// The command carries a {0} placeholder for arg and ends in CR LF. The message box appears
        /// only when the port is not open and a new connection also fails. A command the gauge
        /// refuses (NG) or leaves unanswered, and any exception from the exchange, return false
        /// with no message; the exception is logged.
        /// </summary>
        public bool UpdateMax2(string command, string arg)
        {
            if (!_max2Serial.Open())
            {
                if (!_max2Serial.ConnectToMax2())
                {
                    MessageBox.Show("No connected Max II device found, changes will not be saved","Device Connection Error",MessageBoxButton.OK,MessageBoxImage.Hand);
                    return false;
                }
            }
            try
            {
                return _max2Serial.ReadString(command,arg) != null;
            }
            catch(Exception e)
            {
                Logger.Log("Could not send a setting to the Max II", e);
                return false;
            }
        }
        private int _ScanTimeoutInSeconds;

        public int ScanTimeoutInSeconds
        {
            get { return _settingsService.ScanTimeoutInSeconds; }
            set
            {
                SetProperty(ref _ScanTimeoutInSeconds, value);
                _settingsService.ScanTimeoutInSeconds = value;
            }
        }


        public DelegateCommand ImportLegacyCommand
        {
            get { return new DelegateCommand(RaiseImportLegacyCommand); }
        }
        public DelegateCommand BackCommand
        {
            get { return new DelegateCommand(RaiseBackCommand); }
        }

        /// <summary>
        /// Settings are saved before GoHome so edits persist once the screen is left. If the save
        /// throws, navigation is skipped and the error is logged and rethrown.
        /// </summary>
        private void RaiseBackCommand()
        {
            try
            {
                _settingsService.Save();
                GoHome();
            }
            catch (Exception ex)
            {
                Logger.Log("error when going back from settings", ex);
                throw;
            }
        }

        /// <summary>
        /// Cancelling the dialog ends the method with ImportMessages untouched. Otherwise all
        /// chosen files go to the import service in one call, and its messages are shown one per
        /// line. Only a result that is not AllGood navigates to ErrorView with a fixed message.
        /// </summary>
        private void RaiseImportLegacyCommand()
        {
            try
            {
	            var iac = ServiceLocator.Current.GetInstance<IApplicationCommands>();
	            var dialog = new OpenFileDialog
		            {Filter = "rd4342 Files (*.rd4342)|*.rd4342", Multiselect = true};

	            if (dialog.ShowDialog().GetValueOrDefault() == false)
		            return;
                var importResult = _legacyImportService.Load(dialog.FileNames);

	            ImportMessages = string.Join(Environment.NewLine,importResult.Messages);

	            if (importResult.AllGood) return;

	            iac.NavigateWithPayloadCommand.Execute(new Tuple<string, INavigationPayload>("ErrorView",
		            new ErrorMessage(
			            "Could not load legacy projects due to an error. The error has been logged")));

            }
            catch (Exception ex)
            {
                Logger.Log("error when importing legacy", ex);
                throw;
            }
        }

        public DelegateCommand GoToUpdates
        {
            get { return new DelegateCommand(RaiseGoToUpdates); }
        }

        private void RaiseGoToUpdates()
        {
            // The shell opens the address in the browser; .NET starts it as a program otherwise.
            Process.Start(new ProcessStartInfo("https://updates.example/public/") { UseShellExecute = true });
        }

        /// <summary>
        /// Order matters here. _zc is created first because the SystemInfo setter saves through it.
        /// The services are stored before IgnoreQuality is set because that setter writes to the
        /// settings service. setMaxIIDropdownValues runs last because it reads _settingsService and
        /// may send defaults through _max2Serial.
        /// </summary>
        public SettingsViewModel(IApplicationCommands applicationCommands,ISettingsService settingsService, IStartUpService startUpService, IMax2Serial max2Serial, ILegacyImportService legacyImportService) : base(applicationCommands)
        {
            _zc = new ZipConsumer();
            SystemInfo = _zc.GetZippedObject<string>(FileName, Key);

            _settingsService = settingsService;
            _startUpService = startUpService;
            _max2Serial = max2Serial;
            _legacyImportService = legacyImportService;

            AllowAll = _startUpService.HasAllTags;
            IgnoreQuality = _settingsService.IgnoreQuality;
            if (_startUpService.HasAllTags == false)
            {
                AllowedTags = new ObservableCollection<string>();
                AllowedTags.AddRange(_startUpService.AllowedTags);
            }
            SettingGroups.AddRange(settingsService.SettingsGroups);
            // Last throws on an empty sequence, so the settings service must supply at least one
            // group.
            SelectedGroup = SettingGroups.Last();
            // The running version is kept as text and passed to the diagnostics service when
            // diagnostics are sent.
            Version = settingsService.GetRunningVersion().ToString();

            setMaxIIDropdownValues();
        }
    }
}
