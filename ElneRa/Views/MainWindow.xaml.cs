/*
 * Runs the main window through three screens by switching visibility: a start-up area that checks
 * an entered key or a loaded tag file, a login area that signs in through an embedded web view,
 * and the main area. Logout runs through the event aggregator. LogoutBeginEvent signs out of the
 * web session, and LogoutEvent returns the window to the login area. Each subscription is renewed
 * on every pass, so one handler stays attached. A DispatcherTimer keeps the header clock on whole
 * minutes, and a second running copy of the process is told to quit.
 */
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using ElneRa.Core;
using ElneRa.Core.Cloud;
using ElneRa.Core.Events;
using ElneRa.Core.Services;
using Prism.Events;
using Prism.Services.Dialogs;
using System;
using System.Windows.Ink;
using System.Windows.Threading;

namespace ElneRa.Views
{
    using ElneRa.Core.Models;

    /// <summary>
    ///     Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        private readonly IApplicationCommands _applicationCommands;
        private readonly IStartUpService _startUpService;
        private readonly IAuthService _authService;
        private readonly IEventAggregator _eventAggregator;
        private readonly IDialogService _dialogService;
        /// <summary>
        /// Holds the current header clock timer. SetupTime stops it and replaces it each time the
        /// login area is shown again.
        /// </summary>
        private DispatcherTimer _minuteTimer;

        public MainWindow(IApplicationCommands applicationCommands, IStartUpService startUpService, IAuthService authService,
            IEventAggregator eventAggregator, IDialogService dialogService)
        {
            // Counts running processes with this process's name. The count includes this process,
            // so a value above one means another copy is running.
            var proc = Process.GetCurrentProcess();
            var count = Process.GetProcesses().Where(p => 
                p.ProcessName == proc.ProcessName).Count();
            if (count > 1)
            {
                MessageBox.Show("There is already an instance running. I'll quit this one. If the other instance does not seem visible, try restarting the machine", "Elnera is already running", MessageBoxButton.OK, MessageBoxImage.Information);
                Application.Current.Shutdown();
            }
            this._applicationCommands = applicationCommands;
            this._startUpService = startUpService;
            this._authService = authService;
            this._eventAggregator = eventAggregator;
            this._dialogService = dialogService;

            this.InitializeComponent();

            // Without a valid stored start-up setting, only the key entry area is shown. Otherwise
            // the key step is skipped and the login area appears at once.
            if (!startUpService.HasBeenSetAndIsValid)
            {
                StartUpArea.Visibility = Visibility.Visible;
                LoginArea.Visibility = Visibility.Hidden;
                MainArea.Visibility = Visibility.Hidden;
            }
            else
            {
                StartUpCompleted();
            }
        }

        private void StartUpCompleted()
        {
            StartUpArea.Visibility = Visibility.Hidden;
            LoginArea.Visibility = Visibility.Visible;
            MainArea.Visibility = Visibility.Hidden;
            
            // A logout begun elsewhere is carried out by signing out of the embedded web page
            // session. This runs again after each logout, so an earlier subscription is dropped
            // first and the handler runs once per request.
            _eventAggregator.GetEvent<LogoutBeginEvent>().Unsubscribe(this.RaiseBeginLogout);
            _eventAggregator.GetEvent<LogoutBeginEvent>().Subscribe(this.RaiseBeginLogout);
            
            SetupTime();
        }
        private void RaiseBeginLogout()
        {
            // The auth service gets the same embedded web view used for login, so it can sign out
            // of that page's session.
            _authService.Logout(webView);
        }
        
        
        private void SetupTime()
        {
            // Start the clock
            HeaderTime.Text = DateTime.Now.ToShortTimeString();

            // Calculate the amount of time until the next exact minute.
            var now = DateTime.UtcNow;
            // Removing the ticks past the whole minute and adding one minute gives the next
            // boundary. At 10:15:42.3 UTC that is 10:16:00, so the first tick fires after 17.7
            // seconds.
            var nextMinute = now.AddTicks(-(now.Ticks % TimeSpan.TicksPerMinute)).AddMinutes(1);

            // A clock started before a logout is stopped, so only one timer ticks.
            _minuteTimer?.Stop();

            // The timer is only exact after it has initially fired, so we
            // have to make the first tick happen at the right time. The
            // DispatcherTimer does have an Interval setter, so use that to
            // set the first tick to occur at the right time.
            _minuteTimer = new DispatcherTimer(DispatcherPriority.Normal) { Interval = nextMinute - DateTime.UtcNow };
            _minuteTimer.Tick += MinuteTimerOnTick;
            _minuteTimer.Start();
        }

        /// <summary>
        /// Each tick works out the gap to the next whole minute instead of keeping a fixed sixty
        /// seconds, so late ticks do not let the clock drift. Any exception is logged here and does
        /// not reach the application-wide handler.
        /// </summary>
        private void MinuteTimerOnTick(object sender, EventArgs e)
        {
            try 
            {
                // After the first tick, set the interval to a minute.
                var now = DateTime.UtcNow;
                var nextMinute = now.AddTicks(-(now.Ticks % TimeSpan.TicksPerMinute)).AddMinutes(1);

                // A tick that lands at 10:16:00.05 sets 59.95 seconds, which pulls the next tick
                // back onto the minute.
                _minuteTimer.Interval = nextMinute - DateTime.UtcNow;
                HeaderTime.Text = DateTime.Now.ToShortTimeString();
            }
            catch (Exception exception)
            {
                Logger.Log(exception);
            }
        }
        

        private void OfflineSelected(object sender, SelectionChangedEventArgs e)
        {
            // Any newly selected item skips login and opens the main area. A change that only
            // removes a selection has no added items and is ignored.
            if (e.AddedItems.Count > 0)
            {
                Start();
            }
        }
        /// <summary>
        /// Shows the web login view while the auth service signs in, then restores the login area
        /// whatever the outcome. Only a non-null, authenticated identity moves on to the main area.
        /// </summary>
        private async void login_click(object sender, RoutedEventArgs e)
        {
            LoginArea.Visibility = Visibility.Hidden;
            LoginView.Visibility = Visibility.Visible;

            Identity result = null;
            try
            {
                result = await this._authService.Login(webView);
            }
            catch (ApiException exception)
            {
                // A 403 signs out of the web session and shows a role hint. Any other API error is
                // logged and shown in full.
                if (exception.StatusCode == 403)
                {
                    await this._authService.Logout(webView);

                    MessageBox.Show("You don't have permission. Perhaps you are missing a role?",
                        "Could not log you in");
                }
                else
                {
                    Logger.Log("When logging in", exception);
                    MessageBox.Show(exception.ToString(),
                        "Could not log you in");
                }
            }
            catch (Exception exception)
            {
                Logger.Log("When logging in", exception);
                MessageBox.Show(exception.ToString(),
                    "Could not log you in");
            }

            LoginArea.Visibility = Visibility.Visible;
            LoginView.Visibility = Visibility.Hidden;

            // A null result means an exception was already reported above, so no further message
            // is shown.
            if (result == null) return;

            if (!result.Authenticated)
            {
                MessageBox.Show("Could not authenticate you ");
                return;
            }

            // Start renews the LogoutEvent subscription and shows only the main area.
            Start();
        }

        private void Start()
        {
            // Listening for LogoutEvent lets a logout from any module return the window to the
            // login area. Each log-in runs this again, so an earlier subscription is dropped first.
            _eventAggregator.GetEvent<LogoutEvent>().Unsubscribe(this.LogoutEventHandler);
            _eventAggregator.GetEvent<LogoutEvent>().Subscribe(this.LogoutEventHandler);
            StartUpArea.Visibility = Visibility.Hidden;
            LoginArea.Visibility = Visibility.Hidden;
            LoginView.Visibility = Visibility.Hidden;
            MainArea.Visibility = Visibility.Visible;
        }

        private void LogoutEventHandler()
        {
            // Going back through StartUpCompleted shows the login area again and renews the
            // LogoutBeginEvent subscription and the header clock.
            StartUpCompleted();
        }

        private void logo_click(object sender, RoutedEventArgs e)
        {
            _applicationCommands.NavigateCommand.Execute("HomeView");
        }

        private void CheckKey(object sender, RoutedEventArgs e)
        {
            CheckEnteredKey();
        }

        private void CheckEnteredKey()
        {
            // A rejected key shuts the application down; the user gets no retry.
            var startUpOk = _startUpService.CheckPassword(Key.Text);

            if (startUpOk)
            {
                StartUpCompleted();
            }
            else
            {
                Application.Current.Shutdown();
            }
        }
        
        #region Max2
        
        private void LoadTagFile(object sender, RoutedEventArgs e)
        {
            // Only zip files are offered. The start-up service verifies the chosen file together
            // with the text in the key box, and a failed check shuts the application down, just as
            // a wrong key does.
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "zip Files (*.zip)|*.zip";
            if (openFileDialog.ShowDialog() == true)
            {
                bool startUpOk = _startUpService.LoadAndVerifyTagFile(openFileDialog.FileName, Key.Text);

                if (startUpOk)
                {
                    StartUpCompleted();
                }
                else
                {
                    Application.Current.Shutdown();
                }
            }
        }
        
        private void OnPasswordDownHandler(object sender, KeyEventArgs e)
        {
            // Pressing Return in the key box runs the same check as the button.
            if (e.Key == System.Windows.Input.Key.Return)
            {
                CheckEnteredKey();
            }
        }
        #endregion

    }
}
