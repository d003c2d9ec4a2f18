/*
 * Runs the start-measuring pop-up, which picks what to measure in one of three ways: by scanning a
 * bolt's RFID tag, by a group chosen elsewhere and announced through an event, or by a selected
 * project confirmed with Continue. Each visit clears the selection, subscribes the group, tag and
 * pen-error handlers and starts scanning. Every route to MeasuringView passes a
 * MeasuringNavigationContainer and drops the tag subscription by its token; the back command does
 * the same before going home.
 */
using ElneRa.Core.Events;
using ElneRa.Core;
using ElneRa.Core.Models;
using Prism.Regions;
using Prism.Commands;
using Prism.Events;
using ElneRa.Core.Services;
using System;
using System.Linq;
using System.Windows;
using System.Text;
using ElneRa.Core.Extensions;

namespace ElneRa.Home.ViewModels
{
    public class StartMeasuringViewModel : ViewModelBase
    {
        private readonly IEventAggregator _eventAggregator;

        private readonly IScanTagService _scanTagService;
        private readonly IProjectsService _projectsService;

        private string _RFIDCode;

        private string _Message;

        private Project _selectedProject;

        public string RFIDCode
        {
            get => _RFIDCode;
            set => SetProperty(ref _RFIDCode, value);
        }

        public string Message
        {
            get => _Message;
            set => SetProperty(ref _Message, value);
        }
        private SubscriptionToken _tagReceivedEventToken;
        #region Commands
        public DelegateCommand BackCommand => new DelegateCommand(RaiseBackCommand);
        public DelegateCommand ContinueCommand => new DelegateCommand(RaiseContinueCommand);
        #endregion

        public StartMeasuringViewModel(IApplicationCommands applicationCommands, 
            IEventAggregator eventAggregator, 
            IScanTagService scanTagService, 
            IProjectsService projectsService
            ) : base(applicationCommands)
        {
            _eventAggregator = eventAggregator;
            _scanTagService = scanTagService;
            _projectsService = projectsService;
        }

        private void RaiseCouldNotConnectRFIDEvent(Exception obj)
        {
            Message = "Could not connect to RFID pen";
        }

        /// <summary>
        /// Looks the tag up across all bolts of the projects service: one match opens MeasuringView
        /// on that bolt's group, no match just restarts scanning, and several matches only show a
        /// message.
        /// </summary>
        private void HandleTagReceivedEvent(string code)
        {
            if (string.IsNullOrEmpty(code)) return;
            RFIDCode = code;

            var all = _projectsService.AllBolts;

            var boltsWithTag = all.Where(b => b.Tag == code);
            // With several matches, every main-group descendant of every project whose bolt
            // descendants hold the tag is listed by LevelName, one per line; for example, a tag on
            // bolts in groups "A" and "B" gives the lines A and B. This branch neither restarts
            // scanning nor removes the tag subscription.
            if (boltsWithTag.Count() > 1)
            {
                StringBuilder groups = new StringBuilder();
                var projects = _projectsService.Projects;
                var groupsWithBolt = projects.SelectMany(p => p.MaingroupDescendants)
                    .Where(g => g.BoltDescendants.Any(b => b.Tag == code));
               
                foreach(var group in groupsWithBolt)
                {
                    groups.AppendLine(group.LevelName);
                }
                MessageBox.Show($"We found multiple bolts with this tag {code} that should not be possible{Environment.NewLine}The groups where this tag was found are {groups}");
                
              
            }
            else
            {

                // At most one bolt carries the tag here, so SingleOrDefault returns that bolt or
                // null.
                Bolt foundBolt = all.SingleOrDefault(b => b.Tag == code);
                if (foundBolt != null)
                {
                    Console.Beep();

                    // The group is looked up through the bolt's parent reference first.
                    var existing = _projectsService.GetProjectGroupFromReference(foundBolt.ParentGroupReference);
                    if (existing == null)
                    {
                        //fallback to the old search method:
                        existing = _projectsService.GetProjectGroupContainingTag(code);

                    }

                    var payload = new MeasuringNavigationContainer { ProjectGroup = existing };
                    // Unsubscribing before navigating keeps later tags from running this lookup
                    // again.
                    _eventAggregator.GetEvent<TagReceivedEvent>().Unsubscribe(_tagReceivedEventToken);
                    ApplicationCommands.NavigateWithPayloadCommand.Execute(new Tuple<string, INavigationPayload>("MeasuringView", payload));
                }
                else _scanTagService.StartScan();
            }
        }

        /// <summary>
        /// A group picked elsewhere is acted on at once: navigation happens first, then the tag
        /// subscription and the scan are ended. The group subscription itself stays until the next
        /// visit replaces it.
        /// </summary>
        private void GroupItemSelectedEventHandler(ProjectGroup obj)
        {
            MeasuringNavigationContainer payload = new MeasuringNavigationContainer { ProjectGroup = obj };
            ApplicationCommands.NavigateWithPayloadCommand.Execute(new Tuple<string, INavigationPayload>("MeasuringView", payload));
            _eventAggregator.GetEvent<TagReceivedEvent>().Unsubscribe(_tagReceivedEventToken);
            _scanTagService.CancelScan();
        }

        private void RaiseContinueCommand()
        {
            // The payload carries the selected project, which may be null if none was chosen; the
            // selection is cleared only after the navigation request.
            MeasuringNavigationContainer payload = new MeasuringNavigationContainer { Project = this.SelectedProject };
            ApplicationCommands.NavigateWithPayloadCommand.Execute(new Tuple<string, INavigationPayload>("MeasuringView", payload));
            SelectedProject = null;
            _eventAggregator.GetEvent<TagReceivedEvent>().Unsubscribe(_tagReceivedEventToken);
            _scanTagService.CancelScan();
        }

        private void RaiseBackCommand()
        {
            _eventAggregator.GetEvent<TagReceivedEvent>().Unsubscribe(_tagReceivedEventToken);
            _scanTagService.CancelScan();
            GoHome();
        }

        public Project SelectedProject
        {
            get => _selectedProject;
            set => SetProperty(ref _selectedProject, value);
        }

        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            base.OnNavigatedTo(navigationContext);
            // Clearing the selection here means each visit starts with no project chosen.
            SelectedProject = null;
            _eventAggregator.GetEvent<GroupItemSelectedEvent>().Unsubscribe(GroupItemSelectedEventHandler);
            _eventAggregator.GetEvent<GroupItemSelectedEvent>().Subscribe(GroupItemSelectedEventHandler);
            // All three subscriptions are added on every visit. The group and pen subscriptions of
            // the last visit are removed first; the tag subscription keeps a token that each way
            // out of this view unsubscribes.
            _tagReceivedEventToken = _eventAggregator.GetEvent<TagReceivedEvent>().Subscribe(HandleTagReceivedEvent);
            _eventAggregator.GetEvent<CouldNotConnectRFIDEvent>().Unsubscribe(RaiseCouldNotConnectRFIDEvent);
            _eventAggregator.GetEvent<CouldNotConnectRFIDEvent>().Subscribe(RaiseCouldNotConnectRFIDEvent);

            // Scanning starts once the handlers are in place, so the first tag read reaches
            // HandleTagReceivedEvent.
            _scanTagService.StartScan();


        }
    }
}
