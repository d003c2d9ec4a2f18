/*
 * Backs a Prism dialog that edits the pause comment of a ProjectGroup passed under the
 * "ProjectGroup" parameter. OnDialogOpened must run first: it stores the group and fills Comment
 * from the group's current PauseComment. Each Comment change recomputes CommentIsValid for
 * binding. OK writes the comment back and closes only when it passes the length rule, and Cancel
 * closes without changing the group.
 */
using System;
using ElneRa.Core.Models;

using Prism.Commands;
using Prism.Mvvm;
using Prism.Services.Dialogs;

namespace ElneRa.Measuring.ViewModels
{
    public class PauseProjectDialogViewModel : BindableBase, IDialogAware
    {
        private ProjectGroup _projectGroup;
        private string _comment;

        private bool _CommentIsValid;

        public DelegateCommand CancelCommand => new DelegateCommand(RaiseCancelCommand);
        public DelegateCommand OkCommand => new DelegateCommand(RaiseOkCommand);

        #region ::  Methods  ::
        private void RaiseOkCommand()
        {
            // A null comment makes the lifted comparison false. A 10-character comment is rejected
            // and an 11-character one accepted, so OK then silently does nothing and the dialog
            // stays open.
            if (Comment?.Length > 10)
            {
                var r = new DialogResult(ButtonResult.OK);
                _projectGroup.PauseComment = Comment;

                RequestClose?.Invoke(r);
            }
        }
        private void RaiseCancelCommand()
        {
            var r = new DialogResult(ButtonResult.Cancel);
            RequestClose?.Invoke(r);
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
             _projectGroup = parameters.GetValue<ProjectGroup>("ProjectGroup");
            Comment = _projectGroup.PauseComment;
        }

        #endregion
        public string Comment
        {
            get => _comment;
            // Applies the same more-than-ten-characters rule as OK, so bound controls show whether
            // OK will close the dialog.
            set { SetProperty(ref _comment, value); CommentIsValid = _comment?.Length>10; }
        }

        public bool CommentIsValid
        {
            get => _CommentIsValid;
            set => SetProperty(ref _CommentIsValid, value);
        }
        public string Title { get; }

        public event Action<IDialogResult> RequestClose;
    }

   

}
