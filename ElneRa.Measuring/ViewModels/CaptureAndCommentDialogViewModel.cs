/*
 * Backs a dialog that asks for a comment on the bolt's latest measurement and whether to take a
 * picture. OnDialogOpened reads the bolt from the "Elongation" parameter. OK writes the comment
 * onto LastMeasurement and closes with the picture choice under "picture", while Cancel closes
 * with no parameters.
 */
using System;
using ElneRa.Core.Models;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;
using Prism.Services.Dialogs;

namespace ElneRa.Measuring.ViewModels
{
    public class CaptureAndCommentDialogViewModel: BindableBase, IDialogAware
    {
        private Bolt _bolt;
        private bool _includePicture;
        private string _comment;
        private bool _CommentIsValid;

        /// <summary>
        /// Stored in _includePicture and handed back to the caller as the "picture" dialog
        /// parameter.
        /// </summary>
        public bool TakePicture
        {
            get => _includePicture;
            set => SetProperty(ref _includePicture, value);
        }

        public DelegateCommand CancelCommand => new DelegateCommand(RaiseCancelCommand);
        public DelegateCommand OkCommand => new DelegateCommand(RaiseOkCommand);

        private void RaiseOkCommand()
        {

            // Comments of ten characters or fewer are rejected silently and the dialog stays open;
            // this matches CommentIsValid. Nothing typed (null) is rejected the same way.
            if (Comment == null || Comment.Length <= 10) return;
            var result = ButtonResult.OK;

            // With no last measurement, the comment is dropped but the dialog still closes with
            // OK.
            if (_bolt.LastMeasurement != null)
            {
                _bolt.LastMeasurement.Comment = Comment;
            }

            var parameters = new DialogParameters { { "picture", TakePicture } };
            RequestClose?.Invoke(new DialogResult(result,parameters));
        }

        private void RaiseCancelCommand()
        {
            var result = ButtonResult.Cancel;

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
            _bolt = parameters.GetValue<Bolt>("Elongation");
        }

        public string Comment
        {
            get => _comment;
            set
            {
                SetProperty(ref _comment, value);
                // Uses the same rule as RaiseOkCommand: a 10-character comment gives false and an
                // 11-character one gives true.
                CommentIsValid =_comment != null && _comment.Length > 10;
            }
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
