/*
 * Exercises the home screen's view models without WPF. The constructor registers handlers on the
 * three composite commands that only record what was requested, so the tests assert navigations
 * and pop-ups by reading lists. It also installs a locator over this instance's settings, events,
 * commands and projects service, and HomeViewModel, created without arguments, works against
 * those. Whether the back end answers is set through ApiEndpoint: it points either at a loopback
 * listener that accepts connections or at port 1, which is expected to refuse them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using CommonServiceLocator;
using ElneRa.Core;
using ElneRa.Core.Events;
using ElneRa.Core.Hardware.Max2;
using ElneRa.Core.Models;
using ElneRa.Core.Services;
using ElneRa.Home.Providers;
using ElneRa.Home.ViewModels;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using Xunit;

namespace ElneRa.Tests
{
    /// <summary>
    /// The home screen's jobs as far as they load without WPF: the home commands, the error page and
    /// starting to measure a chosen project. Tag scans and group clicks hand bolts and groups around,
    /// which can't be created here.
    /// </summary>
    [Collection("ServiceLocator")]
    public class HomeTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new class instance for every test, so these fields and the recording
        /// lists start empty each time.
        /// </summary>
        private readonly EventAggregator _eventAggregator = new EventAggregator();
        private readonly Commands _commands = new Commands();
        private readonly TestSettings _settings = new TestSettings { ScanTimeoutInSeconds = 1, ApiEndpoint = "http://127.0.0.1:1" };
        private readonly ProjectsService _projectsService = new ProjectsService(new ProjectsRepository());
        private readonly List<string> _navigations = new List<string>();
        private readonly List<Tuple<string, INavigationPayload>> _payloadNavigations = new List<Tuple<string, INavigationPayload>>();
        private readonly List<Tuple<string, INavigationPayload>> _popUps = new List<Tuple<string, INavigationPayload>>();
        /// <summary>
        /// Port 0 leaves the choice of port to the operating system. Only the sync test starts this
        /// listener.
        /// </summary>
        private readonly TcpListener _backEnd = new TcpListener(IPAddress.Loopback, 0);

        public HomeTests()
        {
            // Registered as MainWindowViewModel registers the shell's handlers.
            _commands.NavigateCommand.RegisterCommand(new DelegateCommand<string>(_navigations.Add));
            _commands.NavigateWithPayloadCommand.RegisterCommand(new DelegateCommand<Tuple<string, INavigationPayload>>(_payloadNavigations.Add));
            _commands.PopUpCommand.RegisterCommand(new DelegateCommand<Tuple<string, INavigationPayload>>(_popUps.Add));
            var locator = new TestLocator(_settings, _eventAggregator, _commands, _projectsService);
            // The locator provider is process-wide state. The ServiceLocator collection keeps
            // tests that replace it from running in parallel with one another.
            ServiceLocator.SetLocatorProvider(() => locator);
        }

        public void Dispose()
        {
            // This also runs in tests that never started the listener.
            _backEnd.Stop();
        }

        [Theory]
        [InlineData(true, "PreMeasureView")]
        [InlineData(false, "StartMeasuringView")]
        public void StartMeasureOpensPreMeasuringWhenTheSettingIsOn(bool preMeasure, string view)
        {
            // Both cases expect a single pop-up with no payload; only the view name follows the
            // PreMeasure setting.
            _settings.PreMeasure = preMeasure;

            new HomeViewModel().StartMeasure.Execute();

            var popUp = Assert.Single(_popUps);
            Assert.Equal(view, popUp.Item1);
            Assert.Null(popUp.Item2);
        }

        [Fact]
        public void SyncIsOfferedWhileTheBackEndAnswersAndNotAfterAnOfflineLogin()
        {
            _backEnd.Start();
            // LocalEndpoint holds the actual port only after Start.
            _settings.ApiEndpoint = "http://127.0.0.1:" + ((IPEndPoint)_backEnd.LocalEndpoint).Port;

            var home = new HomeViewModel();

            // With a listener accepting connections on ApiEndpoint, the new view model is expected
            // to offer sync at once, without waiting.
            Assert.True(home.CanSync);
            Assert.Equal("Syncronize", home.SyncLabel);
            home.Sync.Execute();
            Assert.Equal("SyncView", Assert.Single(_popUps).Item1);

            // An offline login turns sync off even though the back end still answers, and a logout
            // turns it back on.
            _eventAggregator.GetEvent<OfflineLoginEvent>().Publish("Field engineer");
            Assert.False(home.CanSync);

            _eventAggregator.GetEvent<LogoutEvent>().Publish();
            Assert.True(home.CanSync);
        }

        [Fact]
        public void SyncIsNotOfferedWithoutABackEnd()
        {
            // This repeats the field's initial value, so the test doesn't depend on it.
            _settings.ApiEndpoint = "http://127.0.0.1:1";

            var home = new HomeViewModel();

            Assert.False(home.CanSync);
            Assert.Equal("No internet", home.SyncLabel);
        }

        [Fact]
        public void ProjectsAndSettingsReplaceTheHomeScreen()
        {
            var home = new HomeViewModel();

            home.Projects.Execute();
            home.Settings.Execute();

            // These two go through NavigateCommand in the order they ran and open no pop-up.
            Assert.Equal(new[] { "ProjectsView", "SettingsView" }, _navigations);
            Assert.Empty(_popUps);
        }

        [Fact]
        public void ErrorPageShowsTheMessageAndOkGoesHome()
        {
            var error = new ErrorViewModel(_commands);

            // The message reaches the view model as the navigation payload under
            // NavigationParameterNames.Payload, built by Navigation.
            error.OnNavigatedTo(Navigation(new ErrorMessage("The device stopped answering")));
            error.OkCommand.Execute();

            Assert.Equal("The device stopped answering", error.ErrorMessage);
            Assert.Equal(new[] { "HomeView" }, _navigations);
        }

        [Fact]
        public void ProjectChosenFromTheSuggestionsIsMeasuredOnContinue()
        {
            // "Bridge" doesn't match the filter, while "tower 12" differs from it only in case, so
            // the match is expected to ignore case and keep the collection's order.
            _projectsService.Projects = new ObservableCollection<Project> { new Project("Tower 7"), new Project("Bridge"), new Project("tower 12") };
            var start = new StartMeasuringViewModel(_commands, _eventAggregator, new ScanTagService(_eventAggregator, _settings), _projectsService);

            var suggestions = new ProjectsSuggestionsProvider().GetSuggestions("TOWER").Cast<Project>().ToList();
            start.SelectedProject = suggestions.First();
            // Continue is expected to navigate with a MeasuringNavigationContainer that holds the
            // chosen project and no group, and then to clear the selection.
            start.ContinueCommand.Execute();

            Assert.Equal(new[] { "Tower 7", "tower 12" }, suggestions.Select(p => p.ProjectName));
            var navigation = Assert.Single(_payloadNavigations);
            Assert.Equal("MeasuringView", navigation.Item1);
            var payload = Assert.IsType<MeasuringNavigationContainer>(navigation.Item2);
            Assert.Same(suggestions.First(), payload.Project);
            Assert.Null(payload.ProjectGroup);
            Assert.Null(start.SelectedProject);
        }

        [Fact]
        public void GroupChosenOnASecondVisitIsMeasuredOnce()
        {
            var start = new StartMeasuringViewModel(_commands, _eventAggregator, new ScanTagService(_eventAggregator, _settings), _projectsService);

            // After a visit, a back and a second visit, one published group selection must cause
            // exactly one navigation. A handler left over from the first visit would cause a
            // second one.
            start.OnNavigatedTo(Navigation(null));
            start.BackCommand.Execute();
            start.OnNavigatedTo(Navigation(null));
            _eventAggregator.GetEvent<GroupItemSelectedEvent>().Publish(null);

            Assert.Equal("MeasuringView", Assert.Single(_payloadNavigations).Item1);
        }

        [Fact]
        public void BlankProjectFilterSuggestsNothing()
        {
            _projectsService.Projects = new ObservableCollection<Project> { new Project("Tower 7") };

            // A filter of only whitespace gives null, not an empty list.
            Assert.Null(new ProjectsSuggestionsProvider().GetSuggestions(" "));
        }

        private static NavigationContext Navigation(INavigationPayload payload)
        {
            // The payload is added under the same key even when it is null.
            var parameters = new NavigationParameters();
            parameters.Add(NavigationParameterNames.Payload, payload);
            return new NavigationContext(new Uri("View", UriKind.Relative), parameters);
        }

        /// <summary>
        /// The program's ApplicationCommands lives in the shell executable, which the tests don't
        /// reference.
        /// </summary>
        private sealed class Commands : IApplicationCommands
        {
            /// <summary>
            /// The constructor of HomeTests registers the recording handlers on these three
            /// commands.
            /// </summary>
            public CompositeCommand NavigateCommand { get; } = new CompositeCommand();
            public CompositeCommand NavigateWithPayloadCommand { get; } = new CompositeCommand();
            public CompositeCommand PopUpCommand { get; } = new CompositeCommand();
        }
    }
}
