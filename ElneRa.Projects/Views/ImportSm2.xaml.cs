namespace ElneRa.Projects.Views
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for ImportSm2.xaml
    /// </summary>
    public partial class ImportSm2 : UserControl
    {
        /// <summary>
        /// Paired with ImportSm2ViewModel through the navigation registration in ProjectsModule.
        /// </summary>
        public ImportSm2()
        {
            InitializeComponent();
        }
    }
}
