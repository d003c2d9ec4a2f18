/*
 * Displays documentation image URLs for a project. Navigating in reads the project and the URLs
 * from the payload. The stored project is sent back, flagged as a return, when the back command
 * runs.
 */
using System;
using System.Collections.ObjectModel;
using ElneRa.Core;
using ElneRa.Core.Models;
using Prism.Commands;
using Prism.Regions;

namespace ElneRa.Projects.ViewModels
{
  public class DocumentationViewModel : ViewModelBase
  {
    ObservableCollection<string> _documentationImages = new ObservableCollection<string>();
    Project _sourceProject;

    public ObservableCollection<string> DocumentationImages { get => _documentationImages; set => _documentationImages = value; }
    public DocumentationViewModel(IApplicationCommands applicationCommands) : base(applicationCommands)
    {
    }
    public DelegateCommand BackCommand => new DelegateCommand(RaiseBackCommand);
    private void RaiseBackCommand()
    {
      var parameters = new Tuple<string, INavigationPayload>("ProjectView", new ProjectViewNavigationContainer(_sourceProject, canEdit: true, "ProjectsView")
      {
        IsReturn = true
      });
      ApplicationCommands.PopUpCommand.Execute(parameters);
    }

    public override void OnNavigatedTo(NavigationContext navigationContext)
    {
      base.OnNavigatedTo(navigationContext);

      // The payload must be a DocumentationViewContainer, or the as cast yields null and the next
      // line throws.
      DocumentationViewContainer container = navigationContext.Parameters[NavigationParameterNames.Payload] as DocumentationViewContainer;

      _sourceProject = container.SourceProject;
      DocumentationImages = new ObservableCollection<string>(container.ImageUrls);
      // The setter raises no notification, so this call tells bindings that the collection was
      // replaced.
      RaisePropertyChanged(nameof(DocumentationImages));
    }
  }
}
