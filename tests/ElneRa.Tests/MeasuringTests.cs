using System.Collections.Generic;
using ElneRa.Measuring.ViewModels;
using Prism.Services.Dialogs;
using Xunit;

namespace ElneRa.Tests
{
    /// <summary>
    /// The measuring screens and BoltAlertService take Bolts, which cannot be created here; only
    /// the prompts whose answers those screens act on load.
    /// </summary>
    public class MeasuringTests
    {
        private static List<ButtonResult> Answers(IDialogAware dialog)
        {
            var answers = new List<ButtonResult>();
            dialog.RequestClose += r => answers.Add(r.Result);
            return answers;
        }

        [Fact]
        public void ZeroLengthPromptFinishesOnOkAndMeasuresAgainOnCancel()
        {
            // CaptureViewModel finishes the bolt on OK and starts a new reading on anything else.
            var prompt = new CaptureIsZeroDialogViewModel();
            var answers = Answers(prompt);

            prompt.OkCommand.Execute();
            prompt.CancelCommand.Execute();

            Assert.Equal(new[] { ButtonResult.OK, ButtonResult.Cancel }, answers);
        }

        [Fact]
        public void DeleteBoltPromptDeletesOnlyOnDelete()
        {
            // MeasuringViewModel clears the bolt's data only on OK.
            var prompt = new DeleteBoltDialogViewModel();
            var answers = Answers(prompt);

            prompt.CancelCommand.Execute();
            prompt.DeleteCommand.Execute();

            Assert.Equal(new[] { ButtonResult.Cancel, ButtonResult.OK }, answers);
        }
    }
}
