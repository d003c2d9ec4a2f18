/*
 * Code-behind for the comment dialog; it only loads the XAML, and its behaviour sits in the paired
 * view model.
 */
using System.Windows.Controls;

namespace ElneRa.Measuring.Views
{
    /// <summary>
    /// Interaction logic for CaptureAndCommentDialog.xaml
    /// </summary>
    public partial class CaptureAndCommentDialog : UserControl
    {
        public CaptureAndCommentDialog()
        {
            InitializeComponent();
        }
    }
}
