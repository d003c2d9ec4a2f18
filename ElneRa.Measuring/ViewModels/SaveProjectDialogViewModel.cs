/*
 * Shows a project group's name, its bolts and its project's name in a dialog and lets the user
 * edit the group's save comment. On opening it reads the "ProjectGroup" parameter and looks up the
 * project from the group's project reference. OK writes the comment back to the group and closes
 * the dialog only when the comment passes CheckValidity. Cancel closes without writing anything.
 * Validity is recomputed on every change to Comment and again when OK is pressed.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using ElneRa.Core.Models;
using ElneRa.Core.Services;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Services.Dialogs;

namespace ElneRa.Measuring.ViewModels
{
    public class SaveProjectDialogViewModel : BindableBase, IDialogAware
    {
        private readonly IProjectsService _projectsService;
        private ObservableCollection<Bolt> _bolts;
        private ProjectGroup _projectGroup;
        private string _ProjectGroupName;
        private string _ProjectName;
        private string _comment;
        private bool _CommentIsValid;

        #region IDialogAware

        public event Action<IDialogResult> RequestClose;

        public DelegateCommand CancelCommand => new DelegateCommand(RaiseCancelCommand);

        public DelegateCommand OkCommand => new DelegateCommand(RaiseOkCommand);

        public ObservableCollection<Bolt> Bolts
        {
            get { return _bolts; }
            set { SetProperty(ref _bolts, value); }
        }

        public string ProjectGroupName
        {
            get { return _ProjectGroupName; }
            set { SetProperty(ref _ProjectGroupName, value); }
        }

        public string ProjectName
        {
            get { return _ProjectName; }
            set { SetProperty(ref _ProjectName, value); }
        }

        public SaveProjectDialogViewModel(IProjectsService projectsService)
        {
            _projectsService = projectsService;
        }

        private void RaiseOkCommand()
        {
            CheckValidity();
            // When the comment is invalid nothing happens and the dialog stays open.
            if (CommentIsValid)
            {
                ButtonResult result = ButtonResult.OK;
                // The comment is written into the group object that was passed in, not returned in
                // the dialog result.
                this._projectGroup.SaveComment = Comment;
                RequestClose?.Invoke(new DialogResult(result));
            }
        }

        private void RaiseCancelCommand()
        {
            ButtonResult result = ButtonResult.Cancel;
            RequestClose?.Invoke(new DialogResult(result));
        }

        public bool CanCloseDialog()
        {
            return true;
        }

        public void OnDialogClosed()
        {
        }


        public void OnDialogOpened(IDialogParameters parameters)
        {
            // The parameter must hold a non-null group. Bolts is assigned before Comment below
            // because setting Comment runs CheckValidity, which reads Bolts.
            this._projectGroup = parameters.GetValue<ProjectGroup>("ProjectGroup");
            this.ProjectGroupName = this._projectGroup.LevelName;
            // This is the group's own collection, not a copy.
            this.Bolts = this._projectGroup.Bolts;

            Project project = this._projectsService.GetProjectFromId(this._projectGroup.ProjectReference);
            this.ProjectName = project.ProjectName;
            // Assigning through the property runs CheckValidity, so CommentIsValid already
            // reflects the loaded comment.
            this.Comment = this._projectGroup.SaveComment;
        }

        public string Comment
        {
            get { return _comment; }
            set
            {
                // The new value is stored first, so CheckValidity reads it rather than the old
                // one.
                SetProperty(ref _comment, value);
                CheckValidity();
            }
        }

        private void CheckValidity()
        {
            // A group without bolts counts as all the same. Example: counts 3, 3, 2 give a maximum
            // of 3, so the counts are not all the same, and the comment then needs at least 11
            // characters (whitespace counts).
            int maxNumberOfMeasurements = Bolts.Select(b => b.NumberOfMeasurements).DefaultIfEmpty().Max();
            bool areAllTheSame = Bolts.All(bolt => bolt.NumberOfMeasurements == maxNumberOfMeasurements);
            if (areAllTheSame)
            {
                CommentIsValid = true;
            }
            else
            {
                CommentIsValid = _comment != null && _comment.Length > 10;
            }
        }

        public bool CommentIsValid
        {
            get { return _CommentIsValid; }
            set { SetProperty(ref _CommentIsValid, value); }
        }

        #endregion
       
        public string Title
        {
            get;
        }
    }
}
