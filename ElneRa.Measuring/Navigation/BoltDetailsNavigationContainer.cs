/*
 * Wraps one chosen bolt as a navigation payload; the bolt is set once in the constructor and can
 * only be read afterwards.
 */
using ElneRa.Core.Models;

namespace ElneRa.Measuring.Navigation
{
    public class BoltDetailsNavigationContainer : INavigationPayload
    {
        public BoltDetailsNavigationContainer(Bolt selectedBolt)
        {
            SelectedBolt = selectedBolt;
        }
        public Bolt SelectedBolt { get; }
    }
}
