/*
 * Code-behind that only loads the XAML; ProjectsModule pairs this view with
 * DocumentationViewModel.
 */
namespace ElneRa.Projects.Views
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for DocumentationView.xaml
    /// </summary>
    public partial class DocumentationView : UserControl
    {
        public DocumentationView()
        {
            InitializeComponent();
        }
    }
}
