using System.Windows.Controls;

namespace ElneRa.Sync.Views
{
    public partial class SyncView : UserControl
    {
        /// <summary>
        /// The sync screen, with the CloudSync icon named "pulse"; it binds to SyncViewModel.
        /// </summary>
        public SyncView()
        {
            InitializeComponent();
        }
    }
}
