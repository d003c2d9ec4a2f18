/*
 * Shows the current user's display name and starts logout through the Prism event aggregator. The
 * constructor subscribes to authentication and offline-login events, and each one rewrites the
 * name. The Logout command only publishes a logout-begin event.
 */
using ElneRa.Core.Events;
using ElneRa.Core.Services;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;

namespace ElneRa.ViewModels
{
    public class UserInfoViewModel : BindableBase
    {
        private string _name;
        private IEventAggregator _eventAggregator;
        private readonly IAuthService _authService;
        private readonly IAuditInfoService _auditInfoService;

        /// <summary>
        /// Each read of this property builds a new DelegateCommand instance.
        /// </summary>
        public DelegateCommand Logout => new DelegateCommand(RaiseLogout);

        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }

        public UserInfoViewModel(IEventAggregator eventAggregator, IAuthService authService, IAuditInfoService auditInfoService)
        {
            _eventAggregator = eventAggregator;

            _authService = authService;

            _auditInfoService = auditInfoService;

            _eventAggregator.GetEvent<UserAuthenticatedEvent>().Subscribe(UserAuthenticated);

            _eventAggregator.GetEvent<OfflineLoginEvent>().Subscribe(OfflineLoginEventHandler);

            // Set on the field, so no property-changed notification fires during construction.
            _name = "Not logged in";
        }

        private void OfflineLoginEventHandler(string name)
        {
            Name = name + " (Offline)";

            // The audit service gets the name with the offline suffix already appended.
            _auditInfoService.SetOfflineName(Name);
        }

        private void UserAuthenticated(Core.Models.Identity identity)
        {
            Name = identity.User.Identity.Name;
        }

        private void RaiseLogout()
        {
            _eventAggregator.GetEvent<LogoutBeginEvent>().Publish();
        }
    }
}
