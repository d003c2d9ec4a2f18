using System.Windows.Controls;

namespace ElneRa.Sync.Views
{
    public partial class SyncView : UserControl
    {
        /// <summary>
        /// The XAML only hosts the CloudSync icon named "pulse".
        /// </summary>
        public SyncView()
        {
            InitializeComponent();
        }
    }
}
