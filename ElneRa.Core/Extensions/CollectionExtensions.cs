using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace ElneRa.Core
{
    public static class CollectionExtensions
    {
        /// <summary>
        /// Adds the items one by one, so bound views see each addition.
        /// </summary>
        public static void AddRange<T>(this ObservableCollection<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                collection.Add(item);
            }
        }
    }
}
