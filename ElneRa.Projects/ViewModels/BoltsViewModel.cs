/*
 * Drives the bolt form in three modes: adding copies of a template bolt to one or several groups,
 * stamping imported SM2 bolts, or overwriting every bolt of one group. OnNavigatedTo reads a
 * BoltViewContainer payload, fills SubGroups and seeds the template Bolt inherited from
 * BoltMetadataBase. Add or Save copy template values into the groups, increase the owning
 * project's Version, save through IProjectsService, then call Exit. Exit either returns to
 * ProjectView as a pop-up or navigates to MeasuringView with the first subgroup. It then clears
 * the state set for this visit.
 */
namespace ElneRa.Projects.ViewModels
{
    using ElneRa.Core;
    using ElneRa.Core.Extensions;
    using ElneRa.Core.Models;
    using ElneRa.Core.Services;
    using ElneRa.Core.ViewModels;
    using Prism.Commands;
    using Prism.Regions;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;

    public class BoltsViewModel : BoltMetadataBase
    {
        private readonly IProjectsService _projectsService;
        /// <summary>
        /// Set from the payload on each navigation; chooses which return route Exit takes.
        /// </summary>
        private bool _returnIsPopUp;
        private int _boltNumber;
        private bool _editBolts;
        #region codeImport
        /// <summary>
        /// When not null, Add runs in import mode and ignores the group selection.
        /// </summary>
        IEnumerable<Bolt> sm2ImportBolts;
        #endregion
        /// <summary>
        /// Group whose bolts Save overwrites; assigned only when the payload asks for editing.
        /// </summary>
        private ProjectGroup _editGroup;

        #region globals
        public ObservableCollection<ProjectGroup> SubGroups { get; } = new ObservableCollection<ProjectGroup>();
        /// <summary>
        /// Fixed list 1 to 100, filled once in the constructor.
        /// </summary>
        public IEnumerable<int> BoltNumbers { get; }
        #endregion

        #region commands
        public DelegateCommand CancelCommand => new DelegateCommand(RaiseCancelCommand);
        public DelegateCommand AddCommand => new DelegateCommand(RaiseAddCommand);
        public DelegateCommand SaveCommand => new DelegateCommand(RaiseSaveCommand);
        #endregion

        #region bindings
        public Project SourceProject { get; set; }
        public int BoltNumber
        {
            get => _boltNumber;
            set
            {
                SetProperty(ref _boltNumber, value);
                // CanAdd depends on BoltNumber, so its change is raised here too; BoltNumber 0
                // gives CanAdd false.
                RaisePropertyChanged(nameof(CanAdd));
            }
        }
        public bool CanAdd => BoltNumber > 0;
        public bool EditBolts
        {
            get => _editBolts;
            set => SetProperty(ref _editBolts, value);
        }
        #endregion

        public BoltsViewModel(IApplicationCommands applicationCommands, IProjectsService projectsService, ISettingsService settingsService) : base(applicationCommands, settingsService)
        {
            _projectsService = projectsService;
            List<int> boltNumbers = new List<int>();
            for (int i = 1; i <= 100; i++)
            {
                boltNumbers.Add(i);
            }
            BoltNumbers = boltNumbers;
        }

        private void RaiseCancelCommand() => Exit(null);

        /// <summary>
        /// Outside edit mode this does nothing and the view stays open. In edit mode it copies
        /// eight template values onto each bolt; bolt numbers and references are left unchanged.
        /// </summary>
        private void RaiseSaveCommand()
        {
            if (EditBolts)
            {
                foreach(var bolt in _editGroup.Bolts)
                {
                    bolt.ApxLength = Bolt.ApxLength;
                    bolt.ThreadLength = Bolt.ThreadLength;
                    bolt.BoltSize = Bolt.BoltSize;
                    bolt.Material = Bolt.Material;
                    bolt.BoltType = Bolt.BoltType;
                    bolt.Flange = Bolt.Flange;
                    bolt.NrWashers = Bolt.NrWashers;
                    bolt.SpringConstant = Bolt.SpringConstant;
                    bolt.UpdateModifiedDate();
                }
                // Version is raised before SaveAll so the new value is part of what gets saved.
                var parent = _projectsService.GetProjectFromId(_editGroup.ProjectReference);
                parent.Version++;
                _projectsService.SaveAll();
                Exit(null);
            }
        }

        private void RaiseAddCommand()
        {
            #region sm2import
            // Import mode copies five template values onto each imported bolt and adds a clone of
            // each to the first subgroup only. BoltNumber is not used here.
            if(sm2ImportBolts != null)
            {
                foreach(var sm2Bolt in sm2ImportBolts)
                {
                    sm2Bolt.BoltSize = Bolt.BoltSize;
                    sm2Bolt.Material = Bolt.Material;
                    sm2Bolt.BoltType = Bolt.BoltType;
                    sm2Bolt.Flange = Bolt.Flange;
                    sm2Bolt.NrWashers = Bolt.NrWashers;
                    SubGroups.First().Bolts.Add(sm2Bolt.Clone());
                }
                var parent = _projectsService.GetProjectFromId(SubGroups.First().ProjectReference);
                parent.Version++;
                _projectsService.SaveAll();
                Exit(SourceProject);
                return;
            }
            #endregion
            // Where is lazy, so Selected is read while the loop runs.
            var selected = SubGroups.Where(s => s.Selected);
            // save to all selected groups
            foreach (var group in selected)
            {
                group.UpdateModifiedDate();
                for (int i = 0; i < BoltNumber; i++)
                {
                    // Numbering continues from the group's current count. A group holding 3 bolts
                    // with BoltNumber 2 gets bolts numbered 4 and 5.
                    int boltNumber = group.Bolts.Count + 1;
                    Bolt.BoltNumber = boltNumber;
                    Bolt.ProjectReference = group.ProjectReference;
                    // The template is changed first and then cloned, so each clone carries its own
                    // number and group.
                    var newBolt = Bolt.Clone();
                    newBolt.ParentGroupReference = group.Id;
                    group.Bolts.Add(newBolt);
                }
            }
            // Only one Version is raised. In multiple mode every subgroup comes from this
            // project's descendants; otherwise there is a single group.
            var project = _projectsService.GetProjectFromId(SubGroups.First().ProjectReference);
            project.Version++;
            _projectsService.SaveAll();
            Exit(SourceProject);
        }

        /// <summary>
        /// Cancel and Save pass null; Add passes SourceProject.
        /// </summary>
        private void Exit(Project sourceProject)
        {
            if (_returnIsPopUp)
            {
                var payload = new ProjectViewNavigationContainer(sourceProject, true, "ProjectsView");
                payload.IsReturn = true;
                ApplicationCommands.PopUpCommand.Execute(new Tuple<string, INavigationPayload>("ProjectView", payload));
            }
            else
            {
                var payload = new MeasuringNavigationContainer();
                payload.ProjectGroup = SubGroups.First();
                ApplicationCommands.NavigateWithPayloadCommand.Execute(new Tuple<string, INavigationPayload>("MeasuringView", payload));
            }
            // This reset must come after navigation, because the MeasuringView branch reads
            // SubGroups.First().
            Bolt = null;
            BoltNumber = 0;
            SubGroups.Clear();
            sm2ImportBolts = null;
        }

        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            base.OnNavigatedTo(navigationContext);
            // A payload that is not a BoltViewContainer gives null here, and the next line throws.
            var payload = navigationContext.Parameters[NavigationParameterNames.Payload] as BoltViewContainer;
            _returnIsPopUp = payload.ReturnIsPopUp;
            EditBolts = payload.EditBolt;
            var prGroup = payload.ProjectGroup;
            if (prGroup == null) throw new ArgumentException("No projectgroup when adding a new bolt");
            // The starting group is always selected. In multiple mode every other descendant is
            // deselected and groups are listed by Level.
            prGroup.Selected = true;
            Bolt = new Bolt(prGroup.Id);
            if (payload.AddMultiple)
            {
                // show list of checkboxes for import
                var project = _projectsService.GetProjectFromId(prGroup.ProjectReference);
                if (project == null)
                {
                    throw new ArgumentException($"Could not find container project with id {prGroup.ProjectReference} in Boltsviewmodel.OnNavigatedTo");
                }
                SourceProject = project;
                var containerGroups = project.MaingroupDescendants.OrderBy(g => g.Level);
                foreach (var container in containerGroups)
                {
                    if (container != prGroup) container.Selected = false;
                    SubGroups.Add(container);
                }
            }
            else
            {
                SubGroups.Add(prGroup);
                // Adding to a single group defaults to one bolt.
                BoltNumber = 1;
            }
            sm2ImportBolts = payload.SM2ImportBolts;
            if(sm2ImportBolts != null)
            {
                // Import sets the count to the number of imported bolts and hides the
                // approximate-length info.
                BoltNumber = sm2ImportBolts.Count();
                ShowApxInfo = false;
            }
            if (EditBolts)
            {
                _editGroup = payload.ProjectGroup;
                // The form starts from the group's last bolt. Last throws if the group has no
                // bolts.
                Bolt = payload.ProjectGroup.Bolts.Last();
            }
        }
    }
}
