using System.Windows.Controls;

namespace ElneRa.Views;

/// <summary>
/// Interaction logic for ActiveSensorView.xaml
/// </summary>
public partial class ActiveSensorView : UserControl
{
    public ActiveSensorView()
    {
        // Loads the XAML; TimeField1 and TimeField stay null until this runs.
        InitializeComponent();
    }
}
