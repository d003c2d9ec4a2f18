using System.Windows;
using System.Windows.Controls;

namespace ElneRa.Views
{
    /// <summary>
    /// Interaction logic for UserInfo.xaml
    /// </summary>
    public partial class UserInfo
    {
        public UserInfo()
        {
            // Loads the layout defined in the XAML; there is no other logic.
            this.InitializeComponent();
        }
    }
}
