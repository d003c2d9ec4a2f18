// Stand-in for AutoCompleteTextBox (not served by the package registry): only the members this program calls.
using System.Collections;

namespace AutoCompleteTextBox.Editors
{
    public interface ISuggestionProvider
    {
        /// <summary>The items matching what was typed; null or empty for none.</summary>
        IEnumerable GetSuggestions(string filter);
    }
}
