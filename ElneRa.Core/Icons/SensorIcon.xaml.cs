/*
 * Code-behind for a WPF user control; the constructor only loads its XAML markup.
 */
using System.Windows.Controls;
namespace ElneRa.Core.Icons
{
    public partial class SensorIcon : UserControl
    {
        public SensorIcon()
        {
            InitializeComponent();
        }
    }
}
