using ElneRa.Core;
using Prism.Commands;

namespace ElneRa
{
    /// <summary>
    /// The app-wide composite commands; MainWindowViewModel registers the handlers.
    /// </summary>
    public class ApplicationCommands : IApplicationCommands
    {
        public CompositeCommand NavigateCommand { get; } = new CompositeCommand();
        public CompositeCommand NavigateWithPayloadCommand { get; } = new CompositeCommand();
        public CompositeCommand PopUpCommand { get; } = new CompositeCommand();
    }
}
