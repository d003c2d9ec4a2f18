/*
 * Code-behind for the measuring view; its constructor only loads the XAML, so its behaviour sits
 * in the paired MeasuringViewModel.
 */
using System.Windows;
using System.Windows.Controls;
using ElneRa.Core;
using ElneRa.Core.Icons;
using Path = System.IO.Path;

namespace ElneRa.Measuring.Views
{
    /// <summary>
    /// Interaction logic for MeasuringView.xaml
    /// </summary>
    public partial class MeasuringView : UserControl
    {

        public MeasuringView()
        {
            InitializeComponent();
        }
    }
}
