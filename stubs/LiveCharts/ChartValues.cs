// Stand-in for LiveCharts (not served by the package registry): only the members this program calls.
using System.Collections.ObjectModel;

namespace LiveCharts
{
    /// <summary>The values of a chart series; a chart redraws on its collection changes.</summary>
    public class ChartValues<T> : ObservableCollection<T>
    {
    }
}
