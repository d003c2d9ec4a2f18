using System.Windows;
using System.Windows.Controls;

namespace ElneRa.Views
{
    /// <summary>
    /// Interaction logic for BreadCrumb.xaml
    /// </summary>
    public partial class BreadCrumb
    {
        public BreadCrumb()
        {
            // Loads the layout defined in the XAML; there is no other logic.
            this.InitializeComponent();
        }
    }
}
