/*
 * Code-behind for the settings view; its constructor only loads the layout defined in XAML.
 */
namespace ElneRa.Settings.Views
{
    using System.Windows.Controls;

    public partial class SettingsView : UserControl
    {
        #region Constructors

        public SettingsView()
        {
            InitializeComponent();
        }

        #endregion Constructors
    }
}
