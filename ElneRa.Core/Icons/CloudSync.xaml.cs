/*
 * Code-behind that loads the CloudSync control's XAML on construction.
 */
using System.Windows.Controls;

namespace ElneRa.Core.Icons
{
    public partial class CloudSync : UserControl
    {
        public CloudSync()
        {
            this.InitializeComponent();
        }
    }
}
