/*
 * Code-behind for a WPF user control whose constructor only calls InitializeComponent to load its
 * markup.
 */
using System.Windows.Controls;
namespace ElneRa.Core.Icons
{
    public partial class Trash : UserControl
    {
        public Trash()
        {
            this.InitializeComponent();
        }
    }
}
