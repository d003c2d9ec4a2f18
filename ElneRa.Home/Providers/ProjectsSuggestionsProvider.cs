/*
 * Supplies autocomplete suggestions for project names: each call resolves the projects service
 * from the service locator and returns the projects whose name begins with the typed text,
 * ignoring case under the current culture.
 */
using AutoCompleteTextBox.Editors;
using CommonServiceLocator;
using ElneRa.Core.Models;
using ElneRa.Core.Services;
using System;
using System.Collections;
using System.Linq;

namespace ElneRa.Home.Providers
{
    public class ProjectsSuggestionsProvider : ISuggestionProvider
    {
        public IEnumerable GetSuggestions(string filter)
        {
            var service = ServiceLocator.Current.GetInstance<IProjectsService>();
            // Blank or whitespace-only input yields null rather than an empty list.
            if (string.IsNullOrWhiteSpace(filter)) return null;


            // For example, the filter "br" matches "Bridge" and "BR-12" but not "Abridge".
            return service.Projects.Where(project =>
                project.ProjectName.StartsWith(filter,
                    StringComparison.CurrentCultureIgnoreCase))
                .ToList();
        }
    }
}
