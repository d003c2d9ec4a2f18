/*
 * Application-wide Prism composite commands for navigation, navigation with a payload, and
 * pop-ups.
 */
using Prism.Commands;

namespace ElneRa.Core
{
    public interface IApplicationCommands
    {
        CompositeCommand NavigateCommand { get; }
        CompositeCommand NavigateWithPayloadCommand { get; }
        CompositeCommand PopUpCommand { get; }
    }
}
