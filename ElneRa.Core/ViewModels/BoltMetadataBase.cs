using ElneRa.Core;
using ElneRa.Core.Models;
using ElneRa.Core.Services;

namespace ElneRa.Core.ViewModels
{
    /// <summary>
    /// Base of the screens that edit a bolt's data through the BoltMetaData control.
    /// </summary>
    public abstract class BoltMetadataBase : ViewModelBase
    {
        protected readonly ISettingsService SettingsService;
        private Bolt _bolt;
        private bool _showApxInfo = true;

        protected BoltMetadataBase(IApplicationCommands applicationCommands, ISettingsService settingsService) : base(applicationCommands)
        {
            this.SettingsService = settingsService;
        }

        public Bolt Bolt
        {
            get => this._bolt;
            set => this.SetProperty(ref this._bolt, value);
        }

        /// <summary>
        /// Whether the editor explains the approximate length; hidden for imported bolts.
        /// </summary>
        public bool ShowApxInfo
        {
            get => this._showApxInfo;
            set => this.SetProperty(ref this._showApxInfo, value);
        }

        /// <summary>
        /// The unit lengths are entered in.
        /// </summary>
        public string Unit => this.SettingsService.Unit.ToString().ToLowerInvariant();
    }
}
