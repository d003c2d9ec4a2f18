/*
 * Code-behind for the project list that opens file dialogs for the report, import and export. It
 * passes the chosen path, or the open dialog itself, to ProjectsViewModel commands taken from
 * DataContext. Each handler needs DataContext to be a ProjectsViewModel. Report and export also
 * need a SelectedProject, since its name seeds the file name. Cancelling a dialog runs no command.
 */
namespace ElneRa.Projects.Views
{
    using ElneRa.Core.Services;
    using ElneRa.Projects.ViewModels;

    using Microsoft.Win32;

    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for ProjectsView.xaml
    /// </summary>
    public partial class ProjectsView : UserControl
    {
        public ProjectsView()
        {
            InitializeComponent();
        }

        #region file dialogs
        /// <summary>
        /// Writes a CSV report. AddExtension appends .csv when the typed name has no extension.
        /// </summary>
        private void ShowSaveDialog(object sender, RoutedEventArgs e)
        {
            var vmodel = this.DataContext as ProjectsViewModel;
            var sd = new SaveFileDialog()
            {
                Filter = "CSV Files (*.csv)|*.csv",
                DefaultExt = "csv",
                AddExtension = true,
                FileName = vmodel.SelectedProject.ProjectName,
            };
            // ShowDialog returns a nullable bool, so both false and null count as cancel.
            if (sd.ShowDialog() == true)
            {
                vmodel.CreateReportCommand.Execute(sd.FileName);
            }
        }

        private void ShowImportDialog(object sender, RoutedEventArgs e)
        {
            var vmodel = this.DataContext as ProjectsViewModel;
            // Accepts both .elnera and .sm2 files for import.
            var od = new OpenFileDialog()
            {
                Filter = "ElneRa Files (*.elnera, *.sm2)|*.elnera;*.sm2;",
                DefaultExt = "elnera",
                AddExtension = true
            };
            if (od.ShowDialog() == true)
            {
                // The whole OpenFileDialog is passed, not just its FileName.
                vmodel.CreateImportProjectCommand.Execute(od);
            }    
        }

        /// <summary>
        /// Export writes a .elnera file named after the selected project by default. Cancelling
        /// does nothing.
        /// </summary>
        private void ShowExportDialog(object sender, RoutedEventArgs e)
        {
            var vmodel = this.DataContext as ProjectsViewModel;
            var sd = new SaveFileDialog()
            {
                FileName = vmodel.SelectedProject.ProjectName,
                Filter = "ElneRa Files (*.elnera)|*.elnera",
                DefaultExt = "elnera",
                AddExtension = true
            };
            if(sd.ShowDialog() == true)
            {
                vmodel.CreateExportProjectCommand.Execute(sd.FileName);
            }
        }
        #endregion
    }
}
